using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Synonor.Drademex.Standardize.Dal;
using log4net;

namespace Synonor.Drademex.Standardize.Model
{
	/// <summary>
	/// Full implementation of  context
	/// This class contain seven main section, includes Data Loading, Configuration Loading, 
	/// Token Resource Loading, Gazetetter Resource Loading, RemovePredefinedToken, Refresh Resource for AddToken.
	/// It overwrites the existing data with the specific language - country - endUser.
	/// APIs have all been re-sync.
	/// </summary>
	public class Context : IContext
	{
		/// <summary>
		/// All lazy loads go through this provider; results are cached per instance and only
		/// replaced by the Refresh methods.
		/// </summary>
		private readonly DalProvider _provider;
		private readonly ILog _log = LogManager.GetLogger(typeof(Context));

		// init data section
		private GlobalConfiguration _globalConfiguration;
		private UserKnowledge _userKnowledge;
		private CountryBinding _countryBinding;
		private DescriptiveEventGroup _descriptiveEventGroup;
		private ReadOnlyCollection<CountryDetail> _countryDetailList;
		private readonly ILookupResourceLoader<CountryTokenLookup> _countrySpottingLookups;
		private IDictionary<string, TokenResource> _tokensLookupsForGlobal;
		/// <summary>
		/// Language and country token caches share this one dictionary keyed by name, so a language
		/// and a country with the same name share an entry.
		/// </summary>
		private readonly IDictionary<string, Dictionary<string, TokenResource>> _tokenLookups;
		private readonly IDictionary<string, IDictionary<string, GazetteerResource>> _countryGazetteerResources;
		private readonly object _propertyReadLock = new object();
		private readonly object _configurationLoadLock = new object();
		private readonly object _countryDetailListLock = new object();
		private readonly object _tokenLookupForGlobalLock = new object();
		private readonly object _tokenLookupByCountryLock;
		private readonly object _tokenLookupByLanguageLock = new object();
		private readonly object _countrySpottingResourceLock = new object();
		private readonly object _gazetteerResourceLock = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="Context"/> class.
		/// </summary>
		/// <param name="dalProvider">The data access provider.</param>
		/// <exception cref="System.ArgumentNullException">dalProvider</exception>
		public Context(DalProvider dalProvider)
		{
			if (dalProvider == null)
			{
				_log.Error("dalProvider is null");
				throw new ArgumentNullException("dalProvider");
			}

			_provider = dalProvider;
			_countrySpottingLookups = new CountrySpottingLookupResourceLoader(_provider);
			_tokenLookups = new Dictionary<string, Dictionary<string, TokenResource>>();
			_tokenLookupByCountryLock = _tokenLookupByLanguageLock;
			_countryGazetteerResources = new Dictionary<string, IDictionary<string, GazetteerResource>>();
		}

		/// <summary>
		/// Gets the global configuration.
		/// </summary>
		/// <value>The global configuration.</value>
		/// <exception cref="System.NullReferenceException">global configuration is null</exception>
		public GlobalConfiguration GlobalConfiguration
		{
			get
			{
				// The four simple properties share one lock, so one slow provider load blocks
				// reads of the others.
				lock (_propertyReadLock)
				{
					if (_globalConfiguration == null)
					{
						_globalConfiguration = _provider.GlobalConfiguration;
						if (_globalConfiguration != null)
							_globalConfiguration.Context = this;
					}

					return _globalConfiguration;
				}
			}
		}


		/// <summary>
		/// Gets the user knowledge.
		/// </summary>
		/// <value>The user knowledge.</value>
		/// <exception cref="System.NullReferenceException">user Knowledge is null</exception>
		public UserKnowledge UserKnowledge
		{
			get
			{
				lock (_propertyReadLock)
				{
					if (_userKnowledge == null)
						_userKnowledge = _provider.UserKnowledge;

					return _userKnowledge;
				}
			}
		}

		/// <summary>
		/// Gets the descriptive event group.
		/// </summary>
		/// <value>The descriptive event group.</value>
		/// <exception cref="System.NullReferenceException">descriptive Event Group is null</exception>
		public DescriptiveEventGroup DescriptiveEventGroup
		{
			get
			{
				lock (_propertyReadLock)
				{
					if (_descriptiveEventGroup == null)
						_descriptiveEventGroup = _provider.DescriptiveEventGroup;

					return _descriptiveEventGroup;
				}
			}
		}

