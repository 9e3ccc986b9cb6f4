namespace Synonor.Drademex.Standardize.Standardization
{
	/// <summary>
	/// Kind of evidence that contributed to a country's probability on a line.
	/// </summary>
	internal enum CountryProbabilityType
	{
		Country,
		PostcodePrefix,
		PostcodePatterns,
		MajorLocalities
	}
}
