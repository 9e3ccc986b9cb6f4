/*
 * Exposes a .NET configuration section that holds a collection of provider settings and the name
 * of the default data-access provider.
 */
using System.Configuration;


namespace Synonor.Drademex.Standardize.Configuration
{
	public class DalProviderConfiguration : ConfigurationSection
	{
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get { return ((ProviderSettingsCollection)(base["providers"])); }
        }

        /// <summary>
        /// When the configuration omits the default attribute, Default reads back as
        /// BinaryProvider.
        /// </summary>
        [ConfigurationProperty("default", DefaultValue = "BinaryProvider")]
        public string Default
        {
            get { return ((string)(base["default"])); }
            set { base["default"] = value; }
        }
	}
}
