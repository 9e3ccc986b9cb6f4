/*
 * These flags combine, so Start|End has the value 5.
 */
using System;

namespace Synonor.Drademex.Standardize.Model
{
	[Serializable]
	[Flags]
	public enum TokenPosition
	{
		Start = 1,
		Middle = 2,
		End = 4
	}
}
