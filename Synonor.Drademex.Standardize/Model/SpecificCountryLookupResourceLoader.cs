/*
 * Loads every token lookup for one country from the DalProvider on the first call to a lookup
 * method and caches the resulting dictionary. Reads, existence checks and removals by lookup name
 * are then answered from that cache. Each method touches the cache under the same lock, so
 * concurrent first calls do not load it twice, and a removal never interleaves with a read.
 */
using Synonor.Drademex.Standardize.Dal;
using System.Collections.Generic;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model
{
    internal class SpecificCountryLookupResourceLoader : ILookupResourceLoader<TokenLookup>
    {
        private readonly DalProvider _provider;
        private readonly string _countryName;
        private readonly object _lockObject = new object();
        /// <summary>
        /// Null until first use; after that it holds whatever dictionary the provider returns for
        /// the country.
        /// </summary>
        private IDictionary<string, IEnumerable<TokenLookup>> _lookupTokens;

        public SpecificCountryLookupResourceLoader(DalProvider provider, string countryName)
        {
            this._provider = provider;
            this._countryName = countryName;
        }

        public IEnumerable<TokenLookup> LoadLookups(string lookupTokenName)
        {
            lock (this._lockObject)
            {
                if (this._lookupTokens == null)
                {
                    this._lookupTokens = this._provider.LoadTokenLookupsForCountry(_countryName);
                }

                // A name whose stored value is null yields an empty array.
                return this._lookupTokens[lookupTokenName] ?? new TokenLookup[0];
            }
        }

        public void RemoveLookups(string lookupTokenName)
        {
            lock (this._lockObject)
            {
                if (this._lookupTokens == null)
                {
                    this._lookupTokens = this._provider.LoadTokenLookupsForCountry(this._countryName);
                }

                if (!this._lookupTokens.ContainsKey(lookupTokenName))
                {
                    return;
                }

                // Only the cached dictionary is changed, so a removed name then reads as not
                // existing.
                this._lookupTokens.Remove(lookupTokenName);
            }
        }

        public bool IsLookupsExist(string lookupTokenName)
        {
            // The null check is done inside the lock, so only one thread loads the data.
            lock (this._lockObject)
            {
                if (this._lookupTokens == null)
                {
                    this._lookupTokens = this._provider.LoadTokenLookupsForCountry(this._countryName);
                }

                IEnumerable<TokenLookup> enumerable;
                // True only when the name is present and its sequence has at least one item, so an
                // empty entry counts as missing.
                return this._lookupTokens.TryGetValue(lookupTokenName, out enumerable) && enumerable.Any();
            }
        }

        public IDictionary<string, IEnumerable<TokenLookup>> LoadLookupDictionary(string lookupTokenName)
        {
            throw new System.NotImplementedException();
        }
    }
}
