/*
 * Checks a TokenDefinition in three stages. The base ValidateProperty runs the attribute checks
 * and starts a fresh ValidationResult. The confidence and regex rules then add general errors to
 * that same result. At the end, one ValidationException carrying every collected error is thrown
 * if there are any. The result is held in a field, so ValidateProperty must run before the private
 * checks that call AddError on it.
 */
using System;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    /// <summary>
    /// Token Definition Validator.
    /// </summary>
    internal class TokenDefinitionValidator : BaseValidator<TokenDefinition>
    {
        private ValidationResult _result;
         
        /// <summary>
        /// Initializes a new instance of the <see cref="TokenDefinitionValidator"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public TokenDefinitionValidator(Context context)
            : base(context)
        {
        }
 
        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentNullException">value</exception>
        public override void Validate(TokenDefinition value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            _result = ValidateProperty(value);

            ValidateConfidence(value); 

            ValidateRegexValue(value.RegexPattern, value.IdentificationType);

            if (_result.HasError)
            {
                throw new ValidationException(_result);
            }
        }

        private void ValidateRegexValue(string regexPattern, IdentificationType type)
        {
            // Only Regex identification needs a pattern; for any other identification type an
            // empty or null pattern passes.
            if (type == IdentificationType.Regex && string.IsNullOrEmpty(regexPattern))
            {
                _result.AddError("Regex pattern should not be empty.");
            }
        }

        private void ValidateConfidence(TokenDefinition tokenDefinition)
        {
            // Each failing rule adds one error and returns, so at most one confidence error is
            // reported for a definition.
            var defaultValue = tokenDefinition.ConfidenceDefault;

            if (defaultValue == null)
            {
                _result.AddError("Default confidence value is required.");
                return;
            }

            //validate 
            if (defaultValue < 1 && defaultValue != null)
            {
                _result.AddError("Invalid default confidence value.");
                return;
            }

            //no validation required if confidence is not set in dictionary
            if (tokenDefinition.ConfidenceMaximum != 0 || tokenDefinition.ConfidenceMinimum != 0)
            {
                //validate 
                if (tokenDefinition.IdentificationType == IdentificationType.Abbreviation &&
                    (tokenDefinition.ConfidenceDefault < tokenDefinition.ConfidenceMinimum ||
                    tokenDefinition.ConfidenceDefault > tokenDefinition.ConfidenceMaximum))
                {
                    // Reached only when minimum or maximum is non-zero and the type is
                    // Abbreviation. For example, minimum 2, maximum 5 and default 7 fails here,
                    // while other identification types skip this range test.
                    _result.AddError("Invalid default confidence value range.");
                    return;
                }
            }

            //validate 
            if (tokenDefinition.ConfidenceMinimum < 0 && tokenDefinition.ConfidenceMinimum != null)
            {
                // Checked after the default-value rules, so a definition whose default was already
                // rejected never reports a negative minimum.
                _result.AddError("Invalid minimum confidence value.");
                return;
            }
        }
    }
}
