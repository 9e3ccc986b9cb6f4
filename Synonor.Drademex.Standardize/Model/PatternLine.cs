using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Entity class for the Pattern line.
    /// </summary>
    [Serializable]
    public class PatternLine : ModelBase
    {
        private IList<PatternItem> _items;

        /// <summary>
        /// Initializes a new instance of the <see cref="PatternLine"/> class.
        /// </summary>
        /// <param name="items">List of pattern items.</param>
        public PatternLine(params PatternItem[] items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            // The items are copied, so changing the caller's array later does not change the line.
            this._items = new List<PatternItem>(items);
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <value>The items.</value>
        public ReadOnlyCollection<PatternItem> Items
        {
            get
            {
                // Callers get a view they cannot use to add or remove items.
                return new ReadOnlyCollection<PatternItem>(this._items);
            }
        }
    }
}
