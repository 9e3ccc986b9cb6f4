using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Dal;
using Synonor.Drademex.Standardize.Model.Validator;

namespace Synonor.Drademex.Standardize.Configuration
{
    /// <summary>
    /// Represents the Configurator.
    /// </summary>
    partial class Configurator
    {
        #region Fields

        private const string Name                 = "Name";
        private const string Organisation         = "Organisation";
        private const string PremiseAndStreet     = "PremiseAndStreet";

        private DalProvider _provider;
        private Context _context;
        private GeneralTokenCsvImporter _tokenCsvImporter;                      // The general token CSV importer object which handles the token CSV set.
        private GeneralGazetteerCsvImporter _gazetteerCsvImporter;              // The general gazetteer CSV importer object which handles the gazetteer CSV set.

        #endregion

        #region Constructor

        /// <summary>
        /// Create a new instance of Configurator with the data access layer of the application's
        /// configuration.
        /// </summary>
        public Configurator() : this(DalProviderManager.Provider) { }

        /// <summary>
        /// Create a new instance of Configurator with provided data access layer.
        /// </summary>
        /// <param name="provider">A valid data access layer provider.</param>
        /// <exception cref="System.ArgumentNullException">Provider cannot be null.</exception>
        public Configurator(DalProvider provider)
        {
            // Every other member relies on a non-null provider, so the check comes before the
            // context is built from it.
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            _provider = provider;
            _context = new Context(provider);
        }
        #endregion


        #region Properties

        /// <summary>
        /// Returns all the token attributes under token configuration.
        /// </summary>
        /// <value>A read only list of token attributes.</value>
        public static IList<string> TokenAttributes
        {
            get
            {
                // The list is built lazily on first access and the same instance is returned
                // afterwards, in this order.
                if (_tokenAttributes == null)
                {
                    _tokenAttributes = new List<string>();
                    _tokenAttributes.Add("Confidence");
                    _tokenAttributes.Add("StandardSpelling");
                    _tokenAttributes.Add("StandardAbbreviation");
                    _tokenAttributes.Add("PrimaryLanguage");
                    _tokenAttributes.Add("Event");
                }

                return _tokenAttributes;
            }
        }

        /// <summary>
        /// Gets the internal <see cref="Context"/> that contains all resources for standardization engine.
        /// </summary>
        /// <value>The internal <see cref="Context"/> that contains all resources for standardization engine.</value>
        public Context Context
        {
            get
            {
                return _context;
            }
        }

        /// <summary>
        /// Gets the <see cref="CountryBinding"/> for the configured engine.
        /// </summary>
        /// <value>The <see cref="CountryBinding"/> for the configured engine.</value>
        public CountryBinding CountryBinding
        {
            get
            {
                return _context.CountryBinding;
            }
        }

        /// <summary>
        /// Gets the <see cref="GlobalConfiguration"/> for the configured engine.
        /// </summary>
        /// <value>The <see cref="GlobalConfiguration"/> for the configured engine.</value>
        public GlobalConfiguration GlobalConfiguration
        {
            get
            {
                return _context.GlobalConfiguration;
            }
        }

        /// <summary>
        /// Gets the country resouce.
        /// </summary>
        /// <value>The country resource</value>
        public CountryResource Countries
        {
            get 
            {
                return _provider.CountryResource;
            }
        }

