/*
 * Loads, removes and checks for lookup resources by token name, returning either a flat sequence
 * or a name-to-lookups dictionary.
 */
using System.Collections.Generic;

namespace Synonor.Drademex.Standardize.Model
{
	internal interface ILookupResourceLoader<T>
	{
		IEnumerable<T> LoadLookups(string lookupTokenName);
		IDictionary<string, IEnumerable<T>> LoadLookupDictionary(string lookupTokenName);
		void RemoveLookups(string lookupTokenName);
		bool IsLookupsExist(string lookupTokenName);
	}
}
