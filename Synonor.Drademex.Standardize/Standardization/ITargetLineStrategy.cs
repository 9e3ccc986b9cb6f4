/*
 * Finds the next or previous line among a set of in-scope line numbers, reporting success as a
 * bool.
 */
using System.Collections.Generic;

namespace Synonor.Drademex.Standardize.Standardization
{
	internal interface ITargetLineStrategy
	{
		bool TryGetNextLine(IEnumerable<uint> inScopedLines, uint currentLine, out uint nextLine);

		bool TryGetPreviousLine(IEnumerable<uint> inScopedLines, uint currentLine, out uint previousLine);
	}
}
