namespace Synonor.Drademex.Standardize.Dal.Serializer {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Security;
    using Synonor.Drademex.Standardize.Dal;
    using Synonor.Drademex.Standardize.Model;
    using log4net;

    /// <summary>
    /// Provides method to serialize and de-serialize an object to a specified binary file.
    /// </summary>
    internal class BinarySerializationHelper {
        #region Private Variables

        /// <summary>
        /// Logger for logging information
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(DalBinaryProvider));

        /// <summary>
        /// The metadata of the loaded data files, keyed by file path.
        /// </summary>
        private static Dictionary<string, DataFileMetadata> _metadataVersion = new Dictionary<string, DataFileMetadata>();

        /// <summary>
        /// The metadata to use when saving data files.
        /// </summary>
        private static DataFileMetadata _supportedMetaData = null;

        /// <summary>
        /// The shared instance.
        /// </summary>
        private static BinarySerializationHelper _binarySerializationHelper = null;

        /// <summary>
        /// The resolver of the file paths.
        /// </summary>
        private BinaryFileResolver _fileResolver;

        /// <summary>
        /// The file transaction, if any.
        /// </summary>
        private FileTransaction _transaction;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether the last loaded data file was created by an earlier minor version.
        /// </summary>
        public bool HasDataStructureChanged { get; private set; }

        /// <summary>
        /// Gets or sets the directory path where the configurations and resource will be saved.
        /// </summary>
        public string DirectoryPath { get; private set; }

        #endregion

        #region Public Static Method

        /// <summary>
        /// Gets the shared instance for the specified directory and transaction.
        /// </summary>
        /// <param name="directoryPath">The directory path where the configurations and resource will be saved.</param>
        /// <param name="transaction">The file transaction to use.</param>
        /// <returns>The shared instance.</returns>
        public static BinarySerializationHelper TryGetInstance(string directoryPath, FileTransaction transaction) {
            if (_binarySerializationHelper == null || !_binarySerializationHelper.DirectoryPath.Equals(directoryPath, StringComparison.OrdinalIgnoreCase)) {
                _binarySerializationHelper = new BinarySerializationHelper(directoryPath, transaction);
            } else if (_binarySerializationHelper._transaction == null || !_binarySerializationHelper._transaction.Equals(transaction)) {
                _binarySerializationHelper._transaction = transaction;
            }

            return _binarySerializationHelper;
        }
        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BinarySerializationHelper"/> class.
        /// </summary>
        /// <param name="directoryPath">The directory path where the configurations and resource will be saved.</param>
        /// <param name="transaction">The file transaction to use.</param>
        /// <param name="metaData">The metadata version to use when saving data files.</param>
        /// <exception cref="System.ArgumentException">
        /// The <paramref name="directoryPath"/> is null or <see cref="String.Empty"/>.
        /// </exception>
        public BinarySerializationHelper(string directoryPath, FileTransaction transaction, MetadataVersion metaData = null) {
            if (string.IsNullOrEmpty(directoryPath)) {
                throw new ArgumentException("Root directory path is null or empty.", "directoryPath");
            }

            this.DirectoryPath = directoryPath;
            _fileResolver = new BinaryFileResolver(this.DirectoryPath);

            _transaction = transaction;
            _supportedMetaData = metaData == null ? null : metaData.DataFileMetadata;
        }

        #endregion

        #region Public Method
        /// <summary>
        /// Serializes the global configuration to a binary file. 
        /// </summary>
        /// <param name="model">The object to serialize</param>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="model"/> is null.
        /// </exception>
        public void SaveConfiguration(object model) {
            if (model == null) {
                throw new ArgumentNullException("model", "Model to serialize is null.");
            }

            string filePath = _fileResolver.GetGlobalFilePathForType(model.GetType());
            this.ExecuteSerialization(model, filePath);
        }

        /// <summary>
        /// Serializes the attribute configuration to binarty file with specified name
        /// </summary>
        /// <param name="model">The object to serialize.</param>
        /// <param name="name">The name of the configuration.</param>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="model"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The <paramref name="name"/> is null or <see cref="String.Empty"/>.
        /// </exception>
        public void SaveConfigurationWithName(object model, string name) {
            if (model == null) {
                throw new ArgumentNullException("model", "Model to serialize is null.");
            }

            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentException("Name of the configuration is null or empty.", "name");
            }

            string filePath = _fileResolver.GetUniqueFilePathForType(model.GetType(), name);

