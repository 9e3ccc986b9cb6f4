using System;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    /// <summary>
    /// Line Classification Validator.
    /// </summary>
    internal class LineClassificationValidator : BaseValidator<LineClassification>
    {
        private ValidationResult _result;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineClassificationValidator"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public LineClassificationValidator(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentNullException">value</exception>
        public override void Validate(LineClassification value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Property attribute errors and the rule below share one result, so all problems are
            // reported in a single ValidationException.
            _result = ValidateProperty(value);

            ValidateProbabilityContributor(value);

            if (_result.HasError)
            {
                throw new ValidationException(_result);
            }
        }

        /// <summary>
        /// Hint classifications may have no probability contributors; every other type needs at
        /// least one.
        /// </summary>
        private void ValidateProbabilityContributor(LineClassification lineClassification)
        {
            if (lineClassification.ClassificationType == ClassificationType.Hint)
            {
                return;
            }

            if (lineClassification.ProbabilityContributors.Count < 1)
            {
                _result.AddError("Probability Contributor cannot be empty.");
            }
        }
    }
}
