using System;
using System.Collections.Generic;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Represents full token resource.
    /// </summary>
    public class FullTokenResource : SortedResource<TokenLookup>
    {
        /// <summary>
        /// Holds only Normal tokens, keyed by their upper-invariant value, so lookups ignore case.
        /// </summary>
        private IDictionary<string, TokenLookup> _sortedTokenLookupResource;

        /// <summary>
        /// Initializes FullTokenResource using specified resource data.
        /// </summary>
        /// <param name="resource">Specifies the token lookups.</param>
        public FullTokenResource(IEnumerable<TokenLookup> resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource", "Resource is null or empty");
            }

            Sort(resource);
        }

        /// <summary>
        /// Gets total token lookup.
        /// </summary>
        public override int Count
        {
            get { return this._sortedTokenLookupResource.Count; }
        }

        internal override List<TokenLookup>[] Resource
        {
            get
            {
                // Returns a new, empty 40-slot array on every access; this class looks tokens up
                // in the dictionary instead.
                return new List<TokenLookup>[40];
            }
        }

        /// <summary>
        /// Sorts token resource.
        /// </summary>
        /// <param name="resource">Specifies the token lookup to be sorted</param>
        protected override void Sort(IEnumerable<TokenLookup> resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource", "Resource is null or empty");
            }

            // Tokens of any other type are dropped and never found by Search.
            IEnumerable<TokenLookup> normalTokenResource = from r in resource
                                                           where r.Type.Equals(TokenType.Normal)
                                                           select r;

            _sortedTokenLookupResource = new Dictionary<string, TokenLookup>(normalTokenResource.Count());
            foreach (TokenLookup token in normalTokenResource)
            {
                // Two Normal tokens differing only in case map to the same key, and Add then
                // throws ArgumentException.
                _sortedTokenLookupResource.Add(token.Value.ToUpperInvariant(), token);
            }
        }

        /// <summary>
        /// Searches for a specified token lookup.
        /// </summary>
        /// <param name="value">Specifies the token lookup to find.</param>
        /// <returns>Returns list of token lookup.</returns>
        protected override IEnumerable<TokenLookup> Search(string value)
        {
            // Uppercasing the input matches the keys built in Sort; a null value throws here.
            string upperValue = value.ToUpperInvariant();

            TokenLookup tokenLookup;
            if (_sortedTokenLookupResource.TryGetValue(upperValue, out tokenLookup))
            {
                return new[] { tokenLookup };
            }

            return Enumerable.Empty<TokenLookup>();
        }
    }
}
