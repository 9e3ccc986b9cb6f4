/*
 * Holds one spotting lookup: a text value, the ISO3 code of the country it points to, and an
 * optional confidence.
 */
using System;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class CountryTokenLookup
    {
        private string _value;
        private string _iso3;
        /// <summary>
        /// Null means no confidence was supplied; LoadLookupDictionary fills in a default for some
        /// lookup names.
        /// </summary>
        private int? _confidence;

        public CountryTokenLookup()
            : this(string.Empty, string.Empty, null)
        {
        }

        public CountryTokenLookup(string value, string countryIso, int? confidence)
        {
            Value = value;
            Iso3 = countryIso;
            Confidence = confidence;
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string Iso3
        {
            get { return _iso3; }
            set { _iso3 = value; }
        }

        public int? Confidence
        {
            get { return _confidence; }
            set { _confidence = value; }
        }
    }
}
