namespace Synonor.Drademex.Standardize.Standardization
{
	/// <summary>
	/// None = 0 means no normalization has been applied; StandardSpelling, PrimaryLanguage and
	/// StandardAbbreviation match NormalizationOperation numerically. PRECASED is the value as
	/// classified, FULL the standard spelling, and CASE_ADJUSTED_FULL the standard spelling in
	/// title case.
	/// </summary>
	public enum NormalizationState
	{
		None,
		StandardSpelling,
		PrimaryLanguage,
		StandardAbbreviation,
		PRECASED,
		FULL,
		CASE_ADJUSTED_FULL
	}
}