		/// <summary>
		/// Gets the country binding.
		/// </summary>
		/// <value>The country binding.</value>
		/// <exception cref="System.NullReferenceException">country Binding is null</exception>
		public CountryBinding CountryBinding
		{
			get
			{
				lock (_propertyReadLock)
				{
					if (_countryBinding == null)
						_countryBinding = _provider.CountryBinding;

					return _countryBinding;
				}
			}
		}

		/// <summary>
		/// Gets the country detail list.
		/// </summary>
		/// <value>The country detail list.</value>
		/// <exception cref="System.NullReferenceException">country detail list is null</exception>
		public ReadOnlyCollection<CountryDetail> CountryDetailList
		{
			get
			{
				lock (_countryDetailListLock)
				{
					if (_countryDetailList == null)
						_countryDetailList = _provider.CountryResource.CountryDetails;

					return _countryDetailList;
				}
			}
		}

		/// <summary>
		/// Load Configuration.
		/// </summary>
		/// <param name="nodePaths">The country binding node paths.</param>
		/// <returns>Returns Configuration.</returns>
		/// <exception cref="System.ArgumentNullException">node path</exception>
		/// <exception cref="Synonor.Drademex.Standardize.Model.StandardizeException">configuration Key not resolvable</exception>
		public Configuration LoadConfiguration(CountryBindingNode[] nodePaths)
		{
			if (nodePaths == null)
				throw new ArgumentNullException("nodePaths");

			lock (_configurationLoadLock)
			{
				#region Load Global Configuration

				// This load uses a different lock from the GlobalConfiguration property; both set
				// Context on the global configuration they load.
				if (_globalConfiguration == null)
				{
					_globalConfiguration = _provider.GlobalConfiguration;
					_globalConfiguration.Context = this;
				}

				#endregion

				Configuration result = _globalConfiguration;

				#region Load Country Binding

				if (result != null)
				{
                    foreach (CountryBindingNode node in nodePaths)
                    {
                        if (result.Children.ContainsKey(node.Key))
                        {
                             // An already loaded child is reused, so each language or country
                             // configuration is fetched from the provider once per parent.
                             result = result.Children[node.Key];
                        }
                        else
                        {
                            Type type = null;

                            if (!ConfigurationKey.TryResolveKeyType(node.Key, out type))
                                throw new StandardizeException("Configuration key not resolvable. Key: " + node.Key);

                            Configuration temp = null;

                            if (type == typeof(LanguageConfiguration))
                            {
                                temp = _provider.GetLanguageConfiguration(ConfigurationKey.ConvertToName(node.Key));
                                // A null language configuration would throw here before the null
                                // check below is reached.
                                temp.Context = this;
                            }
                            else if (type == typeof(CountryConfiguration))
                            {
                                temp = _provider.GetCountryConfiguration(ConfigurationKey.ConvertToName(node.Key));
                            }
                            else
                            {
                                throw new ArgumentException("We only support Langauge or Country Configuration", "nodePaths");
                            }

                            if (temp != null)
                            {
                                temp.Context = this;
                                result.AddConfiguration(temp);
                            }

                            // If the provider returned null, result becomes null and the next node
                            // in the path throws on result.Children.
                            result = temp;

                        }
                    }
				}

				#endregion

				return result;
			}
		}

		/// <summary>
		/// Load CountrySpotting Lookup Dictionary.
		/// </summary>
		/// <param name="tokenResourceName">Name of the token resource.</param>
		/// <returns>Returns Lookup Dictionary.</returns>
		internal IDictionary<string, IEnumerable<CountryTokenLookup>> LoadCountrySpottingLookupDictionary(string tokenResourceName)
		{
			lock (_countrySpottingResourceLock)
			{
				IDictionary<string, IEnumerable<CountryTokenLookup>> dictionary = null;

				// Load failures are swallowed and logged, so callers receive null rather than an
				// exception.
				try
				{
					dictionary = _countrySpottingLookups.LoadLookupDictionary(tokenResourceName);

				}
				catch (Exception)
				{
					_log.WarnFormat(CultureInfo.InvariantCulture, "Fail to load country spotting resource: {0}, {1}", "Global", tokenResourceName);
				}


				return dictionary;
			}
		}

