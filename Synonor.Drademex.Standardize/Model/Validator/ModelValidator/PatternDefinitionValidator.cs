using Synonor.Drademex.Standardize.Model.Validator;
using System;

namespace Synonor.Drademex.Standardize.Model.Validator.ModelValidator
{
    /// <summary>
    /// Validator class for <see cref="PatternDefinition"/>
    /// </summary>
    internal class PatternDefinitionValidator : BaseValidator<PatternDefinition>
    {
        /// <summary>
        /// Errors are collected across the checks for one call, so this instance must not be shared
        /// between concurrent validations.
        /// </summary>
        private ValidationResult _result;

        /// <summary>
        /// Initializes a new instance of the <see cref="PatternDefinitionValidator"/> class.
        /// </summary>
        public PatternDefinitionValidator(Context context) : base(context)
        {
        }

        /// <summary>
        /// Validate instance of <see cref="PatternDefinition"/>.
        /// </summary>
        /// <param name="value"><see cref="PatternDefinition"/> to be validated.</param>   
        /// <exception cref="ArgumentNullException">Throws if <paramref name ="value"/> value is null.</exception>
        /// <exception cref="ValidationException">Throws if validation error occurs regarding the specified value.</exception>    
        public override void Validate(PatternDefinition value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            _result = ValidateProperty(value);
            ValidatePatternContribiutor(value);

            if (_result.HasError)
            {
                throw new ValidationException(_result);
            }
        }

        private void ValidatePatternContribiutor(PatternDefinition patternDefinition)
        {
            // A definition with no pattern contributors is rejected, and the error is reported
            // together with any property errors.
            if (patternDefinition.PatternContributors.Count < 1)
            {
                _result.AddError("Pattern Contributor cannot be empty.");
            }
        }
    }
}
