using System;
using System.Configuration.Provider;
using System.Collections.Generic;
using Synonor.Drademex.Standardize.Model;

namespace Synonor.Drademex.Standardize.Dal
{
    /// <summary>
    /// Data provider base class
    /// </summary>
    public abstract class DalProvider
    {
        #region PUBLIC METHODS

        /// <summary>
        /// Gets the country binding with country name
        /// </summary>
        /// <returns>Country binding</returns>
        public abstract CountryBinding CountryBinding { get; }

        /// <summary>
        /// Get the metadata for root directory
        /// </summary>
        public abstract CountryResource CountryResource { get; }
        
        /// <summary>
        /// Loads global configuration from database
        /// </summary>
        /// <returns>Global configuration</returns>
        public abstract GlobalConfiguration GlobalConfiguration { get; }
        
        /// <summary>
        /// Gets the descriptive event group
        /// </summary>
        public abstract DescriptiveEventGroup DescriptiveEventGroup { get; }
        
        /// <summary>
        /// Gets the user knowledge
        /// </summary>
        public abstract UserKnowledge UserKnowledge { get; }
        
        /// <summary>
        /// Gets the country configuration with country name
        /// </summary>
        /// <param name="countryName">Country name</param>
        /// <returns>Country configuration</returns>
        public abstract CountryConfiguration GetCountryConfiguration(String countryName);

        /// <summary>
        /// Gets the language configuration
        /// </summary>
        /// <param name="languageName">Language name</param>
        /// <returns>Language configuration</returns>
        public abstract LanguageConfiguration GetLanguageConfiguration(String languageName);

        /// <summary>
        /// Removes all configuration(country data) of a country.
        /// </summary>
        /// <param name="country">Country name</param>
        public abstract void RemoveCountryConfiguration(String country);

        /// <summary>
        /// Removes all configuration(language data) of a language
        /// </summary>
        /// <param name="language">Language name</param>
        public abstract void RemoveLanguageConfiguration(String language);
        
        /// <summary>
        /// Save country binding
        /// </summary>
        /// <param name="countryBinding">Country binding</param>
        public abstract void SaveCountryBinding(CountryBinding countryBinding);
        
        /// <summary>
        /// Save country configuration
        /// </summary>
        /// <param name="countryConfiguration">Country configuration</param>
        public abstract void SaveCountryConfiguration(CountryConfiguration countryConfiguration);
        
        /// <summary>
        /// Save global configuration
        /// </summary>
        /// <param name="globalConfiguration">Global configuration</param>
        public abstract void SaveGlobalConfiguration(GlobalConfiguration globalConfiguration);
        
        /// <summary>
        /// Save language model
        /// </summary>
        /// <param name="languageConfiguration">Language config</param>
        public abstract void SaveLanguageConfiguration(LanguageConfiguration languageConfiguration);

        /// <summary>
        /// Removes the children.
        /// </summary>
        /// <param name="bindingNode">The binding node.</param>
        public abstract void RemoveDescendents(CountryBindingNode bindingNode);
       
        /// <summary>
        /// Begin a transaction
        /// </summary>
        /// <returns>The transaction object</returns>
        public abstract ITransaction BeginTransaction();

        /// <summary>
        /// End a transaction
        /// </summary>
        /// <param name="transaction">The transaction object</param>
        public abstract void EndTransaction(ITransaction transaction);

        /// <summary>
        /// Saves the user knowledge
        /// </summary>
        /// <param name="userKnowledge">User knowledge</param>
        public abstract void SaveUserKnowledge(UserKnowledge userKnowledge);

        /// <summary>
        /// Saves the descriptive event group
        /// </summary>
        /// <param name="events">Descriptive event group</param>
        public abstract void SaveDescriptiveEventGroup(DescriptiveEventGroup events);

        /// <summary>
        /// Loads country spotting lookups
        /// </summary>
        /// <returns>All country lookups</returns>
        public abstract IDictionary<String, IEnumerable<CountryTokenLookup>> LoadCountrySpottingLookups();

