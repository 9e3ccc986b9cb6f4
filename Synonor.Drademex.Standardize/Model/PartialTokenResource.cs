using System;
using System.Collections.Generic;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Partial token resource.
    /// </summary>
    public class PartialTokenResource : SortedResource<TokenLookup>
    {
        #region Construcotrs
        /// <summary>
        /// Initializes a new instance of the <see cref="PartialTokenResource"/> class.
        /// </summary>
        /// <param name="resource">The resource.</param>
        public PartialTokenResource(IEnumerable<TokenLookup> resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource", "Resource is null or empty");
            }

            this.Sort(resource);
        }
        #endregion

        #region Fields
        private Dictionary<char, List<TokenLookup>> _prefixTokenResource = new Dictionary<char, List<TokenLookup>>();
        private Dictionary<char, List<TokenLookup>> _subfixTokenResource = new Dictionary<char, List<TokenLookup>>();
        private List<TokenLookup> _middleTokenResource = new List<TokenLookup>();

        #endregion

        #region Properties
        /// <summary>
        /// Gets the length.
        /// </summary>
        public override int Count
        {
            get
            {
                // Counts the items across the three partial buckets. The base Resource array is
                // not used by this class.
                return this._prefixTokenResource.Sum(x => x.Value.Count) + this._subfixTokenResource.Sum(x => x.Value.Count) + this._middleTokenResource.Count;
            }
        }

        /// <summary>
        /// Gets the lookup.
        /// </summary>
        internal override List<TokenLookup>[] Resource
        {
            // Always null, so the base GetResourceWithValue would always return empty. That is why
            // this class overrides it.
            get { return null; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Gets the resource with the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The <see cref="IEnumerable{TokenLookup}"/> value containing the resource with the specified value.</returns>
        public override IEnumerable<TokenLookup> GetResourceWithValue(string value)
        {
            // because FoundBy in TokenLookup cant be more than one words
            // and also if don't have any partial token resource dont do the search at all
            // it is one time process for each TrieIndex
            if (string.IsNullOrEmpty(value) || value.Contains(" ") || (this._prefixTokenResource.Count.Equals(0) && this._subfixTokenResource.Count.Equals(0) && this._middleTokenResource.Count.Equals(0)))
            {
                return new TokenLookup[0];
            }

            return this.Search(value);
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Sorts the specified partial token resource.
        /// </summary>
        /// <param name="resource">The resource.</param>
        protected override void Sort(IEnumerable<TokenLookup> resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource", "Resource is null");
            }
            foreach (var item in resource)
            {
                string tokenValue = item.Value;
                switch (item.Type)
                {
                    case TokenType.PartialPrefix:
                        // Bucketed by the first character in upper case. An empty token value
                        // throws IndexOutOfRangeException here.
                        char prefixIndex = char.ToUpperInvariant(tokenValue[0]);
                        if (!_prefixTokenResource.ContainsKey(prefixIndex))
                        {
                            _prefixTokenResource.Add(prefixIndex, new List<TokenLookup>());
                        }

                        _prefixTokenResource[prefixIndex].Add(item);
                        break;

                    case TokenType.PartialSuffix:
                        // Suffix tokens are bucketed by their last character in upper case.
                        char suffixIndex = char.ToUpperInvariant(tokenValue[tokenValue.Length - 1]);

                        if (!_subfixTokenResource.ContainsKey(suffixIndex))
                        {
                            _subfixTokenResource.Add(suffixIndex, new List<TokenLookup>());
                        }

                        _subfixTokenResource[suffixIndex].Add(item);
                        break;

                    case TokenType.PartialMiddle:
                        this._middleTokenResource.Add(item);
                        break;

                    // Token types other than the three partial kinds are dropped.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Searches the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The <see cref="IEnumerable{TokenLookup}"/> value containing the searched token.</returns>
        protected override IEnumerable<TokenLookup> Search(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("Value is null or empty.", "value");
            }

            value = value.ToUpperInvariant();
            // The value is upper-cased first so its first and last characters line up with the
            // upper-cased bucket keys.
            char prefixIndex = value[0];
            char suffixIndex = value[value.Length - 1];

            // if doesnt match any indexes return empty output
            List<TokenLookup> matchedTokens = new List<TokenLookup>();

            // The stored value length includes its '*' marker. A token may therefore be at most
            // one character longer than the input, so "AB*" (length 3) matches "ABC" but "ABCD*"
            // does not.
            int minLength = value.Length + 1;

            // Retrieve Prefix
            // minLength + 1 so the if any Prefix as long as the original value it will be included
            if (this._prefixTokenResource.ContainsKey(prefixIndex))
            {
                IEnumerable<TokenLookup> resultPrefix = this._prefixTokenResource[prefixIndex].Where(x => value.StartsWith(x.Value.TrimEnd('*'), StringComparison.OrdinalIgnoreCase) && minLength > x.Value.Length);
                matchedTokens.AddRange(resultPrefix);
            }

            // Retrieve Suffix
            if (this._subfixTokenResource.ContainsKey(suffixIndex))
            {
                IEnumerable<TokenLookup> resultSuffix = this._subfixTokenResource[suffixIndex].Where(x => value.EndsWith(x.Value.TrimStart('*'), StringComparison.OrdinalIgnoreCase) && minLength > x.Value.Length);
                matchedTokens.AddRange(resultSuffix);
            }

            // Retrieve Middle
            if (this._middleTokenResource.Count > 0)
            {
                // found middle should be longer than the original value
                minLength = value.Length + 2;
                // Middle tokens are scanned linearly because they have no index character.
                IEnumerable<TokenLookup> resultMiddle = this._middleTokenResource.Where(x =>
                {
                    string tokenValue = x.Value.Trim('*').ToUpperInvariant();
                    int index = value.IndexOf(tokenValue, StringComparison.OrdinalIgnoreCase);
                    int length = tokenValue.Length;
                    // The token must sit strictly inside the value, not at its start or end. Only
                    // the first occurrence is checked, so "XAX" found at index 0 is rejected even
                    // if it appears again further in. The limit allows a stored token two
                    // characters longer than the input, for example "*B*" fits "ABC".
                    if (value.Contains(tokenValue) && index != 0 && (index + length) != value.Length && minLength > x.Value.Length)
                    {
                        return true;
                    }

                    return false;
                });

                matchedTokens.AddRange(resultMiddle);
            }

            // One token can appear in more than one result group, and the list is not
            // de-duplicated.
            return matchedTokens;
        }
        #endregion
    }
}
