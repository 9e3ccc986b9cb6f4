/*
 * Builds, per lookup name, dictionaries of country-spotting lookups for fast matching by value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synonor.Drademex.Standardize.Dal;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Caches country-spotting lookups from the data provider. Every member takes the same lock, so
    /// the cache is loaded once and searched safely from several threads.
    /// </summary>
    public class CountrySpottingLookupResourceLoader : ILookupResourceLoader<CountryTokenLookup>
    {
        private readonly DalProvider _provider;
        /// <summary>
        /// Null until the first member that needs it runs; it is then filled from the provider
        /// inside the lock.
        /// </summary>
        private IDictionary<string, IEnumerable<CountryTokenLookup>> _lookupTokens;
        private readonly object _lockObject = new object();

        /// <summary>
        /// For each lookup name, maps upper-cased lookup values to every lookup with that value;
        /// each name's map is built at most once, by LoadLookupDictionary.
        /// </summary>
        private readonly IDictionary<string, IDictionary<string, IEnumerable<CountryTokenLookup>>>
            _searchablelookupTokens = new Dictionary<string, IDictionary<string, IEnumerable<CountryTokenLookup>>>();

        public CountrySpottingLookupResourceLoader(DalProvider provider)
        {
            _provider = provider;
        }

        public IEnumerable<CountryTokenLookup> LoadLookups(string lookupTokenName)
        {
            lock (_lockObject)
            {
                if (_lookupTokens == null)
                {
                    _lookupTokens = _provider.LoadCountrySpottingLookups();
                }

                // An unknown name throws LookupNotFoundException, while a known name whose stored
                // value is null returns an empty array.
                if (!_lookupTokens.ContainsKey(lookupTokenName))
                {
                    throw new LookupNotFoundException();
                }

                return _lookupTokens[lookupTokenName] ?? new CountryTokenLookup[0];
            }
        }

        public IDictionary<string, IEnumerable<CountryTokenLookup>> LoadLookupDictionary(string lookupTokenName)
        {
            lock (_lockObject)
            {
                // Returns the cached map, so later calls skip both the load and the confidence
                // defaults.
                if (_searchablelookupTokens.ContainsKey(lookupTokenName))
                {
                    return _searchablelookupTokens[lookupTokenName];
                }

                var lookupDictionary = new Dictionary<string, IEnumerable<CountryTokenLookup>>();
                // This nested call takes the same lock again; C# locks are re-entrant for the
                // thread that holds them, so it does not deadlock.
                var lookupTokens = LoadLookups(lookupTokenName);

                foreach (var lookupToken in lookupTokens)
                {
                    // Upper-casing with the invariant culture ignores case, so "Paris" and "paris"
                    // both go under "PARIS".
                    var lookupValueKey = lookupToken.Value.ToUpperInvariant();

                    // Only the Country and MajorLocalities names get a default, and only for
                    // entries whose Confidence is null. The default is written onto the cached
                    // lookup object itself, so LoadLookups returns it afterwards as well.
                    switch (lookupTokenName)
                    {
                        case "Country":
                            lookupToken.Confidence = lookupToken.Confidence ?? 50;
                            break;
                        case "MajorLocalities":
                            lookupToken.Confidence = lookupToken.Confidence ?? 10;
                            break;
                    }

                    // For a repeated key, the existing sequence is copied into a new list and the
                    // lookup is appended, which keeps every lookup with that value in load order.
                    if (lookupDictionary.ContainsKey(lookupValueKey))
                    {
                        var values = new List<CountryTokenLookup>(lookupDictionary[lookupValueKey]);
                        values.Add(lookupToken);
                        lookupDictionary[lookupValueKey] = values;
                        continue;
                    }

                    var tokenList = new List<CountryTokenLookup>();
                    tokenList.Add(lookupToken);
                    lookupDictionary[lookupValueKey] = tokenList;
                }

                _searchablelookupTokens[lookupTokenName] = lookupDictionary;
                return lookupDictionary;
            }
        }

        public void RemoveLookups(string lookupTokenName)
        {
            lock (_lockObject)
            {
                if (_lookupTokens == null)
                {
                    _lookupTokens = _provider.LoadCountrySpottingLookups();
                }

                if (!_lookupTokens.ContainsKey(lookupTokenName))
                {
                    // An unknown name is ignored rather than reported.
                    return;
                }

                _lookupTokens.Remove(lookupTokenName);
            }
        }

        public bool IsLookupsExist(string lookupTokenName)
        {
            // The load and the read take the lock, as RemoveLookups does, so a removal is not
            // undone by a second load nor made while the dictionary is read.
            lock (_lockObject)
            {
                if (_lookupTokens == null)
                {
                    _lookupTokens = _provider.LoadCountrySpottingLookups();
                }

                IEnumerable<CountryTokenLookup> result;
                // True only when the name exists and its lookups hold at least one item.
                return (_lookupTokens.TryGetValue(lookupTokenName, out result) && result.Any());
            }
        }
    }
}
