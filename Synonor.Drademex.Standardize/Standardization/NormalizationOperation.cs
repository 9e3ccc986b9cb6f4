/*
 * Normalization operations are numbered from 1, so 0 names none.
 */
namespace Synonor.Drademex.Standardize.Standardization
{
	public enum NormalizationOperation
	{
		StandardSpelling = 1,
		PrimaryLanguage,
		StandardAbbreviation
	}
}
