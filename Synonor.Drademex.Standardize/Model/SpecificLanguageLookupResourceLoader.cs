using System.Collections.Generic;
using System.Linq;
using Synonor.Drademex.Standardize.Dal;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// This is the lookup resource loader responsible for loading token lookup 
    /// in a specific language.
    /// </summary>
    internal class SpecificLanguageLookupResourceLoader : ILookupResourceLoader<TokenLookup>
    {
        /// <summary>
        /// The provider supplies every lookup of one language at once; the loader holds the result
        /// for its whole lifetime.
        /// </summary>
        private readonly DalProvider _provider;

        private readonly string _languageName;

        private readonly object _lockObject = new object();

        private IDictionary<string, IEnumerable<TokenLookup>> _lookupTokens;

        public SpecificLanguageLookupResourceLoader(DalProvider provider, string languageName)
        {
            _provider = provider;
            _languageName = languageName;
        }

        /// <summary>
        /// Loads the lookups.
        /// </summary>
        /// <param name="lookupTokenName">Name of the lookup token.</param>
        /// <returns>The lookup tokence</returns>
        public IEnumerable<TokenLookup> LoadLookups(string lookupTokenName)
        {
            lock(_lockObject)
            {
                // The whole language is loaded on the first call, under the lock, so concurrent
                // callers never start two loads.
                if(this._lookupTokens == null)
                {
                    this._lookupTokens = _provider.LoadTokenLookupsForLanguage(_languageName);
                }

                // A name absent from the loaded language is an error here, unlike in
                // IsLookupsExist, which answers false.
                if(!this._lookupTokens.ContainsKey(lookupTokenName))
                {
                    throw new LookupNotFoundException();
                }

                // A name present with a null list reads as an empty list, so callers can enumerate
                // without a null check.
                return this._lookupTokens[lookupTokenName] ?? new TokenLookup[] {};
            }
        }

        /// <summary>
        /// Removes the lookups.
        /// </summary>
        /// <param name="lookupTokenName">Name of the lookup token.</param>
        public void RemoveLookups(string lookupTokenName)
        {
            lock(_lockObject)
            {
                if(this._lookupTokens == null)
                {
                    this._lookupTokens = _provider.LoadTokenLookupsForLanguage(_languageName);
                }

                if(!this._lookupTokens.ContainsKey(lookupTokenName))
                {
                    return;
                }

                // Removal edits only the cached dictionary; a later call does not reload the
                // removed name.
                this._lookupTokens.Remove(lookupTokenName);
            }
        }

        /// <summary>
        /// Determines whether lookups exist.
        /// </summary>
        /// <param name="lookupTokenName">Name of the lookup token.</param>
        /// <returns><c>true</c> if lookups exist; otherwise, <c>false</c>.</returns>
        public bool IsLookupsExist(string lookupTokenName)
        {
            // This check is inside the lock, so only one thread loads the language.
            lock(this._lockObject)
            {
                if(this._lookupTokens == null)
                { 
                    this._lookupTokens = _provider.LoadTokenLookupsForLanguage(_languageName);
                }

                var isLookupsExist = this._lookupTokens.TryGetValue(lookupTokenName, out var lookups);

                // A name mapped to an empty list counts as not existing; a null list here would throw.
                return isLookupsExist && lookups.Any();
            }
        }

        public IDictionary<string, IEnumerable<TokenLookup>> LoadLookupDictionary(string lookupTokenName)
        {
            throw new System.NotImplementedException();
        }
    }
}
