/*
 * Combinable token-kind flags. Normal is 0, meaning no flag is set, so HasFlag(Normal) is true for
 * every value.
 */
using System;

namespace Synonor.Drademex.Standardize.Model
{
	[Flags]
	public enum TokenType
	{
		Normal = 0,
		PartialPrefix = 1,
		PartialSuffix = 2,
		PartialMiddle = 4,
		ConstraintPrefix = 8,
		ConstraintSuffix = 0x10,
		ConstraintMiddle = 0x20
	}
}
