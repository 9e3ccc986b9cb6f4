/*
 * Holds reference data for one country: a name, two- and three-letter ISO codes, an official
 * English name, an official local-language name and a numeric code. Every string setter turns null
 * or empty into string.Empty, and the constructors go through those setters, so no string property
 * reads back as null.
 */
using System;
using Synonor.Drademex.Standardize.Model.Validator;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class CountryDetail
    {
        private string _name;
        private string _iso3;
        private string _iso2;
        private string _englishName;
        private int _numericCode;
        private string _localName;

        /// <summary>
        /// All strings start empty and NumericCode starts at 0.
        /// </summary>
        public CountryDetail()
            : this(string.Empty, string.Empty, string.Empty, string.Empty, 0)
        {
        }

        /// <summary>
        /// OfficialLocalLanguageName is not a parameter; it always starts as string.Empty and can
        /// only be set afterwards.
        /// </summary>
        public CountryDetail(string name, string iso2, string iso3, string englishName, int numericCode)
        {
            Name = name;
            Iso2 = iso2;
            Iso3 = iso3;
            OfficialEnglishName = englishName;
            NumericCode = numericCode;
            OfficialLocalLanguageName = string.Empty;
        }

        [Required]
        public string Name
        {
            get { return _name; }
            set
            {
                // Null becomes string.Empty, so consumers can compare or format the value without
                // a null check; the other string setters in this class do the same.
                if (string.IsNullOrEmpty(value))
                {
                    _name = string.Empty;
                    return;
                }
                _name = value;
            }
        }

        [Required]
        public string Iso3
        {
            get { return _iso3; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _iso3 = string.Empty;
                    return;
                }
                _iso3 = value;
            }
        }

        [Required]
        public string Iso2
        {
            get { return _iso2; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _iso2 = string.Empty;
                    return;
                }
                _iso2 = value;
            }
        }

        [Required]
        public string OfficialEnglishName
        {
            get { return _englishName; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _englishName = string.Empty;
                    return;
                }
                _englishName = value;
            }
        }

        [Required]
        public int NumericCode
        {
            get { return _numericCode; }
            // Stored as given, with no check of sign or range.
            set { _numericCode = value; }
        }

        public string OfficialLocalLanguageName
        {
            get { return _localName; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _localName = string.Empty;
                    return;
                }
                _localName = value;
            }
        }
    }
}