            this.ExecuteSerialization(model, filePath);
        }

        /// <summary>
        /// Deserializes the binary file that corresponds to the specified type
        /// </summary>
        /// <typeparam name="T">The type of the targeted lookup object</typeparam>
        /// <returns>The lookup object</returns>
        public T GetConfiguration<T>() {
            string filePath = _fileResolver.GetGlobalFilePathForType(typeof(T));

            return this.LoadLookup<T>(filePath);
        }

        /// <summary>
        /// Deserializes the binary file that corresponds to the specified name
        /// </summary>
        /// <typeparam name="T">The type of the targeted lookup object</typeparam>
        /// <param name="name">The name of the configuration</param>
        /// <returns>The lookup object</returns>
        /// <exception cref="ArgumentException">
        /// The <paramref name="name"/> is null or <see cref="String.Empty"/>.
        /// </exception>
        public T GetConfigurationWithName<T>(string name) {
            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentException("Name of the configuration is null or empty.", "name");
            }

            string filePath = _fileResolver.GetUniqueFilePathForType(typeof(T), name);

            return this.LoadLookup<T>(filePath);
        }

        /// <summary>
        /// Remove the country configuration
        /// </summary>
        /// <param name="name">The country name</param>
        public void RemoveCountryConfiguration(string name) {
            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentException("Configuration name is null or empty.", "name");
            }

            string folderPath = Path.GetDirectoryName(this._fileResolver.GetUniqueFilePathForType(typeof(CountryConfiguration), name));

            if (!Directory.Exists(folderPath)) {
                throw new DirectoryNotFoundException("Configuration folder not found.");
            }

            if (this._transaction == null) {
                Directory.Delete(folderPath, true);
            } else {
                FileTransaction.DeleteDirectory(folderPath);
            }
        }

        /// <summary>
        /// Remove the language configuration
        /// </summary>
        /// <param name="name">The language name</param>
        public void RemoveLanguageConfiguration(string name) {
            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentException("Configuration name is null or empty.", "name");
            }

            string folderPath = Path.GetDirectoryName(this._fileResolver.GetUniqueFilePathForType(typeof(LanguageConfiguration), name));

            if (!Directory.Exists(folderPath)) {
                throw new DirectoryNotFoundException("Configuration folder not found.");
            }

            if (this._transaction == null) {
                Directory.Delete(folderPath, true);
            } else {
                FileTransaction.DeleteDirectory(folderPath);
            }
        }

        /// <summary>
        /// Loads the country spotting lookups.
        /// </summary>
        /// <returns>The country spotting lookups.</returns>
        public IDictionary<string, IEnumerable<CountryTokenLookup>> LoadCountrySpottingLookups() {
            string filePath = _fileResolver.ConstructCountrySpottingLookupPath();

            return this.LoadLookup<IDictionary<string, IEnumerable<CountryTokenLookup>>>(filePath);
        }

        /// <summary>
        /// Loads the token lookups of the specified language.
        /// </summary>
        /// <param name="languageName">The name of the language.</param>
        /// <returns>The token lookups.</returns>
        /// <exception cref="System.IO.IOException">The binary file does not exist.</exception>
        public IDictionary<string, IEnumerable<TokenLookup>> LoadTokenLookupsForLanguage(string languageName) {
            string filePath = _fileResolver.ConstructTokenLookupPathForLanguage(languageName);

            if (File.Exists(filePath)) {
                return this.LoadLookup<IDictionary<string, IEnumerable<TokenLookup>>>(filePath);
            } else {
                throw new IOException("Binary file does not exist");
            }
        }

        /// <summary>
        /// Loads the token lookups of the specified country.
        /// </summary>
        /// <param name="countryName">The name of the country.</param>
        /// <returns>The token lookups.</returns>
        /// <exception cref="System.IO.IOException">The binary file does not exist.</exception>
        public IDictionary<string, IEnumerable<TokenLookup>> LoadTokenLookupsForCountry(string countryName) {
            string filePath = _fileResolver.ConstructTokenLookupPathForCountry(countryName);

            if (File.Exists(filePath)) {
                return this.LoadLookup<IDictionary<string, IEnumerable<TokenLookup>>>(filePath);
            } else {
                throw new IOException("Binary file does not exist");
            }
        }

        /// <summary>
        /// Loads the global token lookups.
        /// </summary>
        /// <returns>The token lookups.</returns>
        /// <exception cref="System.IO.IOException">The binary file does not exist.</exception>
        public IDictionary<string, IEnumerable<TokenLookup>> LoadTokenLookupsForGlobal() {
            string filePath = _fileResolver.ConstructTokenLookupPathForGlobal();

            if (File.Exists(filePath)) {
                return this.LoadLookup<IDictionary<string, IEnumerable<TokenLookup>>>(filePath);
            } else {
                throw new IOException("Binary file does not exist");
            }
        }

        /// <summary>
        /// Loads the gazetteer lookups of the specified country.
        /// </summary>
        /// <param name="countryName">The name of the country.</param>
        /// <returns>The gazetteer lookups.</returns>
        /// <exception cref="System.ArgumentException">The <paramref name="countryName"/> is null or <see cref="String.Empty"/>.</exception>
        public IDictionary<string, IEnumerable<GazetteerLookup>> LoadGazetteerLookupsForCountry(string countryName) {
            if (string.IsNullOrEmpty(countryName)) {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            string filePath = _fileResolver.ConstructGazetteerLookupPathForCountry(countryName);

            return this.LoadLookup<IDictionary<string, IEnumerable<GazetteerLookup>>>(filePath);
        }

        /// <summary>
        /// Saves the country spotting lookups.
        /// </summary>
        /// <param name="resource">The lookups to save.</param>
        public void SaveCountrySpottingLookups(IDictionary<string, IEnumerable<CountryTokenLookup>> resource) {
            string filePath = _fileResolver.ConstructCountrySpottingLookupPath();

            this.ExecuteSerialization(resource, filePath);
        }

        /// <summary>
        /// Saves the token lookups of the specified country.
        /// </summary>
        /// <param name="countryName">The name of the country.</param>
        /// <param name="resource">The lookups to save.</param>
        public void SaveTokenLookupsForCountry(string countryName, IDictionary<string, IEnumerable<TokenLookup>> resource) {
            string filePath = _fileResolver.ConstructTokenLookupPathForCountry(countryName);

            this.ExecuteSerialization(resource, filePath);
        }

        /// <summary>
        /// Saves the token lookups of the specified language.
        /// </summary>
        /// <param name="languageName">The name of the language.</param>
        /// <param name="resource">The lookups to save.</param>
        public void SaveTokenLookupsForLanguage(string languageName, IDictionary<string, IEnumerable<TokenLookup>> resource) {
            string filePath = _fileResolver.ConstructTokenLookupPathForLanguage(languageName);

            this.ExecuteSerialization(resource, filePath);
        }

        /// <summary>
        /// Saves the global token lookups.
        /// </summary>
        /// <param name="resource">The lookups to save.</param>
        public void SaveTokenLookupsForGlobal(IDictionary<string, IEnumerable<TokenLookup>> resource) {
            string filePath = _fileResolver.ConstructTokenLookupPathForGlobal();

            this.ExecuteSerialization(resource, filePath);
        }

        /// <summary>
        /// Saves the gazetteer lookups of the specified country.
        /// </summary>
        /// <param name="countryName">The name of the country.</param>
        /// <param name="resource">The lookups to save.</param>
        /// <exception cref="System.ArgumentException">The <paramref name="countryName"/> is null or <see cref="String.Empty"/>.</exception>
        /// <exception cref="System.ArgumentNullException">The <paramref name="resource"/> is null.</exception>
        public void SaveGazetteerLookupsForCountry(string countryName, IDictionary<string, IEnumerable<GazetteerLookup>> resource) {
            if (resource == null) {
                throw new ArgumentNullException("resource", "Resource to serialize is null.");
            }

            if (string.IsNullOrEmpty(countryName)) {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            string filePath = _fileResolver.ConstructGazetteerLookupPathForCountry(countryName);

            this.ExecuteSerialization(resource, filePath);
        }

        /// <summary>
        /// Removes the gazetteer lookups of the specified country.
        /// </summary>
        /// <param name="countryName">The name of the country.</param>
        /// <exception cref="System.ArgumentException">The <paramref name="countryName"/> is null or <see cref="String.Empty"/>.</exception>
        public void RemoveGazetteerLookupsForCountry(string countryName) {
            if (string.IsNullOrEmpty(countryName)) {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            string filePath = _fileResolver.ConstructGazetteerLookupPathForCountry(countryName);

            if (File.Exists(filePath)) {
                if (this._transaction == null) {
                    File.Delete(filePath);
                } else {
                    FileTransaction.DeleteFile(filePath);
                }
            }
        }

        /// <summary>
        /// Determines whether the gazetteer lookups of the specified country exist.
        /// </summary>
        /// <param name="countryName">The name of the country.</param>
        /// <returns>True if the gazetteer lookups exist; otherwise, false.</returns>
        /// <exception cref="System.ArgumentException">The <paramref name="countryName"/> is null or <see cref="String.Empty"/>.</exception>
        public bool IsGazetteerLookupsForCountryExist(string countryName) {
            if (string.IsNullOrEmpty(countryName)) {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            return File.Exists(_fileResolver.ConstructGazetteerLookupPathForCountry(countryName));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Loads the binary file from the file system.
        /// </summary>
        /// <typeparam name="T">The type of the targeted object.</typeparam>
        /// <param name="filePath">The path of the file.</param>
        /// <returns>The object of type <typeparamref name="T"/></returns>
        private T LoadLookup<T>(string filePath) {
            try {
                BinaryDataFile dataFile = this.Deserialize<BinaryDataFile>(filePath);
                T data = dataFile.GetData<T>();

                this.HasDataStructureChanged = dataFile.HasMinorVersionIncrement;

                if (_metadataVersion.ContainsKey(filePath)) {
                    _metadataVersion[filePath] = dataFile.Metadata;
                } else {
                    _metadataVersion.Add(filePath, dataFile.Metadata);
                }

                return data;
            } catch (DataVersionException ex) {
                _log.Error(ex.Message + " [Knowledgebase Path]: " + Path.GetFullPath(filePath), ex);

                throw;
            }
        }

        /// <summary>
        /// Wraps the resource in a binary data file and saves it to the specified path.
        /// </summary>
        /// <param name="resource">The resource to save.</param>
        /// <param name="filePath">The path of the file.</param>
        private void ExecuteSerialization(object resource, string filePath) {
            DataFileMetadata currentMetaData = _supportedMetaData;

            if (_supportedMetaData == null) {
                if (_metadataVersion.ContainsKey(filePath)) {
                    _metadataVersion[filePath].UserDataVersion += 1;
                    currentMetaData = _metadataVersion[filePath];
                }
            }

            using (BinaryDataFile data = new BinaryDataFile(resource, currentMetaData)) {
                this.Serialize(filePath, data);

                if (_log.IsInfoEnabled) {
                    _log.Info("[Binary data version]: " + data.Metadata.ToString() + " [User version]: " + data.Metadata.UserDataVersion);
                }
            }
        }

        /// <summary>
        /// Serializes the specified object to a file.
        /// </summary>
        /// <param name="outputFilePath">The output file where the serialized binary data will be saved.</param>
        /// <param name="serializer">The object to be serialized.</param>
        /// <exception cref="SerializationException"></exception>
        private void Serialize(string outputFilePath, object serializer) {
            if (string.IsNullOrEmpty(outputFilePath)) {
                throw new ArgumentException("Output file path is null or empty.");
            }

            if (serializer == null) {
                throw new ArgumentNullException("serializer", "Serializer is null.");
            }

            string directory = Path.GetDirectoryName(outputFilePath);

            if (!Directory.Exists(directory)) {
                if (_transaction == null) {
                    Directory.CreateDirectory(directory);
                } else {
                    this._transaction.CreateDirectory(directory);
                }
            }
            
            try {
                if (this._transaction != null) {
                    outputFilePath = FileTransaction.UpsertFile(outputFilePath);
                }

                using (Stream stream = File.Open(outputFilePath, FileMode.Create)) {
                    BinaryFormatter serializerFormatter = new BinaryFormatter();
                    serializerFormatter.Serialize(stream, serializer);
                }
            } catch (Exception ex) {
                throw new SerializationException("Failed to serialize to file.", ex);
            }
        }

        /// <summary>
        /// Deserializes the binary file located at the specified file path.
        /// </summary>
        /// <typeparam name="T">The type of the serialized object.</typeparam>
        /// <param name="inputFilePath">The file where the binary data exists.</param>
        /// <returns>The deserialized object.</returns>
        /// <exception cref="DeserializationException"></exception>
        private T Deserialize<T>(string inputFilePath) {
            if (string.IsNullOrEmpty(inputFilePath)) {
                throw new System.ArgumentException("Input file path is null or empty.");
            }

            if (this._transaction != null) {
                inputFilePath = FileTransaction.ReadFile(inputFilePath);
            }

            if (!File.Exists(inputFilePath)) {
                throw new DeserializationException(string.Format(CultureInfo.InvariantCulture, "Configuration file '{0}' not found.", inputFilePath));
            }

            using (Stream stream = File.OpenRead(inputFilePath)) {
                BinaryFormatter serializerFormatter = new BinaryFormatter();

                try {
                    object data = serializerFormatter.Deserialize(stream);

                    if (data is T) {
                        return (T)data;
                    }

                    throw new DeserializationException(
                        string.Format(
                        CultureInfo.InvariantCulture,
                        "Fail to deserialize the binary file. Expected type:{0}, Actual type:{1}",
                        typeof(T).FullName,
                        data.GetType().FullName));

                } catch (ArgumentNullException ex) {
                    throw new DeserializationException("Fail to deserialize the binary file.", ex);
                } catch (SecurityException ex) {
                    throw new DeserializationException("Fail to deserialize the binary file.", ex);
                } catch (System.Runtime.Serialization.SerializationException ex) {
                    throw new DeserializationException("Fail to deserialize the binary file.", ex);
                }
            }
        }
        #endregion
    }
}
