using Synonor.Drademex.Standardize.Model.Validator;
using System;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model.Validator.ModelValidator
{
    /// <summary>
    /// Validator class for <see cref="Transformation"/>
    /// </summary>
    internal class NameTransformationValidator : BaseValidator<Transformation>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NameTransformationValidator"/> class.
        /// </summary>
        public NameTransformationValidator(Context context) : base(context)
        {
        }

        /// <summary>
        /// Validate instance of <see cref="Transformation"/>.
        /// </summary>
        /// <param name="value"><see cref="Transformation"/> to be validated.</param>   
        /// <exception cref="ArgumentNullException">Throws if <paramref name ="value"/> value is null.</exception>
        /// <exception cref="ValidationException">Throws if validation error occurs regarding the specified value.</exception>    
        public override void Validate(Transformation value)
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

            // Only explicit transformations forbid the ANY metacharacter in the match pattern.
            if (value.TransformType == TransformType.Explicit)
            {
                ValidationUtility.ValidateExplicitNoAnyPattern(value.MatchPattern);
            }

            ValidationUtility.ValidateOrIsNotPairedWithAnyPattern(value.DisplayPattern);
            ValidationUtility.ValidateOrGroupHasUniqueCharacters(value.DisplayPattern);
            ValidationUtility.ValidateOrUsage(value.DisplayPattern);

            // Each output group must hold at least one non-blank line; the first blank group
            // throws.
            foreach (var outputLine in value.OutputLines)
            {
                ValidationUtility.ValidateNoEmptyOutputLines(outputLine.Values.ToList());
            }
        }
    }
}
