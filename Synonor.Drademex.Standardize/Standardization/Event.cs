/*
 * Numbered standardization events backed by uint. Each value is assigned explicitly, and the
 * numbers leave gaps. The uint backing matches the key type of
 * INonContextResource.EventDefinitions, so a value cast to uint can key that dictionary, for
 * example EmptyTransaction as 47. A new event must take an unused number, and renumbering an
 * existing one changes its key.
 */
namespace Synonor.Drademex.Standardize.Standardization
{
	internal enum Event : uint
	{
		/// <summary>
		/// None is 0, so it is default(Event).
		/// </summary>
		None = 0u,
		/// <summary>
		/// Name, premise-and-street and organisation each get an explicit, an ambiguous and a
		/// default event, in that order. The numbers step through 9–11, 12–14 and 15–17.
		/// </summary>
		ExplicitRuleTypeAppliedToName = 9u,
		AmbiguousRuleTypeAppliedToName = 10u,
		DefaultRuleTypeAppliedToName = 11u,
		ExplicitTransformationRuleAppliedToPremiseAndStreet = 12u,
		AmbiguousTransformationRuleAppliedToPremiseAndStreet = 13u,
		DefaultTransformationRuleAppliedToPremiseAndStreet = 14u,
		ExplicitTransformationRuleAppliedToOrganisation = 15u,
		AmbiguousTransformationRuleAppliedToOrganisation = 16u,
		DefaultTransformationRuleAppliedToOrganisation = 17u,
		/// <summary>
		/// Country-derivation events run from 29 to 37, followed by line-classification and
		/// country-support events.
		/// </summary>
		UnableToDeriveCountryFromAddress = 29u,
		PossibleMultipleCountryOfOrigin = 30u,
		CountryAssignedToDefaultIso = 31u,
		TransactionProcessUnderGlobalContext = 32u,
		CountryDescriptorToDeriveCountry = 33u,
		PostcodePatternToDeriveCountry = 34u,
		MajorLocalityToDeriveCountry = 35u,
		PostcodePrefixToDeriveCountry = 36u,
		CombinationTechniquesToDeriveCountry = 37u,
		AmbiguousLineClassification = 38u,
		InvalidSuppliedIsoCountrySpottingUsed = 39u,
		UserDataHasExceedTenLines = 40u,
		CountryAssignedToUserSuppliedIso = 41u,
		UserSuppliedIsoNotSupportedByAddress = 42u,
		LowConfidenceOnPostcodeIsolation = 43u,
		CountryNotSupportedByConfig = 44u,
		NotAllLinesCouldBeClassified = 46u,
		EmptyTransaction = 47u,
		UnableToLocateNameInformation = 48u,
		UnableToLocatePremiseAndStreetInformation = 49u,
		UnableToLocateLocalityInformation = 50u,
		FinalClassificationDifferentFromUserSuggested = 51u,
		FinalClassificationDifferentFromUserHinted = 52u,
		NameTransformationHasFailed = 55u,
		PremiseAndStreetTransformationHasFailed = 56u,
		OrganisationTransformationHasFailed = 57u,
		LinesResequenced = 59u,
		LocalityElementHaveNotBeenVerified = 62u,
		DoubleDependantLocalityUserKnowledgeAppliedAsGazetteer = 63u,
		DependantLocalityUserKnowledgeAppliedAsGazetteer = 64u,
		LocalityUserKnowledgeAppliedAsGazetteer = 65u,
		ProvinceUserKnowledgeAppliedAsGazetteer = 66u,
		AppliedInitialClassification = 67u,
		AppliedInitialTransformation = 68u,
		FailedInitialTransformation = 69u,
		MultipleInitialClassificationOnSameLine = 70u,
		AppliedDateTransformation = 71u,
		FailedDateTransformation = 72u,
		MultipleValidGazetteerIdentified = 78u,
		IsolateLocalityItemsWithLowConfidence = 79u,
		/// <summary>
		/// At 140, this value sits well apart from the rest of the numbering.
		/// </summary>
		CountryNotSupportedByLicense = 140u
	}
}
