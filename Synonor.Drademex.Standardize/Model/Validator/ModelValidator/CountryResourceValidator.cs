using Synonor.Drademex.Standardize.Model.Validator;
using System;

namespace Synonor.Drademex.Standardize.Model.Validator.ModelValidator
{
    /// <summary>
    /// Validator class for <see cref="CountryResource"/>
    /// </summary>
    internal class CountryResourceValidator : BaseValidator<CountryResource>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CountryResourceValidator"/> class.
        /// </summary>
        public CountryResourceValidator(Context context) : base(context)
        {
        }

        /// <summary>
        /// Validate instance of <see cref="CountryResource"/>.
        /// </summary>
        /// <param name="value"><see cref="CountryResource"/> to be validated.</param>   
        /// <exception cref="ArgumentNullException">Throws if <paramref name ="value"/> value is null.</exception>
        /// <exception cref="ValidationException">Throws if validation error occurs regarding the specified value.</exception>    
        public override void Validate(CountryResource value)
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
