using System;
using System.Globalization;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    /// <summary>
    /// Validates the length of the string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class LengthAttribute : BaseValidationAttribute
    {
        private const string ErrorFormat = "{0} has invalid length.";

        private int _minLength;
        private int _maxLength;

        /// <summary>
        /// Initializes a new instance of LengthAttribute with minimum and maximum length.
        /// </summary>
        /// <param name="minimumLength">Specifies the minimum length of the string.</param>
        /// <param name="maximumLength">Specifies the maximum length of the string.</param>
        public LengthAttribute(int minimumLength, int maximumLength)
        {
            _minLength = minimumLength;
            _maxLength = maximumLength;
        }

        /// <summary>
        /// Gets the minimum length of the string.
        /// </summary>
        public int MinimumLength
        {
            get
            {
                return _minLength;
            }
        }

        /// <summary>
        /// Gets the maximum length of the string.
        /// </summary>
        public int MaximumLength
        {
            get
            {
                return _maxLength;
            }
        }

        /// <summary>
        /// Tries to validate the specified value.
        /// </summary>
        /// <param name="value">Specifies the value to validate.</param>
        /// <param name="propertyName">Specifies the property name to be validated ones</param>
        /// <param name="errorMessage">When this method returns, contains a error message.</param>
        public override bool TryValidate(object value, string propertyName, out string errorMessage)
        {
            // Null counts as valid here, so a missing value must be caught by Required.
            if (value == null)
            {
                errorMessage = string.Empty;
                return true;
            }

            string valueString;
            // Values that cannot be converted to a string pass without a length check.
            if (ValidationUtility.TryConvertToString(value, out valueString))
            {
                // Both bounds are inclusive: with Length(0, 500) a 500-character value passes and
                // 501 fails.
                if ((valueString.Length < _minLength) || (valueString.Length > _maxLength))
                {
                    errorMessage = string.Format(CultureInfo.InvariantCulture, ErrorFormat, propertyName);
                    return false;
                }
            }

            errorMessage = string.Empty;

            return true;
        }
    }
}
