/*
 * Shared model enumerations covering import kinds and modes, classification and pattern settings,
 * country code formats, gazetteer levels and layout markers.
 */
using System;

namespace Synonor.Drademex.Standardize.Model
{
	public enum ImportType
	{
		CommaSeparated
	}

	public enum ImportResourceType
	{
		Token,
		Gazetteer
	}

	public enum CsvImportMode
	{
		Append,
		Overwrite
	}
	[Serializable]
	public enum ClassificationType
	{
		Gazetteer,
		TokenRecognition,
		Hint
	}

	[Serializable]
	public enum IdentificationType
	{
		Lookup,
		Regex,
		Abbreviation
	}

	public enum CountryFormat
	{
		Iso3, Iso2, IsoNumericCode, OfficialEnglishName, OfficialLocalLanguageName
	}
	
	/// <summary>
	/// A narrower set than CountryFormat that allows only the code forms, with neither official
	/// name form.
	/// </summary>
	public enum CountryInputFormat
	{
		Iso3, Iso2, IsoNumericCode
	}
	
	[Serializable]
	public enum OperatorType
	{
		MoreThan,
		LessThan,
		Equal
	}
	[Serializable]
	public enum InfluenceLevel
	{
		Hint,
		Suggest
	}

	[Serializable]
	public enum DescriptiveEventSeverity
	{
		Error,
		Warning,
		Informational
	}

	[Serializable]
	public enum PatternType
	{
		Token,

		Line
	}

	[Serializable]
	public enum ProbabilityImpactType
	{
		Integer,

		MinusConfidence,

		Influenced
	}

	public enum PatternMetaCharacter
	{
		Optional
	}

	public enum GazetteerType
	{
		Province,
		Locality,
		DependentLocality,
		DoubleDependentLocality
	}

	public enum LayoutMetaCharacter
	{
		None,
		Remainder
	}
}
