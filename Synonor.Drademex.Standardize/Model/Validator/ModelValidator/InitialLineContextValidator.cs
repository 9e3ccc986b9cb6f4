using Synonor.Drademex.Standardize.Model.Validator;
using System;
using System.Globalization;

namespace Synonor.Drademex.Standardize.Model.Validator.ModelValidator
{
    /// <summary>
    /// Validator class for <see cref="InitialLineContext"/>
    /// </summary>
    internal class InitialLineContextValidator : BaseValidator<InitialLineContext>
    {
        /// <summary>
        /// Errors are collected across the checks for one call, so this instance must not be shared
        /// between concurrent validations.
        /// </summary>
        private ValidationResult _result;

        /// <summary>
        /// Initializes a new instance of the <see cref="InitialLineContextValidator"/> class.
        /// </summary>
        public InitialLineContextValidator(Context context) : base(context)
        {
        }

        /// <summary>
        /// Validate instance of <see cref="InitialLineContext"/>.
        /// </summary>
        /// <param name="value"><see cref="InitialLineContext"/> to be validated.</param>   
        /// <exception cref="ArgumentNullException">Throws if <paramref name ="value"/> value is null.</exception>
        /// <exception cref="ValidationException">Throws if validation error occurs regarding the specified value.</exception>    
        public override void Validate(InitialLineContext value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            _result = ValidateProperty(value);
            ValidateInitialScore(value);

            if (_result.HasError)
            {
                throw new ValidationException(_result);
            }
        }

        private void ValidateInitialScore(InitialLineContext initialLineContext)
        {
            // One child validator is reused for every score, since each Validate call resets its
            // result.
            var initialScoreValidator = new InitialScoreValidator(Context);
            foreach (var lineContextKeyValuePair in initialLineContext.LineContextRules)
            {
                foreach (var initialScore in lineContextKeyValuePair.Value.InitialScores.Values)
                {
                    // A failing score is recorded and the loop continues, so every bad score in
                    // every line is reported in one exception.
                    try
                    {
                        initialScoreValidator.Validate(initialScore);
                    }
                    catch (ValidationException ex)
                    {
                        // Only the Score property error is reported, prefixed by the line key and
                        // score name; this indexer assumes the failure came from Score.
                        _result.AddError(string.Format(CultureInfo.InvariantCulture, "Line {0}, {1}, {2}", lineContextKeyValuePair.Key, initialScore.Name, ex.ValidationResult.PropertyErrors[nameof(InitialScore.Score)]));
                    }
                }
            }
        }
    }
}
