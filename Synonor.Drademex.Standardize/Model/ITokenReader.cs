/*
 * Reads all import tokens grouped by name and returns validation problems through an out list.
 */
using System.Collections.Generic;

namespace Synonor.Drademex.Standardize.Model
{
	public interface ITokenReader<T>
	{
		Dictionary<string, IEnumerable<T>> ReadAll(ImportOptions importOptions, out List<CsvValidationResult> results);
	}
}
