using System;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.IO;
using System.Collections.Generic;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Dal.Serializer;

namespace Synonor.Drademex.Standardize.Dal
{
    /// <summary>
    /// The implementation of <c>DalProvider</c> for binary serialization format
    /// </summary>
    public class DalBinaryProvider : DalProvider, IDisposable
    {
        #region PUBLIC METHODS
        
        /// <summary>
        /// Gets or sets the Standardize library runtime context
        /// </summary>
        public IContext Context
        {
            get
            {
                return _context;
            }
            set
            {
                // Only the concrete Context type is accepted, because GlobalConfiguration,
                // GetCountryConfiguration and GetLanguageConfiguration hand out the stored
                // Context.
                var context = value as Context;

                if (context != null)
                {
                    _context = context;
                }
                else
                {
                    // A null value also ends here, so the context can never be cleared once set.
                    throw new InvalidCastException("Object must be from Context type.");
                }
            }
        }

        /// <summary>
        /// Set/Get full ConfigurationPath
        /// </summary>
        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
            }
        }

        /// <summary>
        /// Loads global configuration from database
        /// </summary>
        /// <returns>Global configuration</returns>
        public override GlobalConfiguration GlobalConfiguration
        {
            get
            {
                // Reads go through the current transaction when one is open, so data written
                // earlier in the same transaction is visible before commit.
                BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
                GlobalConfiguration globalConfig = binarySerializationHelper.GetConfiguration<GlobalConfiguration>();
                // Each load gets the provider's context attached; until Context is set this is
                // null.
                globalConfig.Context = _context;
                return globalConfig;
            }
        }
        
        /// <summary>
        /// Get the metadata for root directory
        /// </summary>
        public override CountryResource CountryResource
        {
            get
            {
                BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
                CountryResource countryResource = binarySerializationHelper.GetConfiguration<CountryResource>();
                return countryResource;
            }
        }

        /// <summary>
        /// Loads country binding from database
        /// </summary>
        /// <returns>Country binding</returns>
        public override CountryBinding CountryBinding
        {
            get
            {
                BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
                CountryBinding countryBinding = binarySerializationHelper.GetConfiguration<CountryBinding>();
                return countryBinding;
            }
        }

	    /// <summary>
        /// Get descriptive event group
        /// </summary>
        public override DescriptiveEventGroup DescriptiveEventGroup
        {
            get
            {
                BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
                DescriptiveEventGroup descriptiveEventGroup = binarySerializationHelper.GetConfiguration<DescriptiveEventGroup>();
                return descriptiveEventGroup;
            }
        }


        /// <summary>
        /// Gets the user knowledge
        /// </summary>
        public override UserKnowledge UserKnowledge
        {
            get
            {
                BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
                UserKnowledge userKnowledge = binarySerializationHelper.GetConfiguration<UserKnowledge>();
                return userKnowledge;
            }
        }

        /// <summary>
        /// Initializes a newly created
        /// </summary>
        /// <param name="name">The friendly name of the provider</param>
        /// <param name="config">A collection of the name/value pairs representing the provider-specific attributes</param>
        public void Initialize(string name, NameValueCollection config)
        {
            // Checks run before base.Initialize, so a bad argument leaves the provider name
            // unchanged.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            base.Initialize(name);
            // The path comes only from the "FilePath" key; a missing, empty or blank value is
            // rejected below.
            _filePath = config["FilePath"];
            if (string.IsNullOrWhiteSpace(_filePath))
            {
                throw new Exception("File path must be set to the appropriate value");
            }
        }

        /// <summary>
        /// Gets the country configuration with country name
        /// </summary>
        /// <param name="countryName">Country name</param>
        /// <returns>country configuration</returns>
        public override CountryConfiguration GetCountryConfiguration(String countryName)
        {
            // The helper is fetched before the name check, so an empty name still looks up a
            // helper before throwing.
            BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);

            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty", "countryName");
            }


            // The named configuration is loaded and then given the provider context, the same as
            // the global configuration.
            CountryConfiguration countryConfiguration = binarySerializationHelper.GetConfigurationWithName<CountryConfiguration>(countryName);
            countryConfiguration.Context = _context;
            return countryConfiguration;
        }

        /// <summary>
        /// Gets the language configuration
        /// </summary>
        /// <param name="languageName">Language name</param>
        /// <returns>Language configuration</returns>
        public override LanguageConfiguration GetLanguageConfiguration(String languageName)
        {
            BinarySerializationHelper serializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty", "languageName");
            }
            LanguageConfiguration languageConfiguration = serializationHelper.GetConfigurationWithName<LanguageConfiguration>(languageName);
            languageConfiguration.Context = _context;
            return languageConfiguration;
        }

        /// <summary>
        /// Save global configuration
        /// </summary>
        /// <param name="globalConfiguration">Global configuration</param>
        public override void SaveGlobalConfiguration(GlobalConfiguration globalConfiguration)
        {
            BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            if (globalConfiguration == null)
            {
                throw new ArgumentNullException("globalConfiguration", "Global Configuration model is null.");
            }

            binarySerializationHelper.SaveConfiguration(globalConfiguration);
        }

        /// <summary>
        /// Save country binding
        /// </summary>
        /// <param name="countryBinding">Country binding</param>
        public override void SaveCountryBinding(CountryBinding countryBinding)
        {
            BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            if (countryBinding == null)
            {
                throw new ArgumentNullException("countryBinding", "Country Binding model is null.");
            }

            binarySerializationHelper.SaveConfiguration(countryBinding);
        }

        /// <summary>
        /// Save country model
        /// </summary>
        /// <param name="countryConfiguration">Country</param>
        public override void SaveCountryConfiguration(CountryConfiguration countryConfiguration)
        {
            BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            if (countryConfiguration == null)
            {
                throw new ArgumentNullException("countryConfiguration", "Country Configuration model is null.");
            }

            // Stored under the configuration's own Name, which is the key GetCountryConfiguration
            // later uses to find it.
            binarySerializationHelper.SaveConfigurationWithName(countryConfiguration, countryConfiguration.Name);
        }

        /// <summary>
        /// Save language model
        /// </summary>
        /// <param name="languageConfiguration">Language</param>
        public override void SaveLanguageConfiguration(LanguageConfiguration languageConfiguration)
        {
            BinarySerializationHelper serializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            if (languageConfiguration == null)
            {
                throw new ArgumentNullException("languageConfiguration", "Language Configuration model is null.");
            }

            // Stored under the configuration's own Name, which is the key GetLanguageConfiguration
            // later uses to find it.
            serializationHelper.SaveConfigurationWithName(languageConfiguration, languageConfiguration.Name);
        }

        /// <summary>
        /// Saves a user knowledge
        /// </summary>
        /// <param name="userKnowledge">User knowledge</param>
        public override void SaveUserKnowledge(UserKnowledge userKnowledge)
        {
            BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            if (userKnowledge == null)
            {
                throw new ArgumentNullException("userKnowledge");
            }

            binarySerializationHelper.SaveConfiguration(userKnowledge);
        }

	    /// <summary>
        /// Remove a country with all its data, not including language data
        /// </summary>
        public override void RemoveCountryConfiguration(String country)
        {
            BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            if (string.IsNullOrEmpty(country))
            {
                throw new ArgumentException("Country name is null or empty.", "country");
            }
            binarySerializationHelper.RemoveCountryConfiguration(country);
        }

        /// <summary>
        /// Removes a language with language configuration
        /// </summary>
        public override void RemoveLanguageConfiguration(String language)
        {
            BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            if (string.IsNullOrEmpty(language))
            {
                throw new ArgumentException("Language name is null or empty.", "language");
            }
            binarySerializationHelper.RemoveLanguageConfiguration(language);
        }

        /// <summary>
        /// Remove descendents
        /// </summary>
        /// <param name="bindingNode">The binding node</param>
        public override void RemoveDescendents(CountryBindingNode bindingNode)
        {
            if (bindingNode == null)
            {
                throw new ArgumentNullException("bindingNode");
            }

            // Each descendant is removed by the kind resolved from its dictionary key, not from
            // the node itself.
            IDictionary<string, CountryBindingNode> descendents = bindingNode.Descendents;
            foreach (KeyValuePair<String, CountryBindingNode> kvp in descendents)
            {
                Type type = null;
                // Keys that cannot be resolved are logged and skipped instead of stopping the
                // loop, so one bad key does not block the other removals.
                if (ConfigurationKey.TryResolveKeyType(kvp.Key, out type))
                {
                    if (type == typeof(LanguageConfiguration))
                    {
                        RemoveLanguageConfiguration(descendents[kvp.Key].Name);
                    }
                    else if (type == typeof(CountryConfiguration))
                    {
                        RemoveCountryConfiguration(descendents[kvp.Key].Name);
                    }
                    else
                    {
                        // Resolved types other than country and language are only logged at debug
                        // level and left in place.
                        _log.Debug("Unknown configuration type when removing configuration: " + type.FullName);
                    }
                }
                else
                {
                    _log.Error("Fail to resolve key type: " + kvp.Key);
                }
            }
        }

        /// <summary>
        /// Begin a transaction
        /// </summary>
        /// <returns>The transaction object</returns>
        public override ITransaction BeginTransaction()
        {
            // The lock keeps two callers from both seeing no open transaction and each starting
            // one.
            lock (_lockObject)
            {
                if (_transaction != null)
                {
                    // Only one transaction can be open per provider; it must be ended before
                    // another can begin.
                    throw new StandardizeException("Previous transaction not closed.");
                }
                _transaction = new FileTransaction(FilePath, this);
                // The transaction is kept in _transaction so every later read and write helper in
                // this provider goes through it.
                _transaction.Begin();
                return _transaction;
            }
        }

        /// <summary>
        /// End a transaction
        /// </summary>
        /// <param name="transaction">The transaction object</param>
        public override void EndTransaction(ITransaction transaction)
        {
            // Uses the same lock as BeginTransaction, so ending and starting cannot interleave.
            lock (_lockObject)
            {
                var fileTransaction = transaction as FileTransaction;
                if (fileTransaction == null)
                {
                    throw new StandardizeException("Invalid transaction type. Binary provider only supports File Transaction.");
                }
                // The provider's FilePath is taken from the transaction being ended, so it follows
                // the directory that transaction was working on.
                _filePath = fileTransaction.ConfigurationDirectoryName;
                // Clears the open transaction so BeginTransaction can run again;
                // FileTransaction.Dispose calls this method.
                _transaction = null;
                return;
            }
        }

        /// <summary>
        /// Saves the descriptive event group
        /// </summary>
        /// <param name="events">Descriptive event group</param>
	    public override void SaveDescriptiveEventGroup(DescriptiveEventGroup events)
        {
            BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            if (events == null)
            {
                throw new ArgumentNullException("events");
            }

            binarySerializationHelper.SaveConfiguration(events);
        }

         /// <summary>
        /// Loads country spotting lookups
        /// </summary>
        /// <returns>All country words and phrases</returns>
        public override IDictionary<String, IEnumerable<CountryTokenLookup>> LoadCountrySpottingLookups()
        {
            BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            // Needs no name argument, so nothing is validated before loading.
            return binarySerializationHelper.LoadCountrySpottingLookups();
        }

        /// <summary>
        /// Loads the token lookups for a certain country
        /// </summary>
        /// <param name="countryName">Country name</param>
        /// <returns>All country words and phrases</returns>
        public override IDictionary<String, IEnumerable<TokenLookup>> LoadTokenLookupsForCountry(string countryName)
        {
            BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            // A blank or whitespace-only name is also reported as ArgumentNullException.
            if (string.IsNullOrWhiteSpace(countryName))
            {
                throw new ArgumentNullException("countryName");
            }

            return binarySerializationHelper.LoadTokenLookupsForCountry(countryName);
        }

        /// <summary>
        /// Loads the token lookups for a certain language
        /// </summary>
        /// <param name="languageName">Language name</param>
        /// <returns>All token lookups for a certain language</returns>
	    public override IDictionary<String, IEnumerable<TokenLookup>> LoadTokenLookupsForLanguage(string languageName)
        {
            BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            if (string.IsNullOrWhiteSpace(languageName))
            {
                throw new ArgumentNullException("languageName");
            }

            return binarySerializationHelper.LoadTokenLookupsForLanguage(languageName);
        }

        /// <summary>
        /// Loads the token lookups for global examiners/dictionaries
        /// </summary>
        /// <returns>All token lookups for global examiners/dictionaries</returns>
        public override IDictionary<String, IEnumerable<TokenLookup>> LoadTokenLookupsForGlobal()
        {
            BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            return binarySerializationHelper.LoadTokenLookupsForGlobal();
        }

        /// <summary>
        /// Saves the token lookups for a certain country
        /// </summary>
        /// <param name="countryName">The name of the country to be saved</param>
        /// <param name="resource">The token lookups to be saved</param>
        public override void SaveTokenLookupsForCountry(
            string countryName, 
            IDictionary<string, IEnumerable<TokenLookup>> resource)
        {
            // Only resource is checked here; countryName is passed to the helper as given.
            if (resource == null)
            {
                throw new ArgumentNullException("resource");
            }
            
            var binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            binarySerializationHelper.SaveTokenLookupsForCountry(countryName, resource);
        }

        /// <summary>
        /// Saves the token lookups for a certain language
        /// </summary>
        /// <param name="languageName">The name of the language to be saved</param>
         /// <param name="resource">The token lookups to be saved</param>
        public override void SaveTokenLookupsForLanguage(
            string languageName, 
            IDictionary<string, IEnumerable<TokenLookup>> resource)
        {
            // Only resource is checked here; languageName is passed to the helper as given.
            if (resource == null)
            {
                throw new ArgumentNullException("resource");
            }
            
            var binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            binarySerializationHelper.SaveTokenLookupsForLanguage(languageName, resource);
        }

        /// <summary>
        /// Saves the token lookups for global examiners/dictionaries
        /// </summary>
        /// <param name="resource">The token lookups to be saved</param>
        public override void SaveTokenLookupsForGlobal(IDictionary<string, IEnumerable<TokenLookup>> resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource");
            }

            var binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            binarySerializationHelper.SaveTokenLookupsForGlobal(resource);
        }

        /// <summary>
        /// Loads gazetteer lookups for a certain country from the database
        /// Usage notes: Not thread-safe 
        /// </summary>
        /// <param name="countryName">Country name</param>
        /// <returns>A list of all gazetteer lookups of a country</returns>
        public override IDictionary<string, IEnumerable<GazetteerLookup>> LoadGazetteerLookupsForCountry(string countryName)
        {
            // countryName is not validated here, unlike the other country methods.
            BinarySerializationHelper binarySerializationHelper = BinarySerializationHelper.TryGetInstance(FilePath, _transaction);
            return binarySerializationHelper.LoadGazetteerLookupsForCountry(countryName);
        }

        /// <summary>
        /// Save gazetteer lookups for a country
        /// </summary>
        /// <param name="countryName">The name of the country</param>
        /// <param name="gazetteerLookups">Gazetteer lookups</param>
        public override void SaveGazetteerLookupsForCountry(string countryName, IDictionary<String, IEnumerable<GazetteerLookup>> gazetteerLookups)
        {
            if (gazetteerLookups == null)
            {
                throw new ArgumentNullException("gazetteerLookups");
            }

            // The gazetteer methods build a new helper each time instead of calling
            // TryGetInstance, but still pass the open transaction.
            var binarySerializationHelper = new BinarySerializationHelper(FilePath, _transaction, null);
            binarySerializationHelper.SaveGazetteerLookupsForCountry(countryName, gazetteerLookups);
        }

        /// <summary>
        /// Remove gazetteer lookups for a country
        /// </summary>
        /// <param name="countryName">The name of the country</param>
        public override void RemoveGazetteerLookupsForCountry(string countryName)
        {
            // Null or empty only; a whitespace-only name is passed on to the helper.
            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentNullException("countryName");
            }

            var binarySerializationHelper = new BinarySerializationHelper(FilePath, _transaction, null);
            binarySerializationHelper.RemoveGazetteerLookupsForCountry(countryName);
        }

        /// <summary>
        /// Determines if a certain country has gazetteer lookup(s)
        /// </summary>
        /// <param name="countryName">The name of the country</param>
        /// <returns>True if there is at least one gazetteer lookup for a certain country</returns>
        public override bool IsGazetteerLookupsForCountryExist(string countryName)
        {
            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentNullException("countryName");
            }

            var binarySerializationHelper = new BinarySerializationHelper(FilePath, _transaction, null);
            return binarySerializationHelper.IsGazetteerLookupsForCountryExist(countryName);
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Releases the resources held by this provider
        /// </summary>
        public void Dispose()
        {
            // Disposes the open transaction, which in turn calls EndTransaction on this provider.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources held by this provider
        /// </summary>
        protected virtual void Dispose(bool freeManagedObjectsAlso)
        {
            // Deterministic resource deallocation
            if (!_disposed)
            {
                // The transaction is disposed only on the managed path; the reference is cleared
                // either way.
                if (freeManagedObjectsAlso)
                {
                    // Free managed object
                    if (_transaction != null)
                    {
                        _transaction.Dispose();
                    }

                }
                _transaction = null;
                // Makes repeated Dispose calls do nothing.
                _disposed = true;
            }
        }

        #endregion

        #region PRIVATE MEMBERS
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(DalBinaryProvider));

        /// <summary>
        /// Guards the _transaction field in BeginTransaction and EndTransaction.
        /// </summary>
        private object _lockObject = new object();

        private string _filePath = string.Empty;
        /// <summary>
        /// Null when no transaction is open; the serialization helpers then get no transaction.
        /// </summary>
        private FileTransaction _transaction = null;
        private bool _disposed;
        private Context _context;

        #endregion
    }
}
