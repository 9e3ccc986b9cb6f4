using System;
using System.Globalization;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    /// <summary>
    /// Validate folder name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class FolderNameAttribute : BaseValidationAttribute
    {
        private const string ErrorFormat = "Invalid value for {0}.";

        /// <summary>
        /// Tries to validate the specified value with respect to the current validation attribute.
        /// </summary>
        /// <param name="value">Specifies the value to validate.</param>
        /// <param name="propertyName">Specifies the property name to be validated ones</param>
        /// <param name="errorMessage">When this method returns, contains a error message.</param>
        public override bool TryValidate(object value, string propertyName, out string errorMessage)
        {
            // The value is converted with the invariant culture before the folder name check; null
            // converts to an empty string.
            if (!ValidationUtility.IsValidFolderName(Convert.ToString(value, CultureInfo.InvariantCulture)))
            {
                errorMessage = string.Format(CultureInfo.InvariantCulture, ErrorFormat, propertyName);
                return false;
            }

            errorMessage = string.Empty;

            return true;
        }
    }
}
