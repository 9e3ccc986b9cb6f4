using Synonor.Drademex.Standardize.Model.Validator;
using System;

namespace Synonor.Drademex.Standardize.Model.Validator.ModelValidator
{
    /// <summary>
    /// Validator class for <see cref="LanguageConfiguration"/>
    /// </summary>
    internal class LanguageConfigurationValidator : BaseValidator<LanguageConfiguration>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageConfigurationValidator"/> class.
        /// </summary>
        public LanguageConfigurationValidator(Context context) : base(context)
        {
        }

        /// <summary>
        /// Validate instance of <see cref="LanguageConfiguration"/>.
        /// </summary>
        /// <param name="value"><see cref="LanguageConfiguration"/> to be validated.</param>   
        /// <exception cref="ArgumentNullException">Throws if <paramref name ="value"/> value is null.</exception>
        /// <exception cref="ValidationException">Throws if validation error occurs regarding the specified value.</exception>    
        public override void Validate(LanguageConfiguration value)
        {
            // Rejects null before the property checks, then throws once with every property error
            // found.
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
