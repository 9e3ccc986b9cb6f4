/*
 * Picks the previous, current or next line as a target.
 */
using System;

namespace Synonor.Drademex.Standardize.Model
{
	[Serializable]
	public enum TargetLine
	{
		Previous,
		Current,
		Next
	}
}
