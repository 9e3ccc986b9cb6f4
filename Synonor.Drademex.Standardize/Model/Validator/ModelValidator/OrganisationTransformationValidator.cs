using Synonor.Drademex.Standardize.Model.Validator;
using System;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model.Validator.ModelValidator
{
    /// <summary>
    /// Validator class for <see cref="Transformation"/>
    /// </summary>
    internal class OrganisationTransformationValidator : BaseValidator<Transformation>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OrganisationTransformationValidator"/> class.
        /// </summary>
        public OrganisationTransformationValidator(Context context) : base(context)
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

            var validationResult = ValidateProperty(value);
            if (validationResult.HasError)
            {
                throw new ValidationException(validationResult);
            }

            // A match line with more than one token fails before the blank-line check runs.
            ValidateOnlyOneTokenInMatchLine(value);
            ValidationUtility.ValidateNoEmptyLineBetweenMatchLines(value.MatchLines.ToList());

            // Each output group must hold at least one non-blank line; the first blank group
            // throws.
            foreach (var outputLine in value.OutputLines)
            {
                ValidationUtility.ValidateNoEmptyOutputLines(outputLine.Values.ToList());
            }
        }

        private static void ValidateOnlyOneTokenInMatchLine(Transformation value)
        {
            foreach (var matchLine in value.MatchLines.ToList())
            {
                if (matchLine.Items.ToList().Count > 1)
                {
                    var validationResult = new ValidationResult();
                    validationResult.AddError("Matching Line can only has one Pattern Contributor.");
                    throw new ValidationException(validationResult);
                }
            }
        }
    }
}
