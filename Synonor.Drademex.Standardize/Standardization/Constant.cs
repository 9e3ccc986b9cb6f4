/*
 * Holds the shared string names and integer scores used by standardization. The string constants
 * name classifications, sub-classifications and scopes. Because they are plain strings, a caller
 * that compares names typed by hand must spell them exactly the same way. The integer constants
 * keep each score and threshold in one place, so a change made here reaches every use.
 */
namespace Synonor.Drademex.Standardize.Standardization
{
	internal static class Constant
	{
		/// <summary>
		/// These four are declared public, yet they are reachable only as far as the internal class
		/// itself is.
		/// </summary>
		public const string UnclassifiedMatchingPattern = "U";

		public const string Global = "Global";

		public const string Language = "Language";

		public const string Country = "Country";

		/// <summary>
		/// These names are compared as plain strings, so their spelling and case matter.
		/// </summary>
		internal const string EventContributorName = "Events";

		internal const string BuildingSubClassificationName = "Building";

		internal const string SubBuildingSubClassificationName = "SubBuilding";

		internal const string MajorStreetSubClassificationName = "MajorStreet";

		internal const string MinorStreetSubClassificationName = "MinorStreet";

		internal const string POBoxSubClassificationName = "POBox";

		internal const string NameClassificationName = "Name";

		internal const string PremiseAndStreetClassificationName = "PremiseAndStreet";

		internal const string DoubleDependentLocalityClassificationName = "DoubleDependentLocality";

		internal const string DependentLocalityClassificationName = "DependentLocality";

		internal const string LocalityClassificationName = "Locality";

		internal const string ProvinceClassificationName = "Province";

		internal const string UnclassifiedClassificationName = "Unclassified";

		internal const string OrganisationClassificationName = "Organisation";

		internal const string CompanyClassificationName = "Company";

		internal const string PositionClassificationName = "Position";

		internal const string DivisionClassificationName = "Division";

		internal const string PostcodeClassificationName = "Postcode";

		/// <summary>
		/// Suffix appended to a name. For Locality, this gives Locality_GazetteerResource.
		/// </summary>
		internal const string GazetteerResourceSuffix = "_GazetteerResource";

		/// <summary>
		/// CountryClassificationMinimumScore and CountryClassificationUndecisiveScore are separate
		/// constants that both hold 40, so either can change without moving the other.
		/// </summary>
		internal const int CountryClassificationMinimumScore = 40;

		internal const int CountryClassificationUndecisiveScore = 40;

		internal const int HighestContributionThreshold = 50;

		internal const int OrganisationPatternCreationThreshold = 30;

		internal const int OrganisationMinimumTransformationThreshold = 60;

		/// <summary>
		/// The override value, 60, is twice the terminating value, 30.
		/// </summary>
		internal const int OrganizationTerminatingThreshold = 30;

		internal const int OrganizationTerminatingOverrideThreshold = 60;

		internal const int NameTransformationInScopeScore = 25;

		internal const int NameTransformationDefaultTransformationScore = 30;

		internal const int GazetteerPremiseAndStreetThreshold = 30;

		internal const int GazetteerNameThreshold = 60;

		internal const int GazetteerOrganisationThreshold = 60;

		/// <summary>
		/// Parent scores differ by level: locality 90, dependent locality 100, province 50.
		/// </summary>
		internal const int GazetterrLocalityParentScore = 90;

		internal const int GazetteerDependentLocalityParentScore = 100;

		internal const int GazetteerProvinceParentScore = 50;

		/// <summary>
		/// The whole-line and end-of-line gazetteer scores are both 5.
		/// </summary>
		internal const int GazetteerItemConsumeWholeLineScore = 5;

		internal const int GazetteerItemAtEndOfLineScore = 5;

		internal const int PremiseAndStreetQualifyingThreshold = 30;

		/// <summary>
		/// AmbiguousClassificationThreshold is 20, while NextHighestClassificationThreshold and
		/// AmbiguousClassificationRange are both 30.
		/// </summary>
		internal const int AmbiguousClassificationThreshold = 20;

		internal const int NextHighestClassificationThreshold = 30;

		internal const int AmbiguousClassificationRange = 30;

		internal const int MaxLayoutLines = 15;
	}
}
