using System;
using System.Globalization;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    /// <summary>
    /// <see cref="RangeAttribute"/>. This class cannot be inherited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RangeAttribute : BaseValidationAttribute
    {
        /// <summary>
        /// The message names only the property, so callers cannot tell from it whether the value
        /// was zero, below the minimum or above it.
        /// </summary>
        private const string ErrorFormat = "{0} has invalid range.";
        private int _minValue;
        private int _maxValue;
        private bool _allowZero;

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeAttribute"/>, minimum and maximum values.
        /// </summary>        
        /// <param name="minimum">The minimum value that is specified by this class.</param>
        /// <param name="maximum">The maximum value that is specified by this class.</param>
        public RangeAttribute(int minimum, int maximum)
            : this(minimum, maximum, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeAttribute"/>, minimum and maximum values.
        /// </summary>
        /// <param name="minimum">The minimum value that is specified by this class.</param>
        /// <param name="maximum">The maximum value that is specified by this class.</param>
        /// <param name="allowZero">Setting to indicate whether zero value are allowed or not.</param>
        public RangeAttribute(int minimum, int maximum, bool allowZero)
        {
            _minValue = minimum;
            _maxValue = maximum;
            _allowZero = allowZero;
        }

        /// <summary>
        /// Gets the minimum value that is specified by this property.
        /// </summary>
        public int Minimum
        {
            get { return _minValue; }
        }

        /// <summary>
        /// Gets the maximum value that is specified by this property.
        /// </summary>
        public int Maximum
        {
            get { return _maxValue; }
        }

        /// <summary>
        /// Gets the allowZero value that is specified by this property.
        /// </summary>
        public bool AllowZero
        {
            get { return _allowZero; }
        }

        /// <summary>
        /// Tries to validate the parameter with clause.
        /// </summary>
        /// <param name="value">The parameter.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>true if the parameter is valid; otherwise, false.</returns>
        public override bool TryValidate(object value, string propertyName, out string errorMessage)
        {
            // A null value passes; presence is the job of RequiredAttribute, so the two attributes
            // can be combined on one member.
            if (value == null)
            {
                errorMessage = string.Empty;
                return true;
            }

            //strict validate for whole number.
            long longValue;
            if (ValidationUtility.TryConvertToLong(value, out longValue))
            {
                // Zero is judged before the range, so allowZero lets 0 through even when the
                // minimum is above zero, e.g. range 1..100 accepts 0 by default.
                if (longValue == 0)
                {
                    if (_allowZero)
                    {
                        errorMessage = string.Empty;
                        return true;
                    }

                    errorMessage = string.Format(CultureInfo.InvariantCulture, ErrorFormat, propertyName);
                    return false;
                }

                // A whole number inside the range falls through to the double check below, which
                // converts the same value again and reaches the same verdict.
                if (longValue >= _minValue && longValue <= _maxValue)
                {
                    //valid value for whole number between range
                }
                else
                {
                    errorMessage = string.Format(CultureInfo.InvariantCulture, ErrorFormat, propertyName);
                    return false;
                }
            }

            //for other type of value.
            double doubleValue;
            // Values that convert to neither long nor double, such as text that is not a number,
            // are not range-checked and pass.
            if (ValidationUtility.TryConvertToDouble(value, out doubleValue))
            {
                // For fractions the bounds are inclusive, so with range 1..5 the value 5.0 passes
                // and 5.5 fails; zero here gets no allowZero exemption.
                if (doubleValue >= _minValue && doubleValue <= _maxValue)
                {
                    //valid value between range
                }
                else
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
