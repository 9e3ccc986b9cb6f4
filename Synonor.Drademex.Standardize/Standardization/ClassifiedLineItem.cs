namespace Synonor.Drademex.Standardize.Standardization
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using Synonor.Drademex.Standardize.Normalization;

    /// <summary>
    ///  A classified line item as a collection of <see cref="TransformationValue"/> objects.
    /// </summary>
    public class ClassifiedLineItem
    {
        /// <summary>
        /// The value of the item.
        /// </summary>
        private StringBuilder _value;

        /// <summary>
        /// The transformation values with their current, possibly normalized, values.
        /// </summary>
        private Dictionary<TransformationValue, string> _transformationValues;

        /// <summary>
        /// Initializes a new instance of the ClassifiedLineItem class with a given name.
        /// </summary>
        /// <param name="name">Name of one of the types defined in <see cref="ClassifiedLineItems "/>.</param>
        /// <param name="value">The value.</param>
        public ClassifiedLineItem(string name, string value) : this(name, value, new TransformationValue[0])
        {
        }

        /// <summary>
        /// Initializes a new instance of the ClassifiedLineItem class with a given name and a collection of <see cref="TransformationValue"/>
        /// objects.
        /// </summary>
        /// <param name="name">Name of one of the types defined in <see cref="ClassifiedLineItems"/>.</param>
        /// <param name="transformationValues">The transformation values.</param>
        public ClassifiedLineItem(string name, IEnumerable<TransformationValue> transformationValues) : this(name, CreateValue(transformationValues), transformationValues)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ClassifiedLineItem class with a given name and a collection of <see cref="TransformationValue"/>
        /// objects.
        /// </summary>
        /// <param name="name">Name of one of the types defined in <see cref="ClassifiedLineItems"/>.</param>
        /// <param name="value">The value.</param>
        /// <param name="transformationValues">The transformation values.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// The <paramref name="name"/> is null or empty.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">The <paramref name="transformationValues" /> is null.</exception>
        public ClassifiedLineItem(string name, string value, IEnumerable<TransformationValue> transformationValues)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name is null or empty.", "name");
            }

            if (transformationValues == null)
            {
                throw new ArgumentNullException("transformationValues", "Transformation values is null.");
            }

            this.Name = name;
            // The stored text is the given value, not one rebuilt from the transformation values.
            // ReviseValue later depends on the two agreeing.
            this._value = new StringBuilder(value);
            this._transformationValues = new Dictionary<TransformationValue, string>();
            foreach (TransformationValue transformationValue in transformationValues)
            {
                // TransformationValue is used as a dictionary key, so passing the same instance
                // twice throws ArgumentException.
                this._transformationValues.Add(transformationValue, transformationValue.Value.Value);
                // ShouldNormalize is written onto the caller's objects, so the same instances are
                // changed in every other place they are used.
                transformationValue.ShouldNormalize = NormalizationHelper.IsNormalizable(this.Name, transformationValue.TokenType, transformationValue.AssignedAtomicComponent);
            }
        }

        #region Public Properties

        /// <summary>
        /// Gets the name of the item.
        /// </summary>
        /// <value>
        /// One of the defined names listed in <see cref="ClassifiedLineItems "/>.
        /// </value>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the value of the item.
        /// </summary>
        /// <value>
        /// The value of the item.
        /// </value>
        public string Value
        {
            get
            {
                return this._value.ToString();
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Normalizes the value of the <see cref="ClassifiedLineItem"/>.
        /// </summary>
        /// <param name="normalizationElement">The normalization element that would have tried to normalize this <see cref="ClassifiedLineItem"/>.</param>
        /// <param name="normalizationStates">The normalization states in order to try to normalize with.</param>
        /// <returns>Read-Only collection of <see cref="NormalizationState"/>. If the <see cref="ClassifiedLineItem"/> was normalized then the collection will contain the state that applied.
        /// If the <see cref="ClassifiedLineItem"/> was not normalized then collection will contain no states.
        /// To know which of the transformation values within the collection where normalized, it is up to the caller to determine which one needs to be normalized.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="normalizationElement"/> is null.
        /// 
        /// OR 
        /// 
        /// <paramref name="normalizationStates"/> is null.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// The <paramref name="normalizationElement"/> is null or empty.
        /// </exception>
        public ReadOnlyCollection<NormalizationState> Normalize(string normalizationElement, params NormalizationState[] normalizationStates)
        {
            if (string.IsNullOrEmpty(normalizationElement))
            {
                throw new ArgumentException("Normalization element is null or empty.", "normalizationElement");
            }

            if (normalizationStates == null)
            {
                throw new ArgumentNullException("normalizationStates");
            }

            IEnumerable<string> atomicComponentContext = NormalizationHelper.GetAtomicContextForElement(normalizationElement);
            List<NormalizationState> successfulNormalizationStates = new List<NormalizationState>();
            // Without transformation values nothing can be normalized, and the stored value is
            // left as it is.
            if (this._transformationValues.Count == 0)
            {
                return successfulNormalizationStates.AsReadOnly();
            }

            // We need to keep track of how exactly each assigned token was normalized, if at all. Then we'll abide to precedence and add on for
            // OneToMany characters.  We also need to know which transformed fields specifically were unable to be normalized for event sampling
            // purposes.  Thus, we have this lists and keep track of which of the transformation values objects were normalized and unmodified
            // and which one we were unable to normalize.
            List<string> clonedTransformationValues = new List<string>();
            // The two lists are built in step, one entry per token or joined token group.
            // ReviseValue pairs them by index, so both must receive the same UpdateValue calls in
            // the same order.
            List<string> unmodifiedTransformationValues = new List<string>();
            for (int i = 0; i < this._transformationValues.Count; i++)
            {
                // The loop reads from and writes back to the dictionary by key during iteration.
                // It only reassigns existing keys, which is why it uses indexes instead of
                // foreach.
                TransformationValue transformationValue = this._transformationValues.ElementAt(i).Key;
                UpdateValue(clonedTransformationValues, this._transformationValues[transformationValue], transformationValue.ShouldJoinPreviousValue);
                // A token is skipped unless it is marked normalizable for this line, lies in the
                // element's atomic context, and its token type is normalizable for the element.
                if (!transformationValue.ShouldNormalize || !atomicComponentContext.Contains(transformationValue.AssignedAtomicComponent) || !NormalizationHelper.IsNormalizable(normalizationElement, transformationValue.TokenType))
                {
                    UpdateValue(unmodifiedTransformationValues, this._transformationValues[transformationValue], transformationValue.ShouldJoinPreviousValue);
                    continue;
                }

                // States are tried in the order given. The first one that succeeds wins, and later
                // states are not tried for this token.
                foreach (NormalizationState normalizationState in normalizationStates)
                {
                    string normalizedValue = string.Empty;
                    if (NormalizationHelper.TryNormalizeValue(normalizationState, transformationValue, out normalizedValue))
                    {
                        this._transformationValues[transformationValue] = normalizedValue;
                        if (!successfulNormalizationStates.Contains(normalizationState))
                        {
                            successfulNormalizationStates.Add(normalizationState);
                        }

                        break;
                    }
                }

                UpdateValue(unmodifiedTransformationValues, this._transformationValues[transformationValue], transformationValue.ShouldJoinPreviousValue);
            }

            // The text is rebuilt only when at least one state succeeded, so the stored value
            // stays as given otherwise.
            if (successfulNormalizationStates.Count > 0)
            {
                ReviseValue(this._value, clonedTransformationValues, unmodifiedTransformationValues);
            }

            return successfulNormalizationStates.AsReadOnly();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Creates the value by concatenating all of the transformation values together, starting an end value or space.
        /// Note that this is used instead of passing in the original value due to facts that transformation such as
        /// <see cref="Synonor.Drademex.Standardize.Transformation.ConcatenationTransformer "/> would have changed the contents more
        /// so than just the casing transformer.
        /// </summary>
        /// <param name="transformValues">The maptransforms values.</param>
        /// <returns>The concatenated values of the given <paramref name="transformValues"/>.</returns>
        /// <exception cref="System.ArgumentNullException">The transformValues is null.</exception>
        internal static string CreateValue(IEnumerable<TransformationValue> transformValues)
        {
            if (transformValues == null)
            {
                throw new ArgumentNullException("transformValues");
            }

            StringBuilder builder = new StringBuilder();
            // Count() and ElementAt(i) run inside the loop, which can be quadratic for a non-list
            // sequence.
            for (int i = 0; i < transformValues.Count(); i++)
            {
                TransformationValue transformValue = transformValues.ElementAt(i);
                // Tokens are separated by one space unless the token joins the previous one. For
                // example "12", "A" (joined), "High" gives "12A High".
                if (transformValue.ShouldJoinPreviousValue || builder.Length == 0)
                {
                    builder.Append(transformValue.Value.Value);
                }
                else
                {
                    builder.Append(" ").Append(transformValue.Value.Value);
                }
            }

            return builder.ToString();
        }

        internal ClassifiedLineItem ExtractElement(string elementName)
        {
            if (string.IsNullOrEmpty(elementName))
            {
                throw new ArgumentException("elementName is null or empty.", "elementName");
            }

            if (!elementName.StartsWith(this.Name, StringComparison.OrdinalIgnoreCase) || elementName.Length <= this.Name.Length)
            {
                return null;
            }

            List<string> values = new List<string>();
            // This assumes elementName continues past this.Name with a separator.
            string lazyTag = elementName.Substring(this.Name.Length + 1);
            foreach (TransformationValue tv in this._transformationValues.Keys)
            {
                string value;
                if (NormalizationHelper.GetAtomicContextForTokenType(tv.TokenType).Contains(this.Name, StringComparer.OrdinalIgnoreCase)
                    && tv.Value.AdditionalProperties.TryGetValue(lazyTag, out value)
                    && !string.IsNullOrEmpty(value))
                {
                    values.Add(value);
                }
            }

            string newCliName = this.Name + "." + lazyTag;

            // A value is extracted only when every matching token agrees, ignoring case. No match
            // or conflicting values give an empty item.
            if (values.Distinct(StringComparer.OrdinalIgnoreCase).Count().Equals(1))
            {
                // The new item is built with no transformation values, so calling Normalize on it
                // does nothing.
                return new ClassifiedLineItem(newCliName, values[0]);
            }
            else
            {
                return new ClassifiedLineItem(newCliName, string.Empty);
            }
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Updates the value.
        /// </summary>
        /// <param name="values">The given values.</param>
        /// <param name="value">The given value.</param>
        /// <param name="shouldJoinPreviousValue">if set to <c>true</c> [should join previous value].</param>
        private static void UpdateValue(List<string> values, string value, bool shouldJoinPreviousValue)
        {
            // A joined value is glued onto the previous entry, so the entry count follows the
            // space-separated groups.
            if (values.Count == 0 || !shouldJoinPreviousValue)
            {
                values.Add(value);
                return;
            }

            values[values.Count - 1] += value;
        }

        /// <summary>
        /// Reviews the value by replacing whatever values we were able to normalize.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="previousValues">The previous values.</param>
        /// <param name="updatedValues">The updated values.</param>
        private static void ReviseValue(StringBuilder builder, List<string> previousValues, List<string> updatedValues)
        {
            string currentValue = builder.ToString();
            builder.Clear();
            int j = 0;
            int current = 0;
            while (current < currentValue.Length)
            {
                if (j < previousValues.Count)
                {
                    string prev = previousValues[j];
                    string current2 = updatedValues[j];
                    // The search is limited to prev.Length characters starting at current, so it
                    // succeeds only when prev sits exactly at current. Characters that do not
                    // match, such as spaces, are copied one by one.
                    if (prev.Length <= currentValue.Length - current && currentValue.IndexOf(prev, current, prev.Length, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        builder.Append(current2);
                        // current moves past the old text while the replacement may differ in
                        // length. For example "St" to "Street" still advances by 2.
                        current += prev.Length;
                        j++;
                        continue;
                    }
                }

                builder.Append(currentValue[current]);
                current++;
            }
        }

        #endregion
    }
}
