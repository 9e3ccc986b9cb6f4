/*
 * Validates a DerivedInfluenceRuleSet by gathering every problem into one ValidationResult before
 * throwing. Validate runs the property-level ValidateProperty first and keeps its result in
 * _result. The range and pairing helpers then append to that same result, so a single
 * ValidationException carries property, range and pairing errors together.
 */
using Synonor.Drademex.Standardize.Model.Validator;
using System;

namespace Synonor.Drademex.Standardize.Model.Validator.ModelValidator
{
    /// <summary>
    /// Validator class for <see cref="DerivedInfluenceRuleSet"/>
    /// </summary>
    internal class DerivedInfluenceRuleSetValidator : BaseValidator<DerivedInfluenceRuleSet>
    {
        /// <summary>
        /// Holds the result of the current Validate call. Each call replaces it, and the helpers
        /// write into it, so they can run only after ValidateProperty has assigned it.
        /// </summary>
        private ValidationResult _result;

        /// <summary>
        /// Initializes a new instance of the <see cref="DerivedInfluenceRuleSetValidator"/> class.
        /// </summary>
        public DerivedInfluenceRuleSetValidator(Context context) : base(context)
        {
        }

        /// <summary>
        /// Validate instance of <see cref="DerivedInfluenceRuleSet"/>.
        /// </summary>
        /// <param name="value"><see cref="DerivedInfluenceRuleSet"/> to be validated.</param>   
        /// <exception cref="ArgumentNullException">Throws if <paramref name ="value"/> value is null.</exception>
        /// <exception cref="ValidationException">Throws if validation error occurs regarding the specified value.</exception>    
        public override void Validate(DerivedInfluenceRuleSet value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            _result = ValidateProperty(value);

            ValidateProbabilityImpactRange(value.ProbabilityImpact, value.ProbabilityImpactType);
            ValidateOperatorAndValueAreEmpty(value);

            if (_result.HasError)
            {
                throw new ValidationException(_result);
            }
        }

        private void ValidateOperatorAndValueAreEmpty(DerivedInfluenceRuleSet derivedInfluenceRuleSet)
        {
            // Operator and value must be set together or left empty together. Both present or both
            // null pass, while exactly one present adds an error.
            if ((!derivedInfluenceRuleSet.TokenConfidenceOperator.HasValue && derivedInfluenceRuleSet.TokenConfidence.HasValue)
                || (derivedInfluenceRuleSet.TokenConfidenceOperator.HasValue && !derivedInfluenceRuleSet.TokenConfidence.HasValue))
            {
                _result.AddError("Either Token Confidence Operator or Token Confidence has empty value.");
            }
        }

        private void ValidateProbabilityImpactRange(int probabilityImpact, ProbabilityImpactType probabilityImpactType)
        {
            string errorMessage = string.Empty;
            // Influenced impacts may be negative, so they are checked against -999 to 999; every
            // other impact type must lie in 0 to 999. For example, -5 passes when Influenced and
            // fails otherwise.
            if (probabilityImpactType == ProbabilityImpactType.Influenced)
            {
                new RangeAttribute(-999, 999, false).TryValidate(probabilityImpact, "Probability Impact", out errorMessage);
            }
            else
            {
                new RangeAttribute(0, 999).TryValidate(probabilityImpact, "Probability Impact", out errorMessage);
            }

            // TryValidate leaves an empty message when the value is in range, so only a non-empty
            // message is recorded.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                _result.AddError(errorMessage);
            }
        }
    }
}
