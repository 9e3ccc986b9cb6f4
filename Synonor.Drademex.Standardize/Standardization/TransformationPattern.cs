/*
 * Which transformation pattern applies. None, with value 0, is the default.
 */
namespace Synonor.Drademex.Standardize.Standardization
{
	public enum TransformationPattern
	{
		None,
		Name,
		Organisation,
		PremiseAndStreet
	}
}
