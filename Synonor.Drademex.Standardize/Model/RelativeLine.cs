/*
 * Lets a caller name the line before or after the current one.
 */
using System;

namespace Synonor.Drademex.Standardize.Model
{
	[Serializable]
	public enum RelativeLine
	{
		Previous,
		Next
	}
}
