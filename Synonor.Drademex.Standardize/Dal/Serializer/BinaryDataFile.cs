namespace Synonor.Drademex.Standardize.Dal.Serializer {
    using System;
    using System.Globalization;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    /// <summary>
    /// Binary file content holding the encrypted data and its metadata.
    /// </summary>
    [Serializable]
    internal class BinaryDataFile : IDisposable {
        #region Private Variables

        /// <summary>
        /// The unencrypted data object.
        /// </summary>
        [NonSerialized]
        private object _data;

        /// <summary>
        /// Flag to set whether the instance has been disposed.
        /// </summary>
        [NonSerialized]
        private bool _disposed;

        /// <summary>
        /// Flag to set whether encryption is being supported or not.
        /// </summary>
        [NonSerialized]
        private bool _supportEncryption;

        /// <summary>
        /// The metadata that describes the serialized data.
        /// </summary>
        private DataFileMetadata _metadata;

        /// <summary>
        /// The encrypted serialized data.
        /// </summary>
        private byte[] _encryptedByte;

        /// <summary>
        /// The unencrypted serialized data stream.
        /// </summary>
        [NonSerialized]
        private MemoryStream _dataStream;

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryDataFile"/> class with the specified data and supported binary data version.
        /// </summary>
        /// <param name="data">The unencrypted data stream.</param>
        /// <param name="metaData">The metadata that describes the serialized data.</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="data"/> is null.</exception>
        public BinaryDataFile(object data, DataFileMetadata metaData = null) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }

            _metadata = metaData ?? SupportedMetadata;
            _metadata.DataType = data.GetType().ToString();

            using (MemoryStream dataStream = new MemoryStream()) {
                BinaryFormatter serializerFormatter = new BinaryFormatter();
                serializerFormatter.Serialize(dataStream, data);

                _encryptedByte = EncryptionManager.Encrypt(dataStream.ToArray());
                _data = data;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the metadata of the official binary distribution.
        /// </summary>
        public static DataFileMetadata SupportedMetadata {
            get {
                return MetadataVersionHelper.ExpectedDataFileMetadata;
            }
        }

        /// <summary>
        /// Gets the metadata that describes the serialized data.
        /// </summary>
        public DataFileMetadata Metadata {
            get {
                return _metadata;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the data was created by an earlier minor version.
        /// </summary>
        public bool HasMinorVersionIncrement { get; private set; }
        #endregion

        #region Public Method
        /// <summary>
        /// Gets the data object stored in the <see cref="BinaryDataFile"/> instance.
        /// </summary>
        /// <typeparam name="T">The type of the stored data object. If the type does not match, the operation will fail.</typeparam>
        /// <returns>The data object stored in the <see cref="BinaryDataFile"/> instance.</returns>
        /// <exception cref="DeserializationException">If the type of data object returned does not match the expected type.</exception>
        /// <exception cref="DataVersionException">The major version of the data differs from the supported version.</exception>
        public T GetData<T>() {
            if (_data != null && _data is T) {
                return (T)_data;
            }

            this.ValidateDataFile();

            object data = null;

            BinaryFormatter serializationFormatter = new BinaryFormatter();

            if (_supportEncryption && _encryptedByte != null) {
                using (MemoryStream dataStream = new MemoryStream(EncryptionManager.Decrypt(_encryptedByte))) {
                    data = serializationFormatter.Deserialize(dataStream);
                }
            } else {
                if (_dataStream != null) {
                    _dataStream.Position = 0;
                    data = serializationFormatter.Deserialize(_dataStream);
                }
            }

            if (data is T) {
                _data = data;
                return (T)data;
            }

            throw new DeserializationException(
                            string.Format(
                            CultureInfo.InvariantCulture,
                            "Binary data type is not as expected. Expected:{0} Loaded:{1}",
                            typeof(T).FullName,
                            data == null ? string.Empty : data.GetType().FullName));
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose() {
            if (_dataStream != null) {
                _dataStream.Dispose();
                _dataStream = null;
            }

            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">Flag that specifies whether to free, release, or reset unmanaged resources.</param>
        protected virtual void Dispose(bool disposing) {
            if (!this._disposed) {
                // Marks the instance as disposed.
                this._disposed = true;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Validate the binary data file, the structure has changed or not.
        /// </summary>
        private void ValidateDataFile() {
            Version officialBinaryVersion = SupportedMetadata.CreationAssemblyVersion;
            Version sourceBinaryVersion = this.Metadata.CreationAssemblyVersion;

            if (officialBinaryVersion.Major.Equals(sourceBinaryVersion.Major)) {
                this.HasMinorVersionIncrement = sourceBinaryVersion.Minor < officialBinaryVersion.Minor;
                this._supportEncryption = officialBinaryVersion.Minor > 3 || officialBinaryVersion.Major >= 4;
            } else {
                throw new DataVersionException(SupportedMetadata.CreationAssemblyVersion, this.Metadata.CreationAssemblyVersion,
                    DataVersionException.ConstructMessage(this.Metadata.ToString(), SupportedMetadata.ToString()));
            }
        }
        #endregion
    }
}
