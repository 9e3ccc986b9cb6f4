/*
 * Validates a TokenContextRuleSet by collecting all errors into one ValidationResult and throwing
 * once at the end. ValidateProperty runs first and its result becomes _result. The
 * probability-impact range, the operator and value pairing, and the tokens-in-line range checks
 * then append to it in turn, so several errors can be reported together.
 */
using Synonor.Drademex.Standardize.Model.Validator;
using System;

namespace Synonor.Drademex.Standardize.Model.Validator.ModelValidator
{
    /// <summary>
    /// Validator class for <see cref="TokenContextRuleSet"/>
    /// </summary>
    internal class TokenContextRuleSetValidator : BaseValidator<TokenContextRuleSet>
    {
        /// <summary>
        /// Per-call result shared with the helper methods. Each Validate call replaces it, and the
        /// helpers assume it is already set.
        /// </summary>
        private ValidationResult _result;

        /// <summary>
        /// Initializes a new instance of the <see cref="TokenContextRuleSetValidator"/> class.
        /// </summary>
        public TokenContextRuleSetValidator(Context context) : base(context)
        {
        }

        /// <summary>
        /// Validate instance of <see cref="TokenContextRuleSet"/>.
        /// </summary>
        /// <param name="value"><see cref="TokenContextRuleSet"/> to be validated.</param>   
        /// <exception cref="ArgumentNullException">Throws if <paramref name ="value"/> value is null.</exception>
        /// <exception cref="ValidationException">Throws if validation error occurs regarding the specified value.</exception>    
        public override void Validate(TokenContextRuleSet value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            _result = ValidateProperty(value);

            ValidateProbabilityImpactRange(value.ProbabilityImpact, value.ProbabilityImpactType);
            ValidateOperatorAndValueAreEmpty(value);
            ValidateOperatorAndValueRange(value);

            if (_result.HasError)
            {
                throw new ValidationException(_result);
            }
        }

        private void ValidateOperatorAndValueRange(TokenContextRuleSet tokenContextRuleSet)
        {
            // Tokens-in-line bounds by operator: LessThan needs at least 2, Equal needs a non-zero
            // value, and MoreThan needs at most 999. For example, LessThan 1 or MoreThan 1000 adds
            // an error. When TokenLine is null the lifted comparisons are false, leaving that case
            // to the pairing check.
            if ((tokenContextRuleSet.TokenLineOperator == OperatorType.LessThan && tokenContextRuleSet.TokenLine < 2)
                || (tokenContextRuleSet.TokenLineOperator == OperatorType.Equal && tokenContextRuleSet.TokenLine == 0)
                || (tokenContextRuleSet.TokenLineOperator == OperatorType.MoreThan && tokenContextRuleSet.TokenLine > 999))
            {
                _result.AddError("Invalid range for Tokens In Line.");
            }
        }

        private void ValidateOperatorAndValueAreEmpty(TokenContextRuleSet tokenContextRuleSet)
        {
            if ((!tokenContextRuleSet.TokenConfidenceOperator.HasValue && tokenContextRuleSet.TokenConfidence.HasValue)
                || (tokenContextRuleSet.TokenConfidenceOperator.HasValue && !tokenContextRuleSet.TokenConfidence.HasValue))
            {
                _result.AddError("Either Token Confidence Operator or Token Confidence has empty value.");
            }
            // Same pairing rule as token confidence: operator and value for tokens in line must
            // both be set or both be empty, and each mismatch adds its own error.
            if ((!tokenContextRuleSet.TokenLineOperator.HasValue && tokenContextRuleSet.TokenLine.HasValue)
                || (tokenContextRuleSet.TokenLineOperator.HasValue && !tokenContextRuleSet.TokenLine.HasValue))
            {
                _result.AddError("Either Token Line Operator or Token Line has empty value.");
            }
        }

        private void ValidateProbabilityImpactRange(int probabilityImpact, ProbabilityImpactType probabilityImpactType)
        {
            string errorMessage = string.Empty;
            // Influenced impacts allow -999 to 999; any other impact type is held to 0 to 999, so
            // a negative impact is valid only when Influenced.
            if (probabilityImpactType == ProbabilityImpactType.Influenced)
            {
                new RangeAttribute(-999, 999, false).TryValidate(probabilityImpact, "Probability Impact", out errorMessage);
            }
            else
            {
                new RangeAttribute(0, 999).TryValidate(probabilityImpact, "Probability Impact", out errorMessage);
            }

            // A non-empty message from TryValidate is the only sign that the value is out of
            // range.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                _result.AddError(errorMessage);
            }
        }
    }
}