        /// <summary>
        /// Gets the list of countries that do not have a configuration yet.
        /// </summary>
        /// <value>The list of countries that do not have a configuration yet.</value>
        public ReadOnlyCollection<CountryDetail> CountriesAvailable
        {
            get
            {
                ReadOnlyCollection<CountryDetail> countries = _provider.CountryResource.CountryDetails;
                IEnumerable<string> countryName = from e in countries select e.Iso3;
                IEnumerable<string> excludedCountry = from e in _context.CountryBinding.AllCountries select e.Name;
                // ISO3 codes, the names of the binding nodes, are compared with set difference,
                // and the loop below then keeps the provider's own order. Example: details A, B, C
                // with B already bound gives A, C.
                string[] availableCountry = countryName.Except(excludedCountry).ToArray();
                List<CountryDetail> c = new List<CountryDetail>();

                // Codes are matched rather than details so that an entry is filtered by code
                // alone. A code listed twice in the details is kept twice.
                foreach (CountryDetail e in countries)
                {
                    if (availableCountry.Contains(e.Iso3))
                    {
                        c.Add(e);
                    }
                }

                return c.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the <see cref="UserKnowledge"/> for the configured engine.
        /// </summary>
        /// <value>The <see cref="UserKnowledge"/> for the configured engine.</value>
        public UserKnowledge UserKnowledge
        {
            get
            {
                return _context.UserKnowledge;
            }
        }



        /// <summary>
        /// Gets the <see cref="DescriptiveEventGroup"/> for the configured engine.
        /// </summary>
        /// <value>The <see cref="DescriptiveEventGroup"/> for the configured engine.</value>
        public DescriptiveEventGroup DescriptiveEventGroup
        {
            get
            {
                return _context.DescriptiveEventGroup;
            }
        }

        /// <summary>
        /// Gets the available global token definitions.
        /// </summary>
        /// <value>The available global token definitions.</value>
        public ReadOnlyDictionary<string, TokenDefinition> GlobalEffectiveTokenDefinition
        {
            get
            {
                // A new EffectiveConfiguration is built from the current global configuration on
                // every read. It therefore reflects changes made since the last read, and each
                // read repeats that work. The same applies to the getters below.
                return new EffectiveConfiguration(_context.GlobalConfiguration).TokenDefinitions;
            }
        }

        /// <summary>
        /// Gets the available global line classifications.
        /// </summary>
        /// <value>The available global line classifications.</value>
        public ReadOnlyDictionary<string, LineClassification> GlobalEffectiveLineClassification
        {
            get
            {
                return new EffectiveConfiguration(_context.GlobalConfiguration).LineClassifications;
            }
        }

        /// <summary>
        /// Gets the global effective <see cref="PatternDefinitionContainer"/>.
        /// </summary>
        /// <value>The global effective <see cref="PatternDefinitionContainer"/>.</value>
        public PatternDefinitionContainer GlobalEffectivePatternDefinitionContainer
        {
            get
            {
                return new EffectiveConfiguration(_context.GlobalConfiguration).PatternDefinitionContainer;
            }
        }

        /// <summary>
        /// Gets the global effective <see cref="TokenContextRuleContainer"/>. 
        /// </summary>
        /// <value>The global effective <see cref="TokenContextRuleContainer"/>.</value>
        public TokenContextRuleContainer GlobalEffectiveTokenContextRuleContainer
        {
            get
            {
                return new EffectiveConfiguration(_context.GlobalConfiguration).TokenContextRuleContainer;
            }
        }

        /// <summary>
        /// Gets the global effective <see cref="InitialLineContextContainer"/>.
        /// </summary>
        /// <value>The global effective <see cref="InitialLineContextContainer"/>.</value>
        public InitialLineContextContainer GlobalEffectiveInitialLineContextContainer
        {
            get
            {
                return new EffectiveConfiguration(_context.GlobalConfiguration).InitialLineContextContainer;
            }
        }

        /// <summary>
        /// Gets the global effective <see cref="ManipulationContainer"/>.
        /// </summary>
        /// <value>The global effective <see cref="ManipulationContainer"/>.</value>
        public ManipulationContainer GlobalEffectiveGenericManipulationContainer
        {
            get
            {
                return new EffectiveConfiguration(_context.GlobalConfiguration).GenericManipulationContainer;
            }
        }

        /// <summary>
        /// Gets the global effective Organisation <see cref="TransformationContainer"/>.
        /// </summary>
        /// <value>The global effective Organisation <see cref="TransformationContainer"/>.</value>
        public TransformationContainer GlobalEffectiveOrganisationTransformationContainer
        {
            get
            {
                return new EffectiveConfiguration(_context.GlobalConfiguration).OrganisationTransformationContainer;
            }
        }

        /// <summary>
        /// Gets the global effective Name <see cref="TransformationContainer"/>.
        /// </summary>
        /// <value>The global effective Name <see cref="TransformationContainer"/>.</value>
        public TransformationContainer GlobalEffectiveNameTransformationContainer
        {
            get
            {
                return new EffectiveConfiguration(_context.GlobalConfiguration).NameTransformationContainer;
            }
        }

        /// <summary>
        /// Gets the global effective Name <see cref="ManipulationContainer"/>.
        /// </summary>
        /// <value>The global effective Name <see cref="ManipulationContainer"/>.</value>
        public ManipulationContainer GlobalEffectiveNameManipulationContainer
        {
            get
            {
                return new EffectiveConfiguration(_context.GlobalConfiguration).NameManipulationContainer;
            }
        }

        /// <summary>
        /// Gets the global effective PremiseAndStreet <see cref="TransformationContainer"/>.
        /// </summary>
        /// <value>The global effective PremiseAndStreet <see cref="TransformationContainer"/>.</value>
        public TransformationContainer GlobalEffectivePremiseAndStreetTransformationContainer
        {
            get
            {
                return new EffectiveConfiguration(_context.GlobalConfiguration).PremiseAndStreetTransformationContainer;
            }
        }

        /// <summary>
        /// Gets the global effective PremiseAndStreet <see cref="ManipulationContainer"/>.
        /// </summary>
        /// <value>The global effective PremiseAndStreet <see cref="ManipulationContainer"/>.</value>
        public ManipulationContainer GlobalEffectivePremiseAndStreetManipulationContainer
        {
            get
            {
                return new EffectiveConfiguration(_context.GlobalConfiguration).PremiseAndStreetManipulationContainer;
            }
        }

        /// <summary>
        /// Gets a list of global effective <see cref="LayoutFormat"/>.
        /// </summary>
        /// <value>A list of global effective <see cref="LayoutFormat"/>.</value>
        public ReadOnlyDictionary<string, LayoutFormat> GlobalEffectiveLayoutFormat
        {
            get
            {
                return new EffectiveConfiguration(_context.GlobalConfiguration).LayoutFormats;
            }
        }

        /// <summary>
        /// Gets the global effective default <see cref="LayoutFormat"/>.
        /// </summary>
        /// <value>The global effective default <see cref="LayoutFormat"/>.</value>
        public LayoutFormat GlobalEffectiveDefaultLayoutFormat
        {
            get
            {
                string defaultKey = _context.GlobalConfiguration.DefaultLayoutName;
                // Returns null when no default name is set or the name is not among the effective
                // layouts. Each read of GlobalEffectiveLayoutFormat builds a new
                // EffectiveConfiguration, so this getter builds it twice.
                if (string.IsNullOrEmpty(defaultKey) || !GlobalEffectiveLayoutFormat.ContainsKey(defaultKey))
                {
                    return null;
                }
                return GlobalEffectiveLayoutFormat[defaultKey];
            }
        }

        #endregion

        #region Methods

        #region Language

        /// <summary>
        /// Creates the specified <see cref="Language"/> with all required configurations.
        /// </summary>
        /// <param name="language">The <see cref="Language"/> to create.</param>
        /// <exception cref="System.ArgumentNullException">Language cannot be null.</exception>
        /// <exception cref="ValidationError">Language name cannot be empty</exception>
        /// <exception cref="ValidationError">Language name is invalid.</exception>
        /// <exception cref="ValidationError">Configuration configuration already defined.</exception>
        public void CreateLanguage(Language language)
        {
            if (language == null)
            {
                throw new ArgumentNullException("language");
            }

            // Validation
            LanguageValidator validator = new LanguageValidator(_context);
            // Both checks run before the context is touched, so a failed validation leaves the
            // configuration unchanged.
            validator.Validate(language);
            validator.ValidateLanguageNotExists(language.Name);

            // Create language configuration
            LanguageConfiguration config = new LanguageConfiguration(language.Name, _context.GlobalConfiguration, _context);

            // Update configuration context
            _context.GlobalConfiguration.AddConfiguration(config);
            // A new language is bound at the top level of the binding, with no parent node.
            _context.CountryBinding.AddCountryBindingNode(new CountryBindingNode(config.Key, null));

            // Update the database
            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    // The binding and the configuration are written in one transaction, so they
                    // are committed together or not at all.
                    _provider.SaveCountryBinding(_context.CountryBinding);
                    _provider.SaveLanguageConfiguration(config);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    // Rethrowing with a bare throw keeps the original stack trace for the caller.
                    throw;
                }
            }
        }

