/*
 * Configuration level for one language: its Key is built from the language name by
 * ConfigurationKey, the default layout format is localized on construction, and token lookups are
 * loaded from Context for this language.
 */
using System;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class LanguageConfiguration : Configuration
    {
        public LanguageConfiguration(string name, Configuration parent, Context context) : base(name, parent, context)
        {
            LocalizeDefaultLayoutFormat();
        }

        public override string Key
        {
            get { return ConfigurationKey.CreateKeyForLanguage(Name); }
        }

        public override Type Level
        {
            get { return typeof(LanguageConfiguration); }
        }

        public override SortedResource<TokenLookup> LoadTokenLookups(string tokenLookupName)
        {
            // Rejects null, empty or whitespace-only names with ArgumentNullException, as
            // GlobalConfiguration does.
            if (string.IsNullOrWhiteSpace(tokenLookupName))
            {
                throw new ArgumentNullException(tokenLookupName);
            }

            return Context.LoadSpecializedLanguageLookups(Name, tokenLookupName);
        }
    }
}
