using System;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    internal class GazetteerLookupValidator : BaseValidator<GazetteerLookup>
    {
        private ValidationResult _result;

        /// <summary>
        /// Initializes a new instance of GazetteerLookupValidator with the specified configuration's context.
        /// </summary>
        /// <param name="context">Specifies the configuration's context.</param>
        public GazetteerLookupValidator(Context context)
            : base(context)
        { 
        }

        /// <summary>
        /// Validates the specified gazetteer lookup.
        /// </summary>
        /// <param name="value">Specifies the gazetteer lookup to validate.</param>
        public override void Validate(GazetteerLookup value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            _result = ValidateProperty(value);

            // Runs after the attribute checks so both kinds of error are reported together.
            _result = ValidatePostcodeNotEmpty(value, _result);

            if (_result.HasError)
            {
                throw new ValidationException(_result);
            }
        }

        private static ValidationResult ValidatePostcodeNotEmpty(GazetteerLookup value, ValidationResult result)
        {
            // A lookup needs at least one postcode.
            if (value.Postcodes.Count < 1)
            {
                result.AddError("Postcodes cannot be empty");
            }

            return result;
        }
    }
}