        /// <summary>
        /// Loads the token lookups for a certain country
        /// </summary>
        /// <param name="countryName">The name of the country</param>
        /// <returns>All token lookups for a certain country</returns>
        public abstract IDictionary<String, IEnumerable<TokenLookup>> LoadTokenLookupsForCountry(string countryName);

        /// <summary>
        /// Loads the token lookups for a certain language
        /// </summary>
        /// <param name="languageName">The name of the language</param>
        /// <returns>All token lookups for a certain language</returns>
        public abstract IDictionary<String, IEnumerable<TokenLookup>> LoadTokenLookupsForLanguage(string languageName);

        /// <summary>
        /// Loads the token lookups for global examiners/dictionaries
        /// </summary>
        /// <returns>All token lookups for global examiners/dictionaries</returns>
        public abstract IDictionary<String, IEnumerable<TokenLookup>> LoadTokenLookupsForGlobal();

        /// <summary>
        /// Saves the token lookups for a certain country
        /// </summary>
        /// <param name="countryName">The name of the country to be saved</param>
        /// <param name="resource">The token lookups to be saved</param>
        public abstract void SaveTokenLookupsForCountry(string countryName, IDictionary<string, IEnumerable<TokenLookup>> resource);

        /// <summary>
        /// Saves the token lookups for a certain language
        /// </summary>
        /// <param name="languageName">The name of the language to be saved</param>
        /// <param name="resource">The token lookups to be saved</param>
        public abstract void SaveTokenLookupsForLanguage(string languageName, IDictionary<string, IEnumerable<TokenLookup>> resource);

        /// <summary>
        /// Saves the token lookups for global examiners/dictionaries
        /// </summary>
        /// <param name="resource">The token lookups to be saved</param>
        public abstract void SaveTokenLookupsForGlobal(IDictionary<string, IEnumerable<TokenLookup>> resource);

        /// <summary>
        /// Loads gazetteer lookups for a certain country from the database
        /// Usage notes: Not thread-safe 
        /// </summary>
        /// <param name="countryName">Country name</param>
        /// <returns>A list of all gazetteer lookups of a country</returns>
        public abstract IDictionary<string, IEnumerable<GazetteerLookup>> LoadGazetteerLookupsForCountry(string countryName);

        /// <summary>
        /// Save gazetteer lookups for a country
        /// </summary>
        /// <param name="countryName">The name of the country</param>
        /// <param name="gazetteerLookups">Gazetteer lookups</param>
        public abstract void SaveGazetteerLookupsForCountry(string countryName, IDictionary<String, IEnumerable<GazetteerLookup>> gazetteerLookups);

        /// <summary>
        /// Remove gazetteer lookups for a country
        /// </summary>
        /// <param name="countryName">The name of the country</param>
        public abstract void RemoveGazetteerLookupsForCountry(string countryName);

        /// <summary>
        /// Determines if a certain country has gazetteer lookup(s)
        /// </summary>
        /// <param name="countryName">The name of the country</param>
        /// <returns>True if there is at least one gazetteer lookup for a certain country</returns>
        public abstract bool IsGazetteerLookupsForCountryExist(string countryName);
        #endregion

        #region Non-public properties and methods

        /// <summary>
        /// The name of the driver
        /// </summary>
        public String Name
        {
            // Empty until Initialize is called.
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// The description of the driver
        /// </summary>
        public String Description
        {
            get
            {
                // Always returns the same fixed text whatever the subclass or the Name.
                return "DalBinaryProvider";
            }
        }

        /// <summary>
        /// Initializes a newly created
        /// </summary>
        /// <param name="name">The friendly name of the provider</param>
        public virtual void Initialize(String name)
        {
            // Subclasses overriding this must call the base method, or Name stays empty.
            _name = name;
        }
        #endregion
        #region PRIVATE MEMBERS
        /// <summary>
        /// The name of the driver
        /// </summary>
        private String _name = String.Empty;

        #endregion
    }
}
