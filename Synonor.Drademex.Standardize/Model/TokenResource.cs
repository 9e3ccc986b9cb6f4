/*
 * Answers value searches by querying three sub-resources built from the same lookups (full,
 * partial and constraint-partial) and chaining their results. It keeps no sorted storage of its
 * own, so Count, Resource and Sort do not work like in a single sorted resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model
{
    public class TokenResource : SortedResource<TokenLookup>
    {
        private SortedResource<TokenLookup> _tokenResource;
        private SortedResource<TokenLookup> _partialTokenResource;
        private SortedResource<TokenLookup> _constraintPartialTokenResource;

        /// <summary>
        /// The same sequence is passed to all three sub-resources, so a lazy query may be
        /// enumerated three times; passing a list or an array avoids running it again.
        /// </summary>
        public TokenResource(IEnumerable<TokenLookup> resource)
            : this(new FullTokenResource(resource), new PartialTokenResource(resource), new ConstraintPartialTokenResource(resource))
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource", "Resource is null or empty");
            }
        }

        protected TokenResource(SortedResource<TokenLookup> fullTokenResource, SortedResource<TokenLookup> partialTokenResource, SortedResource<TokenLookup> constraintPartialTokenResource)
        {
            if (fullTokenResource == null)
            {
                throw new ArgumentNullException("fullTokenResource", "Full Token Resource is null or empty");
            }

            if (partialTokenResource == null)
            {
                throw new ArgumentNullException("partialTokenResource", "Partial Token Resource is null or empty");
            }

            _tokenResource = fullTokenResource;
            _partialTokenResource = partialTokenResource;
            _constraintPartialTokenResource = constraintPartialTokenResource; 
        }

        /// <summary>
        /// Adds the three counts, so a lookup held by more than one sub-resource is counted once
        /// for each.
        /// </summary>
        public override int Count
        {
            get
            {
                return
                    _partialTokenResource.Count +
                    _tokenResource.Count +
                    _constraintPartialTokenResource.Count;
            }
        }

        /// <summary>
        /// Returns null, since this class keeps no buckets of its own.
        /// </summary>
        internal override List<TokenLookup>[] Resource
        {
            get { return null; }
        }

        public override IEnumerable<TokenLookup> GetResourceWithValue(string value)
        {
            return Search(value);
        }

        protected override void Sort(IEnumerable<TokenLookup> resource)
        {
            // Always throws; this class has nothing of its own to sort.
            throw new NotImplementedException("Sort is not used in this class.");
        }

        protected override IEnumerable<TokenLookup> Search(string value)
        {
            IEnumerable<TokenLookup> fullTokenLookups = _tokenResource.GetResourceWithValue(value);
            IEnumerable<TokenLookup> partialTokenLookups = _partialTokenResource.GetResourceWithValue(value);
            IEnumerable<TokenLookup> constraintPartialTokenLookups = _constraintPartialTokenResource.GetResourceWithValue(value);

            // Results are ordered full matches first, then partial, then constraint-partial, and a
            // lookup found by several sub-resources appears once for each of them.
            return fullTokenLookups.Concat(partialTokenLookups).Concat(constraintPartialTokenLookups);
        }
    }
}
