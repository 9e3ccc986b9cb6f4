namespace Synonor.Drademex.Standardize.Dal.Serializer {
    using System;

    /// <summary>
    /// Metadata to the binary data file created.
    /// </summary>
    [Serializable]
    internal class DataFileMetadata {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataFileMetadata"/> class.
        /// </summary>
        /// <param name="assemblyVersion">The version of the assembly that created the data.</param>
        public DataFileMetadata(Version assemblyVersion) {
            // Stores its own copy of the version. Both data versions start at zero, and DataType
            // starts empty, never null.
            this._creationAssemblyVersion = assemblyVersion.Clone() as Version;
            this._officialDataVersion = 0;
            this._userDataVersion = 0;
            this._dataType = string.Empty;
        }

        /// <summary>
        /// Gets the version of the assembly that created the data.
        /// </summary>
        public Version CreationAssemblyVersion {
            get {
                return _creationAssemblyVersion;
            }
        }

        /// <summary>
        /// Gets or sets the official data version.
        /// </summary>
        public uint OfficialDataVersion {
            get {
                return _officialDataVersion;
            }
            set {
                _officialDataVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the user data version.
        /// </summary>
        public uint UserDataVersion {
            get {
                return _userDataVersion;
            }
            set {
                _userDataVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the type name of the data.
        /// </summary>
        public string DataType {
            get {
                return _dataType;
            }
            set {
                _dataType = value;
            }
        }

        /// <summary>
        /// Returns the creation assembly version as text.
        /// </summary>
        /// <returns>The creation assembly version.</returns>
        public override string ToString() {
            return this.CreationAssemblyVersion.ToString();
        }

        #region Private Members

        /// <summary>
        /// The class is binary-serialized, so renaming or retyping these private fields makes
        /// previously saved files unreadable.
        /// </summary>
        private Version _creationAssemblyVersion;

        private uint _officialDataVersion;

        private uint _userDataVersion;

        private string _dataType;

        #endregion
    }
}
