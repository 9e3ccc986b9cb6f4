using System;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    internal class LanguageValidator : BaseValidator<Language>
    {
        /// <summary>
        /// Shared across calls. The not-exists check adds to whatever the last Validate call left, so
        /// earlier errors can be thrown again.
        /// </summary>
        private ValidationResult _validationResult = new ValidationResult();

        /// <summary>
        /// Initializes a new instance of LanguageValidator.
        /// </summary>
        /// <param name="context">Specifies the Configration's context.</param>
        public LanguageValidator(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Validates the specified language.
        /// </summary>
        /// <param name="value">Specifies the language to validate.</param>
        public override void Validate(Language value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            _validationResult = ValidateProperty(value);

            // Validates languange does not start or end with a space.
            ValidateLanguageSpace(value.Name);

            if (_validationResult.HasError)
            {
                throw new ValidationException(_validationResult);
            }
        }

        /// <summary>
        /// Validates if the language does not exists.
        /// </summary>
        /// <param name="newLanguageName">Specifies the language to check.</param>
        internal void ValidateLanguageNotExists(string newLanguageName)
        {
            // Language names are compared ignoring case.
            if (this.Context.CountryBinding.Languages.Where(e => e.Name.Equals(newLanguageName, StringComparison.OrdinalIgnoreCase)).Any())
            {
                _validationResult.AddError("Language exists.");
            }

            if (_validationResult.HasError)
            {
                throw new ValidationException(_validationResult);
            }
        }

        /// <summary>
        /// Validates if the language exists.
        /// </summary>
        /// <param name="languageName">Specifies the language to check.</param>
        internal void ValidateLanguageExists(string languageName)
        {
            _validationResult = new ValidationResult();

            if (!this.Context.CountryBinding.Languages.Where(e => e.Name.Equals(languageName, StringComparison.OrdinalIgnoreCase)).Any())
            {
                _validationResult.AddError("Language not exists.");
            }

            if (_validationResult.HasError)
            {
                throw new ValidationException(_validationResult);
            }
        }

        /// <summary>
        /// Validate that the specified language does not start with or end with space.
        /// </summary>
        internal void ValidateLanguageSpace(string language)
        {
            string space = " ";
            // Only a leading or trailing space character is checked; a null name throws.
            if (language.StartsWith(space, StringComparison.OrdinalIgnoreCase) ||
                language.EndsWith(space, StringComparison.OrdinalIgnoreCase))
            {
                _validationResult.AddError("Language starts with or end with space.");
            }
        }
    }
}
