using Synonor.Drademex.Standardize.Model.Validator;
using System;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model.Validator.ModelValidator
{
    /// <summary>
    /// Validator class for <see cref="Manipulation"/>
    /// </summary>
    internal class ManipulationValidator : BaseValidator<Manipulation>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ManipulationValidator"/> class.
        /// </summary>
        public ManipulationValidator(Context context) : base(context)
        {
        }

        /// <summary>
        /// Validate instance of <see cref="Manipulation"/>.
        /// </summary>
        /// <param name="value"><see cref="Manipulation"/> to be validated.</param>   
        /// <exception cref="ArgumentNullException">Throws if <paramref name ="value"/> value is null.</exception>
        /// <exception cref="ValidationException">Throws if validation error occurs regarding the specified value.</exception>    
        public override void Validate(Manipulation value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Property errors stop validation before the pattern checks, so those checks can rely
            // on valid properties.
            var validationResult = ValidateProperty(value);
            if (validationResult.HasError)
            {
                throw new ValidationException(validationResult);
            }

            // The pattern checks throw one at a time, in this order, so only the first failure is
            // reported.
            ValidationUtility.ValidateOrIsNotPairedWithAnyPattern(value.DisplayPattern);
            ValidationUtility.ValidateOrGroupHasUniqueCharacters(value.DisplayPattern);
            ValidationUtility.ValidateOrUsage(value.DisplayPattern);
            ValidationUtility.ValidateNoEmptyLineBetweenMatchLines(value.MatchLines.ToList());
            ValidationUtility.ValidateNoEmptyLineBetweenOutputLines(value.OutputLines.ToList());
        }
    }
}
