using System.Collections.Generic;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Represents a sorted resource.
    /// </summary>
    /// <typeparam name="T">The type of the resource.</typeparam>
    public abstract class SortedResource<T>            
    {
        /// <summary>
        /// Gets the count.
        /// </summary>
        public abstract int Count { get; }

        /// <summary>
        /// Gets the resource lists indexed by value length.
        /// </summary>
        /// <value>The resource lists of type <typeparamref name="T"/>.</value>
        internal abstract List<T>[] Resource { get; }

        /// <summary>
        /// Gets the resource with the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The <see cref="System.Collections.IEnumerable"/> value containing the resource with the specified value.</returns>
        public virtual IEnumerable<T> GetResourceWithValue(string value)
        {
            // A null Resource or an input longer than the highest length index returns empty
            // without calling Search.
            if (string.IsNullOrEmpty(value) || this.Resource == null || this.IsIndexNotExist(value.Length))
            {
                return new T[0];
            }

            return this.Search(value);
        }

        /// <summary>
        /// Sorts the specified resource.
        /// </summary>
        /// <param name="resource">The resource.</param>
        protected abstract void Sort(IEnumerable<T> resource);

        /// <summary>
        /// Searches the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The <see cref="System.Collections.IEnumerable"/> value containing the searched resource.</returns>
        protected abstract IEnumerable<T> Search(string value);

        /// <summary>
        /// Determines whether the lookup index not exist.
        /// </summary>
        /// <param name="length">The length.</param> 
        /// <returns>The <see cref="System.Boolean"/> value indicating wether the lookup index is not exists..</returns>
        private bool IsIndexNotExist(int length)
        {
            // Index i holds values of length i, so the array needs length + 1 slots. For example,
            // a length of 5 needs Length >= 6.
            return this.Resource.Length < (length + 1);
        }
    }
}
