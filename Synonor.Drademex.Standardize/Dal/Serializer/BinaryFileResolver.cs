namespace Synonor.Drademex.Standardize.Dal.Serializer {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Synonor.Drademex.Standardize.Model;

    /// <summary>
    /// Service to provide a composite routine to compose a valid file name and location from disk storage.
    /// </summary>
    internal class BinaryFileResolver {
        #region Constants

        /// <summary>
        /// The binary file extension.
        /// </summary>
        private const string BinaryFileExtension = ".bin";
        /// <summary>
        /// Placeholder segment in the unique-path templates; GetUniqueFilePathForType swaps it for
        /// the country or language name.
        /// </summary>
        private const string FolderName = "FolderName";
        private const string FolderNameLanguage = "Language";
        private const string FolderNameCountry = "Country";
        private const string GlobalConfigurationFile = "GlobalConfiguration" + BinaryFileExtension;
        private const string CountryResourceFile = "CountryResource" + BinaryFileExtension;
        private const string CountryBindingFile = "CountryBinding" + BinaryFileExtension;
        private const string UserKnowledgeFile = "UserKnowledge" + BinaryFileExtension;
        private const string UserKnowledgeDictionaryFile = "UserKnowledgeDictionary" + BinaryFileExtension;
        private const string LanguageConfigurationFile = "LanguageConfiguration" + BinaryFileExtension;
        private const string CountryConfigurationFile = "CountryConfiguration" + BinaryFileExtension;
        private const string EventDescriptionFile = "EventDescription" + BinaryFileExtension;
        private const string TokenLookupResourceFile = "TokenLookupResource" + BinaryFileExtension;
        private const string GazetteerLookupResourceFile = "GazetteerLookupResource" + BinaryFileExtension;
        private const string CountrySpottingResourceFile = "CountrySpottingResource" + BinaryFileExtension;

        #endregion

        #region Private Members
        /// <summary>
        /// The root path of the global configuration and resource.
        /// </summary>
        private string _globalRootPath;

        /// <summary>
        /// Dictionary of the file path for the singular available configurations and resources that is being supported.
        /// e.g. GlobalConfiguration.bin, UserKnowledge.bin
        /// </summary>
        private IDictionary<Type, string> _globalFilePaths;

        /// <summary>
        /// Dictionary of the file path for the multiple available configurations and resources that is being supported.
        /// e.g. CountryConfiguration.bin, LanguageConfiguration.bin
        /// </summary>
        private IDictionary<Type, string> _uniqueFilePaths;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryFileResolver"/> class with the specified functional paths.
        /// </summary>
        /// <param name="rootFolder">The root path where the configurations and resources will saved.</param>
        /// <exception cref="System.ArgumentException">The root <paramref name="rootFolder"/> is does not exist.</exception>
        internal BinaryFileResolver(string rootFolder) {
            // Only trailing backslashes are trimmed, so "D:\kb\" and "D:\kb" give the same root.
            rootFolder = rootFolder.TrimEnd(new char[] { '\\' });

            // The root has to exist already; subfolders below it are created on save by the
            // serializer.
            if (!Directory.Exists(rootFolder)) {
                throw new ArgumentException("Invalid root path.", rootFolder);
            }

            _globalRootPath = rootFolder;

            // Compute the global file type paths
            _globalFilePaths = new Dictionary<Type, string>();
            // Global entries are one file each, directly under the root. Lookup uses the exact
            // runtime type, so a subclass of a listed type is not found.
            _globalFilePaths.Add(typeof(GlobalConfiguration), Path.Combine(_globalRootPath, GlobalConfigurationFile));
            _globalFilePaths.Add(typeof(UserKnowledge), Path.Combine(_globalRootPath, UserKnowledgeFile));
            _globalFilePaths.Add(typeof(CountryBinding), Path.Combine(_globalRootPath, CountryBindingFile));
            _globalFilePaths.Add(typeof(CountryResource), Path.Combine(_globalRootPath, CountryResourceFile));
            _globalFilePaths.Add(typeof(DescriptiveEventGroup), Path.Combine(_globalRootPath, EventDescriptionFile));

            // Compute the unique file type paths
            _uniqueFilePaths = new Dictionary<Type, string>();
            // Template: root "D:\kb" gives "D:\kb\Country\FolderName\CountryConfiguration.bin",
            // which becomes "D:\kb\Country\France\CountryConfiguration.bin" for the name "France".
            _uniqueFilePaths.Add(typeof(CountryConfiguration), Path.Combine(_globalRootPath, FolderNameCountry, FolderName, CountryConfigurationFile));
            _uniqueFilePaths.Add(typeof(LanguageConfiguration), Path.Combine(_globalRootPath, FolderNameLanguage, FolderName, LanguageConfigurationFile));
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Gets the folder path, under the root folder, for the specified <paramref name="type"/> of the global configuration and resource.
        /// </summary>
        /// <param name="type">The type of the configuration or resource.</param>
        /// <returns>The file path for the specified <paramref name="type"/>.</returns>
        internal string GetGlobalFilePathForType(Type type) {
            // A type that is not listed throws instead of returning null.
            if (!_globalFilePaths.ContainsKey(type)) {
                throw new InvalidOperationException("Path for configuration or resource not found.");
            }

            return _globalFilePaths[type];
        }

        /// <summary>
        /// Gets the folder path, under the root folder, for the specified <paramref name="uniqueName"/> of the country and language configurations and resources.
        /// </summary>
        /// <param name="type">The type of the configuration.</param>
        /// <param name="uniqueName">The unique name of the country or language for the configuration.</param>
        /// <returns>The folder path for the specified <paramref name="type"/> and <paramref name="uniqueName"/>.</returns>
        internal string GetUniqueFilePathForType(Type type, string uniqueName) {
            // Only CountryConfiguration and LanguageConfiguration have templates; any other type
            // throws.
            if (!_uniqueFilePaths.ContainsKey(type)) {
                throw new InvalidOperationException("Path for configuration or resource not found.");
            }

            return _uniqueFilePaths[type].Replace(FolderName, uniqueName);
        }

        /// <summary>
        /// Constructs the language token lookup resource path for the specified <paramref name="languageName"/> name.
        /// </summary>
        /// <param name="languageName">The name of the language.</param>
        /// <returns>The path of the language token lookup resource.</returns>
        internal string ConstructTokenLookupPathForLanguage(string languageName) {
            // Shares the Language\<name> folder with LanguageConfiguration, so removing that
            // language's configuration folder also removes this file.
            return Path.Combine(this._globalRootPath, FolderNameLanguage, languageName, TokenLookupResourceFile);
        }

        /// <summary>
        /// Constructs the country token stream resource path for the specified <paramref name="countryName"/> name.
        /// </summary>
        /// <param name="countryName">The name of the country, which contains full qualified name.</param>
        /// <returns>The path of the country token stream resource.</returns>
        internal string ConstructTokenLookupPathForCountry(string countryName) {
            // Country\<name> holds the configuration, token lookup and gazetteer files together;
            // removing the country folder deletes all three.
            return Path.Combine(this._globalRootPath, FolderNameCountry, countryName, TokenLookupResourceFile);
        }

        /// <summary>
        /// Constructs the global token lookup resource path.
        /// </summary>
        /// <returns>The path of the global token lookup resource.</returns>
        internal string ConstructTokenLookupPathForGlobal() {
            // Same file name as the per-language and per-country lookups, but directly under the
            // root.
            return Path.Combine(this._globalRootPath, TokenLookupResourceFile);
        }

        /// <summary>
        /// Constructs the country spotting resource path.
        /// </summary>
        /// <returns>The path of the country spotting resource.</returns>
        internal string ConstructCountrySpottingLookupPath() {
            return Path.Combine(this._globalRootPath, CountrySpottingResourceFile);
        }

        /// <summary>
        /// Constructs the gazetteer resource path for the specified <paramref name="countryName"/> name.
        /// </summary>
        /// <param name="countryName">The name of the country, which contains full qualified name.</param>
        /// <returns>The path of the gazetteer stream resource.</returns>
        internal string ConstructGazetteerLookupPathForCountry(string countryName) {
            return Path.Combine(this._globalRootPath, FolderNameCountry, countryName, GazetteerLookupResourceFile);
        }
        #endregion
    }
}
