using Synonor.Drademex.Standardize.Model.Validator;
using System;

namespace Synonor.Drademex.Standardize.Model.Validator.ModelValidator
{
    /// <summary>
    /// Validator class for <see cref="Configuration"/>
    /// </summary>
    internal class ConfigurationValidator : BaseValidator<Configuration>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationValidator"/> class.
        /// </summary>
        public ConfigurationValidator(Context context) : base(context)
        {
        }

        /// <summary>
        /// Validate instance of <see cref="Configuration"/>.
        /// </summary>
        /// <param name="value"><see cref="Configuration"/> to be validated.</param> 
        /// <exception cref="ArgumentNullException">Throws if <paramref name ="value"/> value is null.</exception>
        /// <exception cref="ValidationException">Throws if validation error occurs regarding the specified value.</exception>    
        public override void Validate(Configuration value)
        {
            // Attribute-based property checks are run and every error they report is thrown
            // together in one exception.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            var validationResult = ValidateProperty(value);
            if (validationResult.HasError)
            {
                throw new ValidationException(validationResult);
            }
        }
    }
}
