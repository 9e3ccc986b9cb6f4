/*
 * Keeps, per country name, a list of exclusion strings that can be added over several calls and
 * read back as a read-only view.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model
{
    public class ExclusionResource
    {
        private Dictionary<string, List<string>> _countryExclusion;

        public ExclusionResource()
        {
            _countryExclusion = new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// A first add for a country stores a copy of the given list; later adds append, keeping
        /// duplicates. Names differing only in case are separate keys.
        /// </summary>
        public void AddExclusion(string countryName, IList<string> exclusionCollection)
        {
            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", nameof(countryName));
            }

            if (exclusionCollection == null)
            {
                throw new ArgumentNullException(nameof(exclusionCollection));
            }

            if (_countryExclusion.ContainsKey(countryName))
            {
                _countryExclusion[countryName].AddRange(exclusionCollection);
            }
            else
            {
                _countryExclusion.Add(countryName, exclusionCollection.ToList());
            }
        }

        public IEnumerable<string> GetExclusion(string countryName)
        {
            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", nameof(countryName));
            }

            if (_countryExclusion.ContainsKey(countryName))
            {
                // AsReadOnly wraps the stored list, so exclusions added later show through an
                // earlier returned view.
                return _countryExclusion[countryName].AsReadOnly();
            }

            // An unknown country gives null, not an empty sequence.
            return null;
        }
    }
}