        #endregion

        #region Country

        /// <summary>
        /// Creates the specified <see cref="Country"/> with all required configurations.
        /// </summary>
        /// <param name="country">The <see cref="Country"/> to create.</param>
        /// <exception cref="System.ArgumentNullException">Country cannot be null.</exception>
        /// <exception cref="ValidationError">Country name cannot be empty.</exception>
        /// <exception cref="ValidationError">Country name is invalid.</exception>
        /// <exception cref="ValidationError">Configuration configuration already defined.</exception>
        public void CreateCountry(Country country)
        {
            if (country == null)
            {
                throw new ArgumentNullException("country");
            }
            // Validation
            CountryValidator validator = new CountryValidator(_context);
            validator.Validate(country);
            validator.ValidateCountryNotExists(country.Name);

            // Get effective configuration for EA checking
            CountryBindingNode bindingNode = null;
            Model.Configuration effectiveConfig = null;

            // A country with a language is placed under that language's configuration and binding
            // node. Without a language it goes directly under the global configuration.
            if (!string.IsNullOrEmpty(country.Language))
            {
                bindingNode = LoadLanguageBindingNode(country.Language);
                // The effective configuration is resolved from the binding node's path, so the
                // language must already be bound.
                effectiveConfig = _context.LoadConfiguration(bindingNode.GetPath());
            }
            else
            {
                effectiveConfig = _context.GlobalConfiguration;
            }

            // Create a country configuration
            CountryConfiguration configuration = new CountryConfiguration(country.Name, effectiveConfig, Context);
            configuration.AlternateLanguage = country.AlternateLanguage;

            // Add the configuration into the effective configuration
            effectiveConfig.AddConfiguration(configuration);

            // Update binding node.
            if (bindingNode == null)
            {
                _context.CountryBinding.AddCountryBindingNode(new CountryBindingNode(configuration.Key, null));
            }
            else
            {
                bindingNode.AddCountryBindingNode(new CountryBindingNode(configuration.Key, bindingNode));
            }
            // Update the database
            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveCountryBinding(_context.CountryBinding);
                    _provider.SaveCountryConfiguration(configuration);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Removes the specified <see cref="Country"/> from the list of available <see cref="Countries"/>.
        /// </summary>
        /// <param name="countryName">The country to remove.</param>
        public void RemoveCountry(string countryName)
        {
            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            // Validation
            CountryValidator validator = new CountryValidator(_context);
            validator.ValidateCountryExists(countryName);

            // (1) Removing country configuration from context
            CountryBindingNode bindingNode = LoadCountryBindingNode(countryName);
            CountryConfiguration configuration = LoadCountryConfiguration(bindingNode);

            // The configuration is detached from whichever parent holds it, global or language.
            configuration.Parent.RemoveConfiguration(configuration);
            // A null Parent marks a top-level node, which is held by the root binding rather than
            // by another node.
            if (bindingNode.Parent == null)
            {
                _context.CountryBinding.RemoveCountryBindingNode(bindingNode);
            }
            else
            {
                bindingNode.Parent.RemoveCountryBindingNode(bindingNode);
            }

            // Update database
            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveCountryBinding(_context.CountryBinding);
                    _provider.RemoveCountryConfiguration(configuration.Name);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        #endregion

        #region Country & Language

        /// <summary>
        /// Removes the specified <see cref="Language"/> from the list of available languages.
        /// </summary>
        /// <param name="languageName">The language to remove.</param>
        public void RemoveLanguage(string languageName)
        {
            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            // Validation
            LanguageValidator validator = new LanguageValidator(_context);
            validator.ValidateLanguageExists(languageName);


            // (1) Removing language configuration from context
            CountryBindingNode bindingNode = LoadLanguageBindingNode(languageName);
            LanguageConfiguration configuration = LoadLanguageConfiguration(bindingNode);

            // Languages are always direct children of the global configuration, so removal goes
            // there.
            _context.GlobalConfiguration.RemoveConfiguration(configuration);
            if (bindingNode.Parent == null)
            {
                _context.CountryBinding.RemoveCountryBindingNode(bindingNode);
            }
            else
            {
                bindingNode.Parent.RemoveCountryBindingNode(bindingNode);
            }

            // (2) Update the database
            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveCountryBinding(_context.CountryBinding);
                    _provider.RemoveLanguageConfiguration(configuration.Name);
                    // The language node is already detached in memory before the binding is saved.
                    // RemoveDescendents then removes the stored entries of the countries that were
                    // under it, in the same transaction.
                    _provider.RemoveDescendents(bindingNode);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Moves the specified country to belong to the specified language.
        /// </summary>
        /// <param name="countryName">The country to move.</param>
        /// <param name="languageName">The language that the country will belong to.</param>
        public void MoveCountryToLanguage(string countryName, string languageName)
        {
            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }
            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            CountryBindingNode countryBindingNode = LoadCountryBindingNode(countryName);
            CountryBindingNode languageBindingNode = LoadLanguageBindingNode(languageName);

            // A null Parent means the country currently sits directly under the global
            // configuration.
            if (countryBindingNode.Parent == null)
            {
                MoveCountryFromGlobalToLanguage(countryName, languageBindingNode);
            }
            else
            {
                MoveCountryFromLanguageToLanguage(countryName, countryBindingNode.Parent, languageBindingNode);
            }
        }

        /// <summary>
        /// Moves the specified country to the global configuration.
        /// </summary>
        /// <param name="countryName">The country to move.</param>
        public void MoveCountryToGlobal(string countryName)
        {
            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            CountryBindingNode countryBindingNode = LoadCountryBindingNode(countryName);
            // A country already at the top level is left alone and nothing is written to the
            // store.
            if (countryBindingNode.Parent == null)
            {
                Log.Debug("Country already belongs to the global configuration.");
                return;
            }
            CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryBindingNode);

            // The country is detached from its old language before being added to global, so it is
            // never held by two parents.
            countryConfiguration.Parent.RemoveConfiguration(countryConfiguration);
            _context.GlobalConfiguration.AddConfiguration(countryConfiguration);
            // The binding node is moved the same way: it is detached from the language node and
            // then added at the root.
            countryBindingNode.Parent.RemoveCountryBindingNode(countryBindingNode);
            _context.CountryBinding.AddCountryBindingNode(countryBindingNode);

            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveCountryBinding(_context.CountryBinding);

                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Rename the alternate language of the specified country.
        /// </summary>
        /// <param name="countryName">The country code.</param>
        /// <param name="newAltLanguageName">The new alternate language.</param>
        public void RenameAlternateLanguage(string countryName, string newAltLanguageName)
        {
            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }
            // Only null is rejected, so an empty string is accepted as a new alternate language.
            if (newAltLanguageName == null)
            {
                throw new ArgumentNullException("newAltLanguageName");
            }

            // Validation
            Country country = new Country(countryName);
            country.AlternateLanguage = newAltLanguageName;
            CountryValidator validator = new CountryValidator(_context);
            validator.Validate(country);

            CountryConfiguration c = LoadCountryConfiguration(countryName);
            c.AlternateLanguage = newAltLanguageName;

            // Update the database
            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveCountryConfiguration(c);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Renames the specified language found in the configuration.
        /// </summary>
        /// <param name="oldLanguageName">The language to be renamed.</param>
        /// <param name="newLanguageName">The new language.</param>
        public void RenameLanguage(string oldLanguageName, string newLanguageName)
        {
            if (oldLanguageName == null)
            {
                throw new ArgumentNullException("oldLanguageName");
            }
            if (newLanguageName == null)
            {
                throw new ArgumentNullException("newLanguageName");
            }
            // The comparison is ordinal, so a change in letter case alone still counts as a
            // rename.
            if (oldLanguageName.Equals(newLanguageName, StringComparison.Ordinal))
            {
                Log.Debug("Previous and new language is the same.");
                return;
            }

            // Validation
            LanguageValidator validator = new LanguageValidator(_context);
            Language language = new Language(newLanguageName);
            validator.Validate(language);
            // The new name must not already be in use, or two languages would share one key.
            new LanguageValidator(_context).ValidateLanguageNotExists(newLanguageName);

            CountryBindingNode bindingNode = LoadLanguageBindingNode(oldLanguageName);
            LanguageConfiguration configuration = LoadLanguageConfiguration(bindingNode);
            Model.Configuration parent = configuration.Parent;

            // (1) Rename the configuration
            parent.RemoveConfiguration(configuration);
            configuration.Name = newLanguageName;
            parent.AddConfiguration(configuration);

            // (2) Update the country binding
            if (bindingNode.Parent == null)
            {
                // The node is removed before its key changes and re-added with the key built from
                // the new name. It keeps its children and its position, at the root or under its
                // parent.
                _context.CountryBinding.RemoveCountryBindingNode(bindingNode);
                bindingNode.Key = ConfigurationKey.CreateKeyForLanguage(newLanguageName);
                _context.CountryBinding.AddCountryBindingNode(bindingNode);
            }
            else
            {
                bindingNode.Parent.RemoveCountryBindingNode(bindingNode);
                bindingNode.Key = ConfigurationKey.CreateKeyForLanguage(newLanguageName);
                bindingNode.Parent.AddCountryBindingNode(bindingNode);
            }

            // (3) Update the database
            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveCountryBinding(_context.CountryBinding);        
                    // The configuration under its new name is saved before the old name's record
                    // is removed. Both steps share the transaction, so neither name is lost on
                    // failure.
                    _provider.SaveLanguageConfiguration(configuration);

                    // The language's token lookups, if it has any, go over to the new name
                    // before the old name's folder is removed with them.
                    IDictionary<string, IEnumerable<TokenLookup>> tokenLookups = null;
                    try
                    {
                        tokenLookups = _provider.LoadTokenLookupsForLanguage(oldLanguageName);
                    }
                    catch (IOException)
                    {
                        Log.Debug("The language has no token lookups of its own.");
                    }
                    if (tokenLookups != null)
                    {
                        _provider.SaveTokenLookupsForLanguage(newLanguageName, tokenLookups);
                    }

                    _provider.RemoveLanguageConfiguration(oldLanguageName);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        #endregion

        #endregion

        #region Get Configuration for Language and Country

        /// <summary>
        /// Gets the specified country configuration.
        /// </summary>
        /// <param name="countryName">The country name.</param>
        /// <returns>The configuration for the specified country name.</returns>
        public CountryConfiguration GetCountryConfiguration(string countryName)
        {
            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }
            return this.LoadCountryConfiguration(countryName);
        }

        /// <summary>
        /// Gets the specified language configuration.
        /// </summary>
        /// <param name="languageName">The language name.</param>
        /// <returns>The configuration for the specified language name.</returns>
        public LanguageConfiguration GetLanguageConfiguration(string languageName)
        {
            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }
            return this.LoadLanguageConfiguration(languageName);
        }

        /// <summary>
        /// Determines whether the country configuration for the specified country is available.
        /// </summary>
        /// <param name="countryCode">The country code.</param>
        /// <returns><c>True</c> if configuration for the specified country is available; Otherwise <c>False</c>.</returns>
        public bool IsCountryConfigurationAvailable(string countryCode)
        {
            // A country counts as configured when its key is present anywhere in the binding, at
            // the top level or under a language.
            return _context.CountryBinding.Find(ConfigurationKey.CreateKeyForCountry(countryCode)) != null;
        }

        #endregion

        #region Token Definition

        /// <summary>
        /// Adds the specified <see cref="TokenDefinition"/> to the configuration of the specified country name.
        /// </summary>
        /// <param name="countryName">the country name to add the token definition.</param>
        /// <param name="tokenDefinition">The token definition to add.</param>
        /// <exception cref="System.ArgumentException">Country name is null or empty.</exception>
        /// <exception cref="System.ArgumentNullException">Token definition cannot be null.</exception>
        public void AddTokenDefinitionForCountry(string countryName, TokenDefinition tokenDefinition)
        {
            if (tokenDefinition == null)
            {
                throw new ArgumentNullException("tokenDefinition");
            }

            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            // The token definition is validated before the country lookup, so an invalid
            // definition is reported even for an unknown country.
            new TokenDefinitionValidator(Context).Validate(tokenDefinition);

            // Check for existence of the country
            CountryValidator validator = new CountryValidator(_context);
            validator.ValidateCountryExists(countryName);

            // The configuration is changed in memory first, and only the store write is inside the
            // transaction.
            CountryConfiguration config = LoadCountryConfiguration(countryName);
            // Add the token definition and update the database accordingly
            config.AddTokenDefinition(tokenDefinition);

            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveCountryConfiguration(config);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds the specified <see cref="TokenDefinition"/> to the configuration of the specified language name.
        /// </summary>
        /// <param name="languageName">the language name to add the token definition.</param>
        /// <param name="tokenDefinition">The token definition to add.</param>
        /// <exception cref="System.ArgumentException">Language name is null or empty.</exception>
        /// <exception cref="System.ArgumentNullException">Token definition cannot be null.</exception>
        public void AddTokenDefinitionForLanguage(string languageName, TokenDefinition tokenDefinition)
        {
            if (tokenDefinition == null)
            {
                throw new ArgumentNullException("tokenDefinition");
            }

            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            new TokenDefinitionValidator(Context).Validate(tokenDefinition);
            
            // Check for existence of the language
            LanguageValidator langValidator = new LanguageValidator(_context);
            langValidator.ValidateLanguageExists(languageName);

            LanguageConfiguration config = LoadLanguageConfiguration(languageName);
            // Add the token definition and update the database accordingly
            config.AddTokenDefinition(tokenDefinition);

            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveLanguageConfiguration(config);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Updates the specified <see cref="TokenDefinition"/> to the configuration of the specified country name.
        /// </summary>
        /// <param name="countryName">The country name to update the token definition.</param>
        /// <param name="tokenDefinition">The token definition to update.</param>
        /// <exception cref="System.ArgumentException">Country name is null or empty.</exception>
        /// <exception cref="System.ArgumentNullException">Token definition cannot be null.</exception>
        public void UpdateTokenDefinitionForCountry(string countryName, TokenDefinition tokenDefinition)
        {
            if (tokenDefinition == null)
            {
                throw new ArgumentNullException("tokenDefinition");
            }

            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            new TokenDefinitionValidator(Context).Validate(tokenDefinition);
            
            // Check for existence of the country
            CountryValidator validator = new CountryValidator(_context);
            validator.ValidateCountryExists(countryName);

            CountryConfiguration config = LoadCountryConfiguration(countryName);
            // Update the token definition and update the database accordingly
            config.UpdateTokenDefinition(tokenDefinition);

            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveCountryConfiguration(config);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Updates the specified <see cref="TokenDefinition"/> to the configuration of the specified language name.
        /// </summary>
        /// <param name="languageName">The language name to update the token definition.</param>
        /// <param name="tokenDefinition">The token definition to update.</param>
        /// <exception cref="System.ArgumentException">Language name is null or empty.</exception>
        /// <exception cref="System.ArgumentNullException">Token definition cannot be null.</exception>
        public void UpdateTokenDefinitionForLanguage(string languageName, TokenDefinition tokenDefinition)
        {
            if (tokenDefinition == null)
            {
                throw new ArgumentNullException("tokenDefinition");
            }

            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            new TokenDefinitionValidator(Context).Validate(tokenDefinition);
            
            // Check for existence of the language
            LanguageValidator langValidator = new LanguageValidator(_context);
            langValidator.ValidateLanguageExists(languageName);


            LanguageConfiguration config = LoadLanguageConfiguration(languageName);
            // Update the token definition and update the database accordingly
            config.UpdateTokenDefinition(tokenDefinition);
            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveLanguageConfiguration(config);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Removes the token definition based on the provided token name for a language.
        /// </summary>
        /// <param name="languageName">the name of the language to remove the token definition.</param>
        /// <param name="tokenName">Name of the token.</param>
        /// <exception cref="System.ArgumentException">Language name is null or empty.</exception>
        /// <exception cref="System.ArgumentNullException">Token name cannot be null.</exception>
        public void RemoveTokenDefinitionForLanguage(string languageName, string tokenName)
        {
            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            if (tokenName == null)
            {
                throw new ArgumentNullException("tokenName");
            }

            // Check for existence of the language
            LanguageValidator langValidator = new LanguageValidator(_context);
            langValidator.ValidateLanguageExists(languageName);


            LanguageConfiguration config = LoadLanguageConfiguration(languageName);
            // Removes the token definition and update the database accordingly
            config.RemoveTokenDefinition(tokenName);
            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveLanguageConfiguration(config);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Removes the token definition based on the provided token name for a country.
        /// </summary>
        /// <param name="countryName">the name of the country to remove the token definition.</param>
        /// <param name="tokenName">Name of the token.</param>
        /// <exception cref="System.ArgumentException">Country name is null or empty.</exception>
        /// <exception cref="System.ArgumentNullException">Token name cannot be null.</exception>
        public void RemoveTokenDefinitionForCountry(string countryName, string tokenName)
        {
            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            if (tokenName == null)
            {
                throw new ArgumentNullException("tokenName");
            }

            // Check for existence of the country
            CountryValidator validator = new CountryValidator(_context);
            validator.ValidateCountryExists(countryName);

            CountryConfiguration config = LoadCountryConfiguration(countryName);
            // Removes the token definition and update the database accordingly
            config.RemoveTokenDefinition(tokenName);
            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveCountryConfiguration(config);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Gets the collection of effective <see cref="TokenDefinition"/> for the specified country name.
        /// </summary>
        /// <param name="countryName">The country name.</param>
        /// <returns>A read only dictionary containing all the effective token definition for the specified country name.</returns>
        public ReadOnlyDictionary<string, TokenDefinition> GetEffectiveTokenDefinitionForCountry(string countryName)
        {
            // Effective values combine this country's configuration with what it inherits through
            // its parents.
            return new EffectiveConfiguration(LoadCountryConfiguration(countryName)).TokenDefinitions;
        }

        /// <summary>
        /// Gets the collection of effective <see cref="TokenDefinition"/> for the specified language name.
        /// </summary>
        /// <param name="languageName">The language name.</param>
        /// <returns>A read only dictionary containing all the effective token definition for the specified language name.</returns>
        public ReadOnlyDictionary<string, TokenDefinition> GetEffectiveTokenDefinitionForLanguage(string languageName)
        {
            return new EffectiveConfiguration(LoadLanguageConfiguration(languageName)).TokenDefinitions;
        }

        #endregion

        #region Line Classification

        /// <summary>
        /// Adds the specified <see cref="LineClassification"/> to the configuration of the specified country name.
        /// </summary>
        /// <param name="lineClassification">The line classification to add.</param>
        /// <param name="countryName">The country name to add the line classification.</param>
        /// <exception cref="System.ArgumentException">Country name is null or empty.</exception>
        /// <exception cref="System.ArgumentNullException">Line classification cannot be null.</exception>
        public void AddLineClassificationForCountry(LineClassification lineClassification, string countryName)
        {
            if (lineClassification == null)
            {
                throw new ArgumentNullException("lineClassification");
            }

            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            new LineClassificationValidator(Context).Validate(lineClassification);
            
            // Check for existence of the country
            CountryValidator countryValidator = new CountryValidator(_context);
            countryValidator.ValidateCountryExists(countryName);

            CountryConfiguration config = this.LoadCountryConfiguration(countryName);
            // Add the line classification and update the database accordingly
            config.AddLineClassification(lineClassification);

            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveCountryConfiguration(config);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds the specified <see cref="LineClassification"/> to the configuration of the specified language name.
        /// </summary>
        /// <param name="lineClassification">The line classification to add.</param>
        /// <param name="languageName">The language name to add the line classification.</param>
        /// <exception cref="System.ArgumentException">Language name is null or empty.</exception>
        /// <exception cref="System.ArgumentNullException">Line classification cannot be null.</exception>
        public void AddLineClassificationForLanguage(LineClassification lineClassification, string languageName)
        {
            if (lineClassification == null)
            {
                throw new ArgumentNullException("lineClassification");
            }

            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            new LineClassificationValidator(Context).Validate(lineClassification);
            
            // Check for existence of the language
            LanguageValidator langValidator = new LanguageValidator(_context);
            langValidator.ValidateLanguageExists(languageName);

            LanguageConfiguration config = LoadLanguageConfiguration(languageName);
            // Add the line classification and update the database accordingly
            config.AddLineClassification(lineClassification);
            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveLanguageConfiguration(config);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Removes the line classification based on the provided classification name for a country.
        /// </summary>
        /// <param name="countryName">the name of the country to remove the line classification.</param>
        /// <param name="classificationName">Name of the line classification.</param>
        /// <exception cref="System.ArgumentException">Country name is null or empty.</exception>
        /// <exception cref="System.ArgumentNullException">Classification name cannot be null.</exception>
        public void RemoveLineClassificationForCountry(string countryName, string classificationName)
        {
            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            if (classificationName == null)
            {
                throw new ArgumentNullException("classificationName");
            }

            CountryConfiguration config = LoadCountryConfiguration(countryName);
            // Removes the line classification and update the database accordingly
            config.RemoveLineClassification(classificationName);
            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveCountryConfiguration(config);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Removes the line classification based on the provided classification name for a language.
        /// </summary>
        /// <param name="languageName">the name of the language to remove the line classification.</param>
        /// <param name="classificationName">Name of the line classification.</param>
        /// <exception cref="System.ArgumentException">Language name is null or empty.</exception>
        /// <exception cref="System.ArgumentException">Classification name is null or empty.</exception>
        public void RemoveLineClassificationForLanguage(string languageName, string classificationName)
        {
            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            // Here an empty classification name is rejected, while the country variant rejects
            // only null.
            if (string.IsNullOrEmpty(classificationName))
            {
                throw new ArgumentException("Classification name is null or empty.", "classificationName");
            }


            LanguageConfiguration config = LoadLanguageConfiguration(languageName);
            // Removes the line classification and update the database accordingly
            config.RemoveLineClassification(classificationName);
            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveLanguageConfiguration(config);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Update the specified line classification from the global configuration.
        /// </summary>
        /// <param name="lineClassification">The <see cref="LineClassification"/> relevant to the global configuration.</param>
        /// <exception cref="System.ArgumentNullException">lineClassification cannot be null</exception>
        public void UpdateLineClassificationForGlobal(LineClassification lineClassification)
        {
            if (lineClassification == null)
            {
                throw new ArgumentNullException("lineClassification");
            }

            new LineClassificationValidator(Context).Validate(lineClassification);

            // The global configuration always exists, so no existence check precedes the update.
            GlobalConfiguration config = LoadGlobalConfiguration();
            // Update the line classification and update the database accordingly
            config.UpdateLineClassification(lineClassification);

            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveGlobalConfiguration(config);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }


        /// <summary>
        /// Update the specified line classification from the configuration of the specified country name.
        /// </summary>
        /// <param name="lineClassification">The line classification to update.</param>
        /// <param name="countryName">The country name to update the line classification.</param>
        /// <exception cref="System.ArgumentException">Country name is null or empty.</exception>
        /// <exception cref="System.ArgumentNullException">Line classification cannot be null.</exception>
        public void UpdateLineClassificationForCountry(LineClassification lineClassification, string countryName)
        {
            if (lineClassification == null)
            {
                throw new ArgumentNullException("lineClassification");
            }

            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            new LineClassificationValidator(Context).Validate(lineClassification);
            
            // Check for existence of the country
            CountryValidator countryValidator = new CountryValidator(_context);
            countryValidator.ValidateCountryExists(countryName);

            CountryConfiguration config = LoadCountryConfiguration(countryName);
            // Update the line classification and update the database accordingly
            config.UpdateLineClassification(lineClassification);

            using (ITransaction tx = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveCountryConfiguration(config);
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }
        #endregion

    }
}
