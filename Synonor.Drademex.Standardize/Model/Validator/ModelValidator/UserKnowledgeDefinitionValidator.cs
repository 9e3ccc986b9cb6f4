using Synonor.Drademex.Standardize.Model.Validator;
using System;

namespace Synonor.Drademex.Standardize.Model.Validator.ModelValidator
{
    /// <summary>
    /// Validator class for <see cref="UserKnowledgeDefinition"/>
    /// </summary>
    internal class UserKnowledgeDefinitionValidator : BaseValidator<UserKnowledgeDefinition>
    {
        /// <summary>
        /// Shared by Validate and the uniqueness checks; ValidateCreate and ValidateUpdate only add
        /// to it, so Validate must run first to set it, and errors left from that call are reported
        /// again.
        /// </summary>
        private ValidationResult _result;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserKnowledgeDefinitionValidator"/> class.
        /// </summary>
        public UserKnowledgeDefinitionValidator(Context context) : base(context)
        {
        }

        /// <summary>
        /// Validate instance of <see cref="UserKnowledgeDefinition"/>.
        /// </summary>
        /// <param name="value"><see cref="UserKnowledgeDefinition"/> to be validated.</param>   
        /// <exception cref="ArgumentNullException">Throws if <paramref name ="value"/> value is null.</exception>
        /// <exception cref="ValidationException">Throws if validation error occurs regarding the specified value.</exception>    
        public override void Validate(UserKnowledgeDefinition value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            _result = ValidateProperty(value);

            if (_result.HasError)
            {
                throw new ValidationException(_result);
            }
        }

        /// <summary>
        /// Validate instance of <see cref="UserKnowledgeDefinition"/>.
        /// </summary>
        /// <param name="model"><see cref="UserKnowledgeDefinition"/> to be validated.</param>   
        /// <exception cref="ArgumentNullException">Throws if <paramref name ="model"/> value is null.</exception>
        /// <exception cref="ValidationException">Throws if validation error occurs regarding the specified value.</exception>    
        internal void ValidateUpdate(UserKnowledgeDefinition model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // Checks only uniqueness; the property checks are done by Validate.
            ValidateUniqueUpdate(model);

            if (_result.HasError)
            {
                throw new ValidationException(_result);
            }
        }

        /// <summary>
        /// Validate instance of <see cref="UserKnowledgeDefinition"/>.
        /// </summary>
        /// <param name="model"><see cref="UserKnowledgeDefinition"/> to be validated.</param>   
        /// <exception cref="ArgumentNullException">Throws if <paramref name ="model"/> value is null.</exception>
        /// <exception cref="ValidationException">Throws if validation error occurs regarding the specified value.</exception>    
        internal void ValidateCreate(UserKnowledgeDefinition model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // Checks only uniqueness; the property checks are done by Validate.
            ValidateUniqueCreate(model);
            if (_result.HasError)
            {
                throw new ValidationException(_result);
            }
        }

        private void ValidateUniqueUpdate(UserKnowledgeDefinition model)
        {            
            foreach (var userKnowledgeDefinition in Context.UserKnowledge.UserKnowledgeDefinitions.Values)
            {
                // A duplicate is another definition with a different key whose level, target,
                // target line and classification all match.
                if (userKnowledgeDefinition.Key != model.Key
                    && userKnowledgeDefinition.InfluenceLevel == model.InfluenceLevel
                    && userKnowledgeDefinition.InfluenceTarget == model.InfluenceTarget
                    && userKnowledgeDefinition.TargetLine == model.TargetLine
                    && userKnowledgeDefinition.Classification == model.Classification)
                {
                    // Stops at the first duplicate, so a single error is reported however many
                    // there are.
                    _result.AddError("User Knowledge elements must be unique.");
                    return;
                }
            }
        }

        private void ValidateUniqueCreate(UserKnowledgeDefinition model)
        {
            foreach (var userKnowledgeDefinition in Context.UserKnowledge.UserKnowledgeDefinitions.Values)
            {
                // The rule and the key exclusion are the same as for update.
                if (userKnowledgeDefinition.Key != model.Key
                    && userKnowledgeDefinition.InfluenceLevel == model.InfluenceLevel
                    && userKnowledgeDefinition.InfluenceTarget == model.InfluenceTarget
                    && userKnowledgeDefinition.TargetLine == model.TargetLine
                    && userKnowledgeDefinition.Classification == model.Classification)
                {
                    // Stops at the first duplicate, so a single error is reported however many
                    // there are.
                    _result.AddError("User Knowledge elements must be unique.");
                    return;
                }
            }
        }
    }
}
