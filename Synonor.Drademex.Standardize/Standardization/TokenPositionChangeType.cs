/*
 * Kinds of token or line change. None, with value 0, is the default.
 */
namespace Synonor.Drademex.Standardize.Standardization
{
	internal enum TokenPositionChangeType
	{
		None,
		TokenMove,
		TokenRemove,
		LineAdd,
		LineRemove
	}
}
