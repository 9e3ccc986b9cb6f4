using System;
using System.Collections.Generic;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// A list of <see cref="GazetteerLookup"/> organized by value.
    /// </summary>
    public class GazetteerResource : SortedResource<GazetteerLookup>
    {
        /// <summary>
        /// Keys are upper-cased with the invariant culture. One lookup appears under its value, its
        /// standard abbreviation and each alias, so a single lookup can be reached by several keys.
        /// </summary>
        private IDictionary<string, IEnumerable<GazetteerLookup>> _sortedLookups;
        /// <summary>
        /// Keyed by Id, and Count reports its size. A duplicate Id makes Dictionary.Add throw
        /// during construction.
        /// </summary>
        private Dictionary<Guid, GazetteerLookup> _guidLookup;

        /// <summary>
        /// Initializes a new instance of the <see cref="GazetteerResource"/> class.
        /// </summary>
        /// <param name="resource">Collection of <see cref="GazetteerLookup"/> to be sorted.</param>
        public GazetteerResource(IEnumerable<GazetteerLookup> resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException(nameof(resource), "Resource is null or empty");
            }

            // Sort the resources based on value and alias for fast search
            Sort(resource);
        }

        /// <summary>
        /// Gets number of resources.
        /// </summary>
        public override int Count => _guidLookup.Count;

        /// <summary>
        /// Gets sorted resource container.
        /// </summary>
        internal override List<GazetteerLookup>[] Resource => new List<GazetteerLookup>[50];

        /// <summary>
        /// Gets the <see cref="GazetteerLookup"/> with the specified id.
        /// </summary>
        /// <param name="id">The Id of the <see cref="GazetteerLookup"/>.</param>
        /// <returns><see cref="GazetteerLookup"/> with the matching id; returns <see langword="null"/> if not found.</returns>
        public GazetteerLookup GetResource(Guid id)
        {
            if (_guidLookup.ContainsKey(id))
            {
                return _guidLookup[id];
            }

            return null;
        }

        /// <summary>
        /// Sorts the resources based on value and alias for fast search.
        /// </summary>
        /// <param name="resource">Resource to sort.</param>
        protected override void Sort(IEnumerable<GazetteerLookup> resource)
        {
            resource = resource ?? throw new ArgumentNullException(nameof(resource), "Resource is null or empty");

            // Capacity is sized by the number of lookups, which enumerates the source one extra
            // time before the loop.
            _sortedLookups = new Dictionary<string, IEnumerable<GazetteerLookup>>(resource.Count());
            _guidLookup = new Dictionary<Guid, GazetteerLookup>();

            // Sort the resources based on value and alias for fast search
            foreach (GazetteerLookup gazetteerResource in resource)
            {
                _guidLookup.Add(gazetteerResource.Id, gazetteerResource);

                string variable = gazetteerResource.Value.ToUpperInvariant();
                List<GazetteerLookup> list;
                if (_sortedLookups.ContainsKey(variable))
                {
                    // The existing entry is copied into a new list, never changed in place. A list
                    // handed out earlier by Search therefore does not change.
                    list = new List<GazetteerLookup>(_sortedLookups[variable]);
                }
                else
                {
                    list = new List<GazetteerLookup>();
                }

                list.Add(gazetteerResource);
                _sortedLookups[variable] = list;

                // An empty or null abbreviation gets no key. If the abbreviation upper-cases to
                // the same text as the value, the lookup is listed twice under that key.
                if (!string.IsNullOrEmpty(gazetteerResource.StandardAbbreviation))
                {
                    variable = gazetteerResource.StandardAbbreviation.ToUpperInvariant();
                    if (_sortedLookups.ContainsKey(variable))
                    {
                        list = new List<GazetteerLookup>(_sortedLookups[variable]);
                    }
                    else
                    {
                        list = new List<GazetteerLookup>();
                    }

                    list.Add(gazetteerResource);
                    _sortedLookups[variable] = list;
                }

                // Aliases must not be null, because the foreach would throw; an empty string alias
                // still becomes a key.
                foreach (string alias in gazetteerResource.Aliases)
                {
                    variable = alias.ToUpperInvariant();
                    if (_sortedLookups.ContainsKey(variable))
                    {
                        list = new List<GazetteerLookup>(_sortedLookups[variable]);
                    }
                    else
                    {
                        list = new List<GazetteerLookup>();
                    }

                    list.Add(gazetteerResource);
                    _sortedLookups[variable] = list;
                }
            }
        }

        /// <summary>
        /// Searches the available <see cref="GazetteerLookup"/>(s) value property with the search value.
        /// </summary>
        /// <param name="value">Value to search.</param>
        /// <returns>List of available<see cref="GazetteerLookup"/>(s) that matches the search value.</returns>
        protected override IEnumerable<GazetteerLookup> Search(string value)
        {
            // The search key is upper-cased the same way as the stored keys, so matching ignores
            // case: "main" finds a lookup stored as "Main". Passing null throws.
            string variable = value.ToUpperInvariant();

            if (_sortedLookups.TryGetValue(variable, out var sortedLookups))
            {
                return sortedLookups;
            }
            else
            {
                // A miss returns an empty sequence, never null.
                return Enumerable.Empty<GazetteerLookup>();
            }
        }
    }
}
