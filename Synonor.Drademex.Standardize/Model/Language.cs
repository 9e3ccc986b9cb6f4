/*
 * A language with an annotated name and a list of countries that grows only through AddCountry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Synonor.Drademex.Standardize.Model.Validator;
using Synonor.Drademex.Standardize.Properties;
using Synonor.Drademex.Standardize.Localization;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class Language
    {
        private string _name;
        private List<Country> _countries = new List<Country>();

        public Language()
            : this(string.Empty)
        {
        }

        public Language(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Annotated as required, 1 to 50 characters long, valid as a folder name, and shown under
        /// a localized display name.
        /// </summary>
        [Required]
        [Length(1, 50)]
        [FolderName]
        [DisplayNameLocalized(typeof(Resources), "LanguageDisplayText")]
        public string Name
        {
            get { return _name; }
            // Null is stored as an empty string, so Name never returns null.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _name = string.Empty;
                    return;
                }

                _name = value;
            }
        }

        public ReadOnlyCollection<Country> Countries
        {
            // A read-only view over the live list; AddCountry accepts null and duplicates without
            // checks.
            get { return _countries.AsReadOnly(); }
        }

        public void AddCountry(Country country)
        {
            _countries.Add(country);
        }
    }
}
