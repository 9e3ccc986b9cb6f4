/*
 * Source kinds for a line classification probability, numbered 0 to 2.
 */
namespace Synonor.Drademex.Standardize.Standardization
{
	internal enum ClassificationProbabilityType
	{
		UserKnowledge = 0,
		InitialLineContext = 1,
		ContextRule = 2
	}
}
