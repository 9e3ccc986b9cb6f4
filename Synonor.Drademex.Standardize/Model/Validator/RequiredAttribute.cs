using System;
using System.Globalization;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    /// <summary>
    /// <see cref="RequiredAttribute"/>. This class cannot be inherited.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter,
        AllowMultiple = false)]
    public sealed class RequiredAttribute : BaseValidationAttribute
    {
        private const string ErrorFormat = "{0} is required.";

        /// <summary>
        /// Tries to validate the parameter with clause.
        /// </summary>
        /// <param name="value">The parameter.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>true if the parameter is valid; otherwise, false.</returns>
        public override bool TryValidate(object value, string propertyName, out string errorMessage)
        {
            // Null fails outright, unlike RangeAttribute, which lets null pass.
            if (value == null)
            {
                errorMessage = string.Format(CultureInfo.InvariantCulture, ErrorFormat, propertyName);
                return false;
            }

            // Every type is turned into invariant-culture text, so an empty or whitespace-only
            // string fails while any number, including 0, passes.
            var stringValue = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (stringValue == null || string.IsNullOrWhiteSpace(stringValue))
            {
                errorMessage = string.Format(CultureInfo.InvariantCulture, ErrorFormat, propertyName);
                return false;
            }

            errorMessage = string.Empty;
            return true;
        }
    }
}
