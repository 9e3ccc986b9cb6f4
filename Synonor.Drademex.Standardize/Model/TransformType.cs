/*
 * Four transform categories. Explicit is 0, which makes it the default value.
 */
using System;

namespace Synonor.Drademex.Standardize.Model
{
	[Serializable]
	public enum TransformType
	{
		Explicit,
		Ambiguous,
		Default,
		Uncategorized
	}
}