		/// <summary>
		/// Load CountrySpotting Lookups.
		/// </summary>
		/// <param name="tokenResourceName">Name of the token resource.</param>
		/// <returns>Returns Lookup CountrySpotting Tokens.</returns>
		internal IEnumerable<CountryTokenLookup> LoadCountrySpottingLookups(string tokenResourceName)
		{
			lock (_countrySpottingResourceLock)
			{
				IEnumerable<CountryTokenLookup> lookups = null;

				try
				{
					lookups = _countrySpottingLookups.LoadLookups(tokenResourceName);

				}
				catch (Exception)
				{
					_log.WarnFormat(CultureInfo.InvariantCulture, "Fail to load country spotting resource: {0}, {1}", "Global", tokenResourceName);
				}


				// Unlike the dictionary variant, failure yields an empty array, never null.
				return lookups ?? new CountryTokenLookup[] { };
			}
		}

		/// <summary>
		/// Load Specialized  Language Lookups.
		/// </summary>
		/// <param name="languageName">Name of the language.</param>
		/// <param name="tokenResourceName">Name of the token resource.</param>
		/// <returns>Returns  token lookups for Language Resource.</returns>
		internal TokenResource LoadSpecializedLanguageLookups(string languageName, string tokenResourceName)
		{
			lock (_tokenLookupByLanguageLock)
			{
				bool isEmpty = false;

				// The entry is added before loading, so a failed load leaves an empty or partial
				// entry that later calls treat as loaded until a refresh.
				if (!_tokenLookups.ContainsKey(languageName))
				{
					_tokenLookups.Add(languageName, new Dictionary<string, TokenResource>());

					try
					{
						foreach (var languageLookups in _provider.LoadTokenLookupsForLanguage(languageName))
						{
							_tokenLookups[languageName].Add(languageLookups.Key, new TokenResource(languageLookups.Value));
						}
					}
					catch (Exception)
					{
						isEmpty = true;
					}
				}

				// Missing or failed resources return a fresh empty TokenResource that is not
				// cached, so callers may modify it without affecting the cache.
				if (isEmpty || !_tokenLookups[languageName].ContainsKey(tokenResourceName))
				{
					_log.WarnFormat(CultureInfo.InvariantCulture, "Fail to load token resource: {0}, {1}", languageName, tokenResourceName);
					return new TokenResource(new List<TokenLookup>());
				}

				return _tokenLookups[languageName][tokenResourceName];
			}
		}

		/// <summary>
		/// Load Specialized Country Lookups.
		/// </summary>
		/// <param name="countryName">Name of the country.</param>
		/// <param name="tokenResourceName">Name of the token resource.</param>
		/// <returns>Returns  token lookups for Country Resource. </returns>
		internal TokenResource LoadSpecializedCountryLookups(string countryName, string tokenResourceName)
		{
			// Country lookups share the language lookups lock because both change the
			// shared _tokenLookups dictionary.
			lock (_tokenLookupByCountryLock)
			{
				bool isEmpty = false;
				if (!_tokenLookups.ContainsKey(countryName))
				{
					_tokenLookups.Add(countryName, new Dictionary<string, TokenResource>());

					try
					{
						foreach (var countryLookups in _provider.LoadTokenLookupsForCountry(countryName))
						{
							_tokenLookups[countryName].Add(countryLookups.Key, new TokenResource(countryLookups.Value));
						}
					}
					catch (Exception)
					{
						isEmpty = true;
					}
				}

				if (isEmpty || !_tokenLookups[countryName].ContainsKey(tokenResourceName))
				{
					_log.WarnFormat(CultureInfo.InvariantCulture, "Fail to load token resource: {0}, {1}", countryName, tokenResourceName);
					return new TokenResource(new List<TokenLookup>());
				}

				return _tokenLookups[countryName][tokenResourceName];
			}
		}


