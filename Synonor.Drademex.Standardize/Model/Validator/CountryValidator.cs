using System;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    internal class CountryValidator : BaseValidator<Model.Country>
    {
        /// <summary>
        /// Kept in a field so ValidateLanguageSpace can add to the result of the current Validate
        /// call.
        /// </summary>
        private ValidationResult _result;

        /// <summary>
        /// Initializes a new instance of CountryValidator.
        /// </summary>
        /// <param name="context">Specifies the Configration's context.</param>
        public CountryValidator(Context context)
            : base(context)
        { 
        }

        /// <summary>
        /// Validates the specified country.
        /// </summary>
        /// <param name="value">Specifies the country to validate.</param>
        public override void Validate(Country value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            _result = ValidateProperty(value);

            // Must follow ValidateProperty, which creates _result; a null AlternateLanguage throws
            // NullReferenceException here.
            ValidateLanguageSpace(value.AlternateLanguage);

            if (_result.HasError)
            {
                throw new ValidationException(_result);
            }
        }

        /// <summary>
        /// Validates if the specified country does not exist.
        /// </summary>
        /// <param name="countryName">Specifies the country to check.</param>
        public void ValidateCountryNotExists(string countryName)
        {
            string countryKey = ConfigurationKey.CreateKeyForCountry(countryName);

            // Lookup uses the key derived from the name, not the raw name.
            if (Context.CountryBinding.Find(countryKey) != null)
            {
                throw new ValidationException("Country exists.");
            }
        }

        /// <summary>
        /// Validates if the specified country exists.
        /// </summary>
        /// <param name="countryName">Specifies the country to check.</param>
        public void ValidateCountryExists(string countryName)
        {
            string countryKey = ConfigurationKey.CreateKeyForCountry(countryName);

            if (Context.CountryBinding.Find(countryKey) == null)
            {
                throw new ValidationException("Country not exists.");
            }
        }

        /// <summary>
        /// Validate that the specified language does not start with or end with space.
        /// </summary>
        internal void ValidateLanguageSpace(string language)
        {
            string space = " ";
            // Only the space character is checked; tabs and other whitespace are not.
            if (language.StartsWith(space, StringComparison.OrdinalIgnoreCase) ||
                language.EndsWith(space, StringComparison.OrdinalIgnoreCase))
            {
                _result.AddError("Language starts with or end with space.");
            }
        }
    }
}
