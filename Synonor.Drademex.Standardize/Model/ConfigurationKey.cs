using System;
using System.Globalization;
using log4net;

namespace Synonor.Drademex.Standardize.Model
{
	/// <summary>
	/// Names for implementing keys that have special meaning in the Factory XML file.
	/// </summary>
	public static class ConfigurationKey
	{
		/// <summary>
		/// The two prefixes must stay distinct and neither may start the other, since
		/// TryResolveKeyType and ConvertToName test them in order and the first match wins.
		/// </summary>
		private const string PrependKeyForLanguage = "L_";
		private const string PrependKeyForCountry = "C_";
		private const string KeyFormatForLanguage = "L_{0}";
		private const string KeyFormatForCountry = "C_{0}";

		private static readonly ILog _log = LogManager.GetLogger(typeof(ConfigurationKey));

		/// <summary>
		/// Formats a string into a key for configuration by language. 
		/// </summary>
		/// <param name="languageName">The name of the language.</param>
		/// <returns>The formatted key.</returns>
		public static string CreateKeyForLanguage(string languageName)
		{
			// Invariant culture keeps the key identical whatever the thread culture, so "EN"
			// always becomes "L_EN".
			return string.Format(CultureInfo.InvariantCulture, KeyFormatForLanguage, languageName);
		}

		/// <summary>
		/// Formats a string into a key for configuration by country. 
		/// </summary>
		/// <param name="countryName">The name of the country.</param>
		/// <returns>The formatted key.</returns>
		public static string CreateKeyForCountry(string countryName)
		{
			return string.Format(CultureInfo.InvariantCulture, KeyFormatForCountry, countryName);
		}

		/// <summary>
		/// Try to resolve key type. If key is not prepended with a defined prefix type is not resolved
		/// and false is returned.
		/// </summary>
		/// <param name="key">Key to resolve.</param>
		/// <param name="type">If return value is true this paramater will contain the Type. If return value is false this parameter will contain a null reference.</param>
		/// <returns>True when type is found, otherwise false.</returns>
		/// <remarks>The purpose of this method is to support parsing of configuration keys to prepend keys to implementing Type instances.
		/// The prefix is determind by the constant values PrependKeyForLanguage and PrependKeyForCountry.</remarks>
		public static bool TryResolveKeyType(string key, out Type type)
		{
			// Null is rejected up front because StartsWith on a null key would throw a less useful
			// NullReferenceException.
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}

			type = null;

			// Ordinal comparison makes the test case-sensitive, so "l_EN" resolves to no type and
			// the method returns false.
			if (key.StartsWith(PrependKeyForLanguage, StringComparison.Ordinal))
			{
				type = typeof (LanguageConfiguration);
			}
			else if (key.StartsWith(PrependKeyForCountry, StringComparison.Ordinal))
			{
				type = typeof (CountryConfiguration);
			}

			return (type != null);
		}

		/// <summary>
		/// Removes prepended key denotation from key and returns the key name in a string.
		/// </summary>
		/// <param name="configurationKey">The key to convert to name.</param>
		/// <returns>The key without it's prepend.</returns>
		internal static string ConvertToName(string configurationKey)
		{
			// A key without a known prefix is returned unchanged and only logged at debug level,
			// so callers get no error signal here.
			var name = configurationKey;

			if (configurationKey.StartsWith(PrependKeyForLanguage, StringComparison.Ordinal))
			{
				// Only the first prefix is stripped, so "L_C_X" becomes "C_X".
				name = configurationKey.Substring(PrependKeyForLanguage.Length);
			}
			else if (configurationKey.StartsWith(PrependKeyForCountry, StringComparison.Ordinal))
			{
				name = configurationKey.Substring(PrependKeyForCountry.Length);
			}
			else
			{
				var message = string.Format(CultureInfo.InvariantCulture, "Unable to convert configuration key {0} to name.", configurationKey);
				_log.Debug(message);
			}

			return name;
		}
	}
}