		/// <summary>
		/// Load Specialized Global Lookups.
		/// </summary>
		/// <param name="tokenResourceName">Name of the token resource.</param>
		/// <returns>Returns  token lookups for Global Resource.</returns>
		internal TokenResource LoadSpecializedGlobalLookups(string tokenResourceName)
		{
			lock (_tokenLookupForGlobalLock)
			{
				bool isEmpty = false;

				// The global cache is created once; a failed load leaves it partly filled and it
				// is not retried until RefreshTokenLookupsForGlobal.
				if (_tokensLookupsForGlobal == null)
				{
					_tokensLookupsForGlobal = new Dictionary<string, TokenResource>();

					try
					{
						foreach (var globalLookups in _provider.LoadTokenLookupsForGlobal())
						{
							_tokensLookupsForGlobal.Add(globalLookups.Key, new TokenResource(globalLookups.Value));
						}
					}
					catch (Exception)
					{
						isEmpty = true;
					}
				}

				if (isEmpty || !_tokensLookupsForGlobal.ContainsKey(tokenResourceName))
				{
					_log.WarnFormat(CultureInfo.InvariantCulture, "Fail to load token resource: {0}, {1}", "Global", tokenResourceName);
					return new TokenResource(new List<TokenLookup>());
				}


				return _tokensLookupsForGlobal[tokenResourceName];
			}
		}


		/// <summary>
		/// Loads the country gazetteer lookups.
		/// </summary>
		/// <param name="countryName">Name of the country.</param>
		/// <returns>Returns country gazetteer lookups..</returns>
		internal IDictionary<string, GazetteerResource> LoadGazetteerLookups(string countryName)
		{
			lock (_gazetteerResourceLock)
			{
				IDictionary<string, GazetteerResource> lookups;
				// Gazetteer entries are cached only after a full successful load, so a failed
				// country is retried on the next call.
				if (!_countryGazetteerResources.TryGetValue(countryName, out lookups))
				{
					try
					{
						// Resource names are matched case-insensitively, unlike the token caches.
						lookups = new Dictionary<string, GazetteerResource>(StringComparer.OrdinalIgnoreCase);
						foreach (var resource in _provider.LoadGazetteerLookupsForCountry(countryName))
						{
							lookups.Add(resource.Key, new GazetteerResource(resource.Value));
						}

						_countryGazetteerResources.Add(countryName, lookups);
					}
					catch (Exception )
					{

						_log.WarnFormat(CultureInfo.InvariantCulture, "Fail to load gazetteer lookups for country: {0}", countryName);
					}
				}

				// A failure mid-load can return the partial dictionary built so far; null is
				// replaced by an empty one.
				return lookups ?? new Dictionary<string, GazetteerResource>(0);
			}
		}

		/// <summary>
		/// Removes the specialized global lookups.
		/// </summary>
		/// <param name="tokenResourceName">Name of the token resource.</param>
		internal void RemoveSpecializedGlobalLookups(string tokenResourceName)
		{
			lock (_tokenLookupForGlobalLock)
			{
				// The cache is loaded before removing so a later lookup does not reload and bring
				// the removed resource back.
				if (_tokensLookupsForGlobal == null)
				{
					_tokensLookupsForGlobal = new Dictionary<string, TokenResource>();

					try
					{
						foreach (var globalLookups in _provider.LoadTokenLookupsForGlobal())
						{
							_tokensLookupsForGlobal.Add(globalLookups.Key, new TokenResource(globalLookups.Value));
						}
					}
					catch (Exception)
					{
						_log.WarnFormat(CultureInfo.InvariantCulture, "Fail to load token resource: {0}, {1}", "Global", tokenResourceName);
						return;
					}
				}

				// Removal only touches the in-memory cache; a refresh reloads the resource from
				// the provider.
				_tokensLookupsForGlobal.Remove(tokenResourceName);
			}
		}

