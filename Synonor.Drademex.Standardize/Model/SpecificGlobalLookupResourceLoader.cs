/*
 * Serves global token lookups by name from one dictionary that the DalProvider supplies on the
 * first call to any lookup method and that is then kept for the life of the instance. Every method
 * takes the same lock, so the lazy load runs once and the methods never run at the same time on
 * one instance. RemoveLookups drops a name from the cached dictionary, after which LoadLookups for
 * that name throws LookupNotFoundException and IsLookupsExist returns false.
 */
using Synonor.Drademex.Standardize.Dal;
using System.Collections.Generic;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model
{
    internal class SpecificGlobalLookupResourceLoader : ILookupResourceLoader<TokenLookup>
    {
        private readonly DalProvider _provider;
        private readonly object _lockObject = new object();
        /// <summary>
        /// Null until the first call fills it; after that it is never reassigned, only shrunk by
        /// RemoveLookups.
        /// </summary>
        private IDictionary<string, IEnumerable<TokenLookup>> _lookupTokens;

        public SpecificGlobalLookupResourceLoader(DalProvider provider)
        {
            this._provider = provider;
        }

        public IEnumerable<TokenLookup> LoadLookups(string lookupTokenName)
        {
            lock (this._lockObject)
            {
                if (this._lookupTokens == null)
                {
                    // The global lookups are loaded once, on first use, while holding the lock.
                    this._lookupTokens = this._provider.LoadTokenLookupsForGlobal();
                }

                // An unknown name throws LookupNotFoundException, unlike RemoveLookups, which
                // ignores it.
                if (!this._lookupTokens.ContainsKey(lookupTokenName))
                {
                    throw new LookupNotFoundException();
                }

                // A name stored with a null list yields an empty array instead of null.
                return this._lookupTokens[lookupTokenName] ?? new TokenLookup[0];
            }
        }

        public void RemoveLookups(string lookupTokenName)
        {
            lock (this._lockObject)
            {
                // Same lazy load as in LoadLookups, so a removal can come before any read.
                if (this._lookupTokens == null)
                {
                    this._lookupTokens = this._provider.LoadTokenLookupsForGlobal();
                }

                // Removing an unknown name is a silent no-op.
                if (!this._lookupTokens.ContainsKey(lookupTokenName))
                {
                    return;
                }

                this._lookupTokens.Remove(lookupTokenName);
            }
        }

        public bool IsLookupsExist(string lookupTokenName)
        {
            lock (this._lockObject)
            {
                if (this._lookupTokens == null)
                {
                    this._lookupTokens = this._provider.LoadTokenLookupsForGlobal();
                }

                IEnumerable<TokenLookup> enumerable;
                // True only when the list exists and holds at least one item.
                return this._lookupTokens.TryGetValue(lookupTokenName, out enumerable) && enumerable.Any();
            }
        }

        public IDictionary<string, IEnumerable<TokenLookup>> LoadLookupDictionary(string lookupTokenName)
        {
            throw new System.NotImplementedException();
        }
    }
}
