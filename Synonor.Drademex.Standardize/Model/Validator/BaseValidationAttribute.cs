using Synonor.Drademex.Standardize.Localization;
using System;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    /// <summary>
    /// Base class for data annotation validation attributes.
    /// </summary>
    public abstract class BaseValidationAttribute : Attribute
    {
        /// <summary>
        /// Tries to validate the specified value with respect to the current validation attribute.
        /// </summary>
        /// <param name="value">Specifies the value to validate.</param>
        /// <param name="propertyName">Specifies the property name to be validated ones</param>
        /// <param name="errorMessage">When this method returns, contains a error message.</param>
        public abstract bool TryValidate(object value, string propertyName, out string errorMessage);
    }
}