		/// <summary>
		/// Removes the specialized country lookups.
		/// </summary>
		/// <param name="countryName">Name of the country.</param>
		/// <param name="tokenResourceName">Name of the token resource.</param>
		internal void RemoveSpecializedCountryLookups(string countryName, string tokenResourceName)
		{
			lock (_tokenLookupByCountryLock)
			{
				if (!_tokenLookups.ContainsKey(countryName))
				{
					_tokenLookups.Add(countryName, new Dictionary<string, TokenResource>());

					try
					{
						foreach (var countryLookups in _provider.LoadTokenLookupsForCountry(countryName))
						{
							_tokenLookups[countryName].Add(countryLookups.Key, new TokenResource(countryLookups.Value));
						}
					}
					catch (Exception )
					{
						_log.WarnFormat(CultureInfo.InvariantCulture, "Fail to load token resource: {0}, {1}", countryName, tokenResourceName);
						return;
					}
				}

				_tokenLookups[countryName].Remove(tokenResourceName);
			}
		}

		/// <summary>
		/// Removes the specialized language lookups.
		/// </summary>
		/// <param name="languageName">Name of the language.</param>
		/// <param name="tokenResourceName">Name of the token resource.</param>
		internal void RemoveSpecializedLanguageLookups(string languageName, string tokenResourceName)
		{
			lock (_tokenLookupByLanguageLock)
			{

				if (!_tokenLookups.ContainsKey(languageName))
				{
					_tokenLookups.Add(languageName, new Dictionary<string, TokenResource>());

					try
					{
						foreach (var languageLookups in _provider.LoadTokenLookupsForLanguage(languageName))
						{
							_tokenLookups[languageName].Add(languageLookups.Key, new TokenResource(languageLookups.Value));
						}
					}
					catch (Exception )
					{
						_log.WarnFormat(CultureInfo.InvariantCulture, "Fail to load token resource: {0}, {1}", "Global", tokenResourceName);
						return;
					}
				}

				_tokenLookups[languageName].Remove(tokenResourceName);
			}
		}

		/// <summary>
		/// Determines whether the specified token resource name is exist.
		/// </summary>
		/// <param name="tokenResourceName">Name of the token resource.</param>
		/// <returns>
		/// <c>true</c> if the specified token resource is exist; otherwise, <c>false</c>.
		/// </returns>
		internal bool IsSpecializedGlobalLookupsExist(string tokenResourceName)
		{
			lock (_tokenLookupForGlobalLock)
			{
				if (_tokensLookupsForGlobal == null)
				{
					_tokensLookupsForGlobal = new Dictionary<string, TokenResource>();

					try
					{
						foreach (var globalLookups in _provider.LoadTokenLookupsForGlobal())
						{
							_tokensLookupsForGlobal.Add(globalLookups.Key, new TokenResource(globalLookups.Value));
						}
					}
					catch (Exception)
					{
						_log.WarnFormat(CultureInfo.InvariantCulture, "Fail to load token resource: {0}, {1}", "Global", tokenResourceName);
						return false;
					}
				}

				if (!_tokensLookupsForGlobal.ContainsKey(tokenResourceName))
				{
					return false;
				}

				// A resource that exists but holds no tokens is reported as absent.
				return _tokensLookupsForGlobal[tokenResourceName].Count > 0;
			}
		}


		/// <summary>
		/// Determines whether is exist the specified token resource by specific country.
		/// </summary>
		/// <param name="countryName">Name of the country.</param>
		/// <param name="tokenResourceName">Name of the token resource.</param>
		/// <returns><c>true</c> if the specified token resource by country is exist; otherwise, <c>false</c>.</returns>
		internal bool IsSpecializedCountrylLookupsExist(string countryName, string tokenResourceName)
		{
			lock (_tokenLookupByCountryLock)
			{
				if (!_tokenLookups.ContainsKey(countryName))
				{
					_tokenLookups.Add(countryName, new Dictionary<string, TokenResource>());

					try
					{
						foreach (var countryLookups in _provider.LoadTokenLookupsForCountry(countryName))
						{
							_tokenLookups[countryName].Add(countryLookups.Key, new TokenResource(countryLookups.Value));
						}
					}
					catch (Exception )
					{
						_log.WarnFormat(CultureInfo.InvariantCulture, "Fail to load token resource: {0}, {1}", countryName, tokenResourceName);
						return false;
					}
				}

				if (!_tokenLookups[countryName].ContainsKey(tokenResourceName))
				{
					return false;
				}

				return _tokenLookups[countryName][tokenResourceName].Count > 0;
			}
		}

