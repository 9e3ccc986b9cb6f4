using Synonor.Drademex.Standardize.Localization;
using System;
using System.Reflection;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    /// <summary>
    /// Base class for validator.
    /// </summary>
    /// <typeparam name="T">Specifies the type of object to validate.</typeparam>
    public abstract class BaseValidator<T>
    {
        private IContext _context;

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">Specifies the value to validate.</param>
        public abstract void Validate(T value);

        /// <summary>
        /// Initializes a new Instance of BaseValidator.
        /// </summary>
        /// <param name="context">Specifies the Configration's context.</param>
        protected BaseValidator(IContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Gets the configuration's context.
        /// </summary>
        protected IContext Context
        {
            get
            {
                return _context;
            }
        }

        /// <summary>
        /// Validates the properties marked with validation attribute of the specified value's type..
        /// </summary>
        /// <param name="value">Specifies the value to validate.</param>
        public ValidationResult ValidateProperty(T value)
        {
            ValidationResult validationResult = new ValidationResult();

            Type valueType = value.GetType();
            foreach (PropertyInfo propInfo in valueType.GetProperties())
            {
                string propName = propInfo.Name;
                
                // Only the first display name attribute is used, and only for error text; errors
                // stay keyed by the real property name.
                object[] attributes = propInfo.GetCustomAttributes(typeof(DisplayNameLocalizedAttribute), true);
                for (int i = 0; i < attributes.Length; i++)
                {
                    DisplayNameLocalizedAttribute displayNameLocalizedAttribute = attributes[i] as DisplayNameLocalizedAttribute;

                    propName = displayNameLocalizedAttribute.DisplayName;

                    break;
                }

                foreach (Attribute attribute in propInfo.GetCustomAttributes(typeof(BaseValidationAttribute), true))
                {
                    // Check whether the property is already error. If yes,
                    // no need to validate it anymore.
                    if (validationResult.PropertyErrors.ContainsKey(propInfo.Name))
                    {
                        break;
                    }

                    string error = string.Empty;

                    // The getter is run once per attribute, and exceptions from it propagate to
                    // the caller.
                    object valueOfProp = propInfo.GetValue(value, null);

                    if (!(attribute as BaseValidationAttribute).TryValidate(valueOfProp, propName, out error))
                    {
                        validationResult.AddPropertyError(propInfo.Name, error);
                    }
                }
            }

            return validationResult;
        }
    }
}
