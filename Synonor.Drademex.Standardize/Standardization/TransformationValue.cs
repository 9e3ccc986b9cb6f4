namespace Synonor.Drademex.Standardize.Standardization
{
    using System;
    using Normalization;

    /// <summary>
    /// DTO that houses adhere information of a value and it's collateral information that constitute a transformation.
    /// </summary>
    public class TransformationValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TransformationValue"/> class.
        /// </summary>
        /// <param name="tokenType">The Transformation token type.</param>
        /// <param name="value">The value of the token found.</param>
        public TransformationValue(string tokenType, NormalizationProperty value)
            : this(tokenType, value, false, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TransformationValue"/> class.
        /// </summary>
        /// <param name="tokenType">The Transformation token type.</param>
        /// <param name="value">The value of the token found.</param>
        /// <param name="shouldJoinPreviousValue">The value indicates whether the token should be joined with the previous token value.</param>
        /// <param name="assignedAtomicComponent">The assigned atomic component of this transformation token.</param>
        public TransformationValue(string tokenType, NormalizationProperty value, bool shouldJoinPreviousValue, string assignedAtomicComponent)
        {
            // Token type must be a non-empty name; value must be non-null. Only the atomic
            // component is allowed to be null.
            if (string.IsNullOrEmpty(tokenType))
            {
                throw new ArgumentException("Token type name is null or empty.", nameof(tokenType));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value), "Value is null.");
            }

            this.TokenType = tokenType;
            this.Value = value;
            this.ShouldJoinPreviousValue = shouldJoinPreviousValue;
            // A null component is stored as empty so readers never need a null check.
            this.AssignedAtomicComponent = assignedAtomicComponent ?? string.Empty;
        }

        /// <summary>
        /// Gets the value of the token found.
        /// </summary>
        public NormalizationProperty Value { get; private set; }

        /// <summary>
        /// Gets the transformation token type.
        /// </summary>
        public string TokenType { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the token should be normalized.
        /// </summary>
        public bool ShouldNormalize { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the token should be joined with the previous token value.
        /// </summary>
        public bool ShouldJoinPreviousValue { get; set; }

        /// <summary>
        /// Gets or sets the assigned atomic component of this transformation token.
        /// </summary>
        public string AssignedAtomicComponent { get; set; }
    }
}
