/*
 * Holds a country name with a primary and an alternate language. Every constructor sets all three
 * through their property setters, and each setter turns null or empty input into string.Empty, so
 * none of the three reads back as null. The attributes mark the name as required and limit each
 * language to at most 50 characters.
 */
using System;
using Synonor.Drademex.Standardize.Localization;
using Synonor.Drademex.Standardize.Model.Validator;
using Synonor.Drademex.Standardize.Properties;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class Country
    {
        private string _name;
        private string _language;
        private string _altLanguage;
        
        public Country(string name)
            : this(name, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// The single language argument becomes AlternateLanguage, not Language, so the primary
        /// language is left empty.
        /// </summary>
        public Country(string name, string alternateLanguage)
            : this(name, string.Empty, alternateLanguage)
        {
        }
        
        /// <summary>
        /// Assigns through the properties rather than the fields, so the constructor applies the
        /// same null-to-empty rule as later assignments.
        /// </summary>
        public Country(string name, string language, string alternateLanguage)
        {
            Name = name;
            Language = language;
            AlternateLanguage = alternateLanguage;
        }

        [Required]
        [DisplayNameLocalized(typeof(Resources), "CountryDisplayText")]
        public string Name
        {
            get { return _name; }
            set
            {
                // Null and empty both become string.Empty, so callers can use string members on
                // Name without a null check; the two language setters follow the same rule.
                if (string.IsNullOrEmpty(value))
                {
                    _name = string.Empty;
                    return;
                }
                _name = value;
            }
        }

        [Length(0, 50)]
        [FolderName]
        public string Language
        {
            get { return _language; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _language = string.Empty;
                    return;
                }
                _language = value;
            }
        }

        [Length(0, 50)]
        [FolderName]
        [DisplayNameLocalized(typeof(Resources), "AlternateLanguageDisplayText")]
        public string AlternateLanguage
        {
            get { return _altLanguage; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _altLanguage = string.Empty;
                    return;
                }
                _altLanguage = value;
            }
        }
    }
}
