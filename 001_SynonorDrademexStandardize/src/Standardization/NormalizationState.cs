namespace Synonor.Drademex.Standardize.Standardization
{
	/// <summary>
	/// None = 0 means no normalization has been applied; the other values match
	/// NormalizationOperation numerically.
	/// </summary>
	public enum NormalizationState
	{
		None,
		StandardSpelling,
		PrimaryLanguage,
		StandardAbbreviation
	}
}
