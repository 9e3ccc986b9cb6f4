using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Entity class for Transformation container.
    /// </summary>
    [Serializable]
    public class TransformationContainer : ConfigurationModelBase
    {
        /// <summary>
        /// Rules are keyed by a generated GUID string, and ExecutionOrder is counted per
        /// TransformType, starting at 1.
        /// </summary>
        private IDictionary<string, Transformation> _transformations;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransformationContainer"/> class.
        /// </summary>
        public TransformationContainer()
        {
            _transformations = new Dictionary<string, Transformation>();
        }

        /// <summary>
        /// Gets the transformations.
        /// </summary>
        /// <value>The transformations.</value>
        public ReadOnlyDictionary<string, Transformation> Transformations
        {
            get
            {
                // A new wrapper is built on each read; it still reflects later changes to the
                // underlying dictionary.
                return new ReadOnlyDictionary<string, Transformation>(this._transformations);
            }
        }

        /// <summary>
        /// Adds the transformation rule.
        /// </summary>
        /// <param name="transformationRule">The transformation rule.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="transformationRule"/> is null.</exception>
        public void AddTransformationRule(Transformation transformationRule)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }

            this.AddTransformationRule(transformationRule, false);
        }

        /// <summary>
        /// Adds the transformation rule.
        /// </summary>
        /// <param name="transformationRule">The transformation rule.</param>
        /// <param name="isLocalizing">if set to <c>true</c> [is localizing].</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="transformationRule"/> is null.</exception>
        public void AddTransformationRule(Transformation transformationRule, bool isLocalizing)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }

            // Any incoming Key is replaced, so adding the same rule twice gives two entries.
            transformationRule.Key = Guid.NewGuid().ToString();

            // When localizing, the rule keeps the ExecutionOrder it already has.
            if (_transformations.Count < 1 && !isLocalizing)
            {
                transformationRule.ExecutionOrder = 1;
            }
            else if(!isLocalizing)
            {
            var transformationsOfSameType = _transformations.Values.Where(t => t.TransformType == transformationRule.TransformType);
            var lastExecutionOrder = 1;

            // Order continues after the highest order of the same type; with orders 1, 2 and 3,
            // the new rule gets 4.
            if (transformationsOfSameType.Count() > 0)
            {
                lastExecutionOrder = transformationsOfSameType.Max(e => e.ExecutionOrder) + 1;
            }

            transformationRule.ExecutionOrder = lastExecutionOrder;
        }

            this._transformations.Add(transformationRule.Key, transformationRule);
        }

        /// <summary>
        /// Updates the transformation rule.
        /// </summary>
        /// <param name="transformationRule">The transformation rule.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="transformationRule"/> is null.</exception>
        public void UpdateTransformationRule(Transformation transformationRule)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }

            // Updates must reuse a key that was handed out by an add method.
            if (!this._transformations.ContainsKey(transformationRule.Key))
            {
                throw new InvalidOperationException("Invalid transformation key.");
            }

            this._transformations[transformationRule.Key] = transformationRule;
        }

        /// <summary>
        /// Removes the transformation rule.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <exception cref="ArgumentException">The <paramref name="guid"/> is null or empty.</exception>
        public void RemoveTransformationRule(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                throw new ArgumentException("GUID is null or empty.", "guid");
            }

            // An unknown GUID throws KeyNotFoundException from the indexer.
            var transformationToBeDeleted = _transformations[guid];

            // Later rules of the same type move up one place, so orders stay 1..n with no gap;
            // deleting 2 of 1, 2, 3 leaves 1, 2.
            foreach (var transform in _transformations.Values.Where(e => e.ExecutionOrder > transformationToBeDeleted.ExecutionOrder).Where(t => t.TransformType == transformationToBeDeleted.TransformType))
            {
                transform.ExecutionOrder--;
            }

            this._transformations.Remove(guid);
        }

        /// <summary>
        /// Swaps the transformation rule.
        /// </summary>
        /// <param name="transformationRule">The transformation rule.</param>
        /// <param name="withPrevious">if set to <c>true</c> [with previous].</param>
        /// <exception cref="ArgumentNullException">The <paramref name="transformationRule"/> is null.</exception>
        public void SwapTransformationRule(Transformation transformationRule, bool withPrevious)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }

            // The stored instance is looked up by key, so the orders change on that instance,
            // whatever object was passed in.
            var swapFrom = _transformations[transformationRule.Key];

            if (withPrevious)
            {
                if (swapFrom.ExecutionOrder > 1)
                {
                    // This relies on orders of one type being contiguous; a gap makes First throw.
                    var swapWith = _transformations.Values.Where(e => e.ExecutionOrder == swapFrom.ExecutionOrder - 1).Where(t => t.TransformType == transformationRule.TransformType).First();
                    swapFrom.ExecutionOrder -= 1;
                    swapWith.ExecutionOrder += 1;
                }
            }
            else
            {
                // The upper bound is the count of rules of this type, which equals the highest
                // order only while orders stay 1..n.
                if (swapFrom.ExecutionOrder < this._transformations.Values.Count(t => t.TransformType == transformationRule.TransformType))
                {
                    var swapWith = _transformations.Values.Where(e => e.ExecutionOrder == swapFrom.ExecutionOrder + 1).Where(t => t.TransformType == transformationRule.TransformType).First();
                    swapFrom.ExecutionOrder += 1;
                    swapWith.ExecutionOrder -= 1;
                }
            }
        }

        /// <summary>
        /// Clears the transformation list.
        /// </summary>
        internal void ClearTransformationRule()
        {
            this._transformations.Clear();
        }
    }
}
