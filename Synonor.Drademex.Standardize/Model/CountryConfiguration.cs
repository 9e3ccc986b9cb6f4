/*
 * Configures one country. Its Key is worked out from Name, it reports CountryConfiguration as its
 * Level, and it loads token lookups through the Context with its own Name. Construction gives it
 * default gazetteer settings and a localized default layout format.
 */
using System;
using Synonor.Drademex.Standardize.Model.Validator;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class CountryConfiguration : Configuration
    {
        private const string KeyFormat = "C_{0}";
        private string _alternateLanguage;

        /// <summary>
        /// Each new instance gets a fresh GazetteerSettings first and then has its default layout
        /// format localized, both through inherited members.
        /// </summary>
        public CountryConfiguration(string name, Configuration parent, Context context)
            : base(name, parent, context)
        {
            UpdateGazetteerSettings(gazetteerSettings: new GazetteerSettings()); // country configurations have default gazetteer settings by default
            LocalizeDefaultLayoutFormat();
        }

        /// <summary>
        /// Worked out from Name on every read, so changing the name changes the key.
        /// </summary>
        [Required]
        public override string Key
        {
            get { return ConfigurationKey.CreateKeyForCountry(countryName: Name); }
        }

        public override Type Level
        {
            get { return typeof(CountryConfiguration); }
        }

        [Length(0, 50)]
        [FolderName]
        public string AlternateLanguage
        {
            get { return _alternateLanguage; }
            set
            {
                _alternateLanguage = value;
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only names throw ArgumentNullException; valid names are passed
        /// to the Context together with this country's Name.
        /// </summary>
        public override SortedResource<TokenLookup> LoadTokenLookups(string tokenLookupName)
        {
            if(String.IsNullOrWhiteSpace(tokenLookupName))
            {
                throw new ArgumentNullException("tokenLookupName");
            }
            return Context.LoadSpecializedCountryLookups(Name, tokenLookupName);

        }

    }
}
