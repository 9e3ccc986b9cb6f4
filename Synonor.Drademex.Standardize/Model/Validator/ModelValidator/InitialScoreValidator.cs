using Synonor.Drademex.Standardize.Model.Validator;
using System;

namespace Synonor.Drademex.Standardize.Model.Validator.ModelValidator
{
    /// <summary>
    /// Validator class for <see cref="InitialScore"/>
    /// </summary>
    internal class InitialScoreValidator : BaseValidator<InitialScore>
    {
        private ValidationResult _result;

        /// <summary>
        /// Initializes a new instance of the <see cref="InitialScoreValidator"/> class.
        /// </summary>
        public InitialScoreValidator(IContext context) : base(context)
        {
        }

        /// <summary>
        /// Validate instance of <see cref="InitialScore"/>.
        /// </summary>
        /// <param name="value"><see cref="InitialScore"/> to be validated.</param>   
        /// <exception cref="ArgumentNullException">Throws if <paramref name ="value"/> value is null.</exception>
        /// <exception cref="ValidationException">Throws if validation error occurs regarding the specified value.</exception>    
        public override void Validate(InitialScore value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Scores are checked only by property attributes; there is no cross-score rule.
            _result = ValidateProperty(value);

            if (_result.HasError)
            {
                throw new ValidationException(_result);
            }
        }
    }
}
