/*
 * Writes name-grouped token collections to the destination given by the import options.
 */
using System.Collections.Generic;

namespace Synonor.Drademex.Standardize.Model
{
	public interface ITokenWriter<T>
	{
		void WriteAll(ImportOptions importOptions, IDictionary<string, IEnumerable<T>> values);
	}
}