		/// <summary>
		/// Determines whether is exist the specified token resource by specific language.
		/// </summary>
		/// <param name="languageName">Name of language.</param>
		/// <param name="tokenResourceName">Name of token resource.</param>
		/// <returns>
		/// <c>true</c> if the specified token resource by specific language is exist; otherwise, <c>false</c>.
		/// </returns>
		internal bool IsSpecializedLanguageLookupsExist(string languageName, string tokenResourceName)
		{
			lock (_tokenLookupByLanguageLock)
			{
				if (!_tokenLookups.ContainsKey(languageName))
				{
					_tokenLookups.Add(languageName, new Dictionary<string, TokenResource>());

					try
					{
						foreach (var languageLookups in _provider.LoadTokenLookupsForLanguage(languageName))
						{
							_tokenLookups[languageName].Add(languageLookups.Key, new TokenResource(languageLookups.Value));
						}
					}
					catch (Exception)
					{
						_log.WarnFormat(CultureInfo.InvariantCulture, "Fail to load token resource: {0}, {1}", "Global", tokenResourceName);
						return false;
					}
				}

				if (!_tokenLookups[languageName].ContainsKey(tokenResourceName))
				{
					return false;
				}

				return _tokenLookups[languageName][tokenResourceName].Count > 0;
			}
		}


		/// <summary>
		/// Refreshs the global lookups.
		/// </summary>
		internal void RefreshTokenLookupsForGlobal()
		{
			lock (_tokenLookupForGlobalLock)
			{
				// The cache is cleared in place, so a failed reload leaves it empty or partial
				// until the next refresh.
				if (_tokensLookupsForGlobal == null)
				{
					_tokensLookupsForGlobal = new Dictionary<string, TokenResource>();
				}
				else
				{
					_tokensLookupsForGlobal.Clear();
				}

				try
				{
					foreach (var globalLookups in _provider.LoadTokenLookupsForGlobal())
					{
						_tokensLookupsForGlobal.Add(globalLookups.Key, new TokenResource(globalLookups.Value));
					}
				}
				catch (Exception)
				{
					_log.WarnFormat(CultureInfo.InvariantCulture, "Fail to refresh token resource: {0}", "Global");
				}
			}
		}

		/// <summary>
		/// Refresh the token lookups for  specific language.
		/// </summary>
		/// <param name="languageName">Name of language.</param>
		internal void RefreshTokenLookupsForLanguage(string languageName)
		{
			lock (_tokenLookupByLanguageLock)
			{
				if (!_tokenLookups.ContainsKey(languageName))
				{
					_tokenLookups.Add(languageName, new Dictionary<string, TokenResource>());
				}
				else
				{
					_tokenLookups[languageName].Clear();
				}

				try
				{
					foreach (var languageLookups in _provider.LoadTokenLookupsForLanguage(languageName))
					{
						_tokenLookups[languageName].Add(languageLookups.Key, new TokenResource(languageLookups.Value));
					}
				}
				catch (Exception)
				{
					_log.WarnFormat(CultureInfo.InvariantCulture, "Fail to refresh token resource: {0}", languageName);
				}


			}
		}


		/// <summary>
		/// Refreshs the country lookups.
		/// </summary>
		/// <param name="countryName">Name of the country.</param>
		internal void RefreshTokenLookupsForCountry(string countryName)
		{
			lock (_tokenLookupByCountryLock)
			{
				if (!_tokenLookups.ContainsKey(countryName))
				{
					_tokenLookups.Add(countryName, new Dictionary<string, TokenResource>());
				}
				else
				{
					_tokenLookups[countryName].Clear();
				}

				try
				{
					foreach (var countryLookups in _provider.LoadTokenLookupsForCountry(countryName))
					{
						_tokenLookups[countryName].Add(countryLookups.Key, new TokenResource(countryLookups.Value));
					}
				}
				catch (Exception)
				{
					_log.WarnFormat(CultureInfo.InvariantCulture, "Fail to refresh token resource: {0}", countryName);
				}

			}
		}


	}
}
