namespace Synonor.Drademex.Standardize.Model.Validator
{
    /// <summary>
    /// Validates the GlobalConfiguration model.
    /// </summary>
    internal class GlobalConfigurationValidator : BaseValidator<GlobalConfiguration>
    {
        /// <summary>
        /// Initializes a new instance of GlobalValidator with the specified Configuration's context.
        /// </summary>
        /// <param name="context">Specifies the Configration's context.</param>
        public GlobalConfigurationValidator(Context context)
            : base(context)
        { 
        }

        /// <summary>
        /// Validates the specified GlobalConfigurationobject.
        /// </summary>
        /// <param name="value">Specifies the GlobalConfiguration object to validate.</param>
        public override void Validate(GlobalConfiguration value)
        {
            // Only attribute checks apply here; a null value throws NullReferenceException inside
            // ValidateProperty.
            ValidationResult result = ValidateProperty(value);

            if (result.HasError)
            {
                throw new ValidationException(result);
            }
        }
    }
}
