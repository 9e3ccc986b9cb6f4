/*
 * Marks user input as hinted or suggested. Hinted is the zero default.
 */
namespace Synonor.Drademex.Standardize
{
	public enum UserInfluenceType
	{
		Hinted,
		Suggested
	}
}
