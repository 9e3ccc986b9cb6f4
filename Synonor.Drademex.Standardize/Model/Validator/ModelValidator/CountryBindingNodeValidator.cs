using Synonor.Drademex.Standardize.Model.Validator;

namespace Synonor.Drademex.Standardize.Model.Validator.ModelValidator
{
    /// <summary>
    /// Validator class for <see cref="CountryBindingNode"/>
    /// </summary>
    internal class CountryBindingNodeValidator : BaseValidator<CountryBindingNode>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CountryBindingNodeValidator"/> class.
        /// </summary>
        public CountryBindingNodeValidator(Context context) : base(context)
        {
        }

        /// <summary>
        /// Validate instance of <see cref="CountryBindingNode"/>.
        /// </summary>
        /// <param name="value"><see cref="CountryBindingNode"/> to be validated.</param>   
        /// <exception cref="ValidationException">Throws if validation error occurs regarding the specified value.</exception>    
        public override void Validate(CountryBindingNode value)
        {
            // There is no null guard here, so a null value goes straight to the property checks.
            var validationResult = ValidateProperty(value);
            if (validationResult.HasError)
            {
                throw new ValidationException(validationResult);
            }
        }
    }
}
