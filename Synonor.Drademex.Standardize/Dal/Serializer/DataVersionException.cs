namespace Synonor.Drademex.Standardize.Dal.Serializer {
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;
    using Synonor.Drademex.Standardize.Model;

    /// <summary>
    /// Message to throw when an exception is thrown due to change in data structure.
    /// </summary>
    [Serializable]
    public class DataVersionException : StandardizeException {
        /// <summary>
        /// The data version that doesn't match the supported.
        /// </summary>
        private Version _dataVersion;

        /// <summary>
        /// The supported data version.
        /// </summary>
        private Version _supportedDataVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataVersionException"/> class.
        /// </summary>
        public DataVersionException() : base() {
            // Default constructor
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataVersionException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public DataVersionException(string message)
            : base(message) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataVersionException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public DataVersionException(string message, Exception innerException)
            : base(message, innerException) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataVersionException"/> class with a specified data version.
        /// </summary>
        /// <param name="dataVersion">The data version that doesn't match the supported.</param>
        /// <param name="supportedDataVersion">The supported data version.</param>
        /// <param name="message">The message that describes the error.</param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="dataVersion"/> if null.
        /// The <paramref name="supportedDataVersion"/> if null.
        /// </exception>
        public DataVersionException(Version dataVersion, Version supportedDataVersion, string message) 
            : base(message) {
            // The base constructor has already run; a null version throws here, so no exception
            // object is produced.
            if (dataVersion == null) {
                throw new ArgumentNullException("dataVersion");
            }

            if (supportedDataVersion == null) {
                throw new ArgumentNullException("supportedDataVersion");
            }

            this._dataVersion = dataVersion;
            this._supportedDataVersion = supportedDataVersion;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Exception"/> class with serialized data.
        /// </summary>
        /// <param name="info">The Info<see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="info"/> parameter is null. </exception>
        /// <exception cref="T:System.Runtime.Serialization.SerializationException">The class name is null or <see cref="P:System.Exception.HResult"/> is zero (0). </exception>
        protected DataVersionException(SerializationInfo info, StreamingContext context) 
            : base(info, context) {
        }

        #region Public Properties

        /// <summary>
        /// Gets the data version that doesn't match the supported.
        /// </summary>
        public Version DataVersion {
            // Null unless the version constructor was used; the message-only constructors leave
            // both versions unset.
            get {
                return _dataVersion;
            }
        }

        /// <summary>
        /// Gets the supported data version.
        /// </summary>
        public Version SupportedDataVersion {
            get {
                return _supportedDataVersion;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with information about the exception.
        /// </summary>
        /// <param name="info">The Info<see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="info">info</paramref> parameter is a null reference (Nothing in Visual Basic). </exception>
        /// <exception cref="T:System.Security.Permissions.SecurityPermission">The immediate caller does not have infrastructure permission. </exception>
        /// <permission cref="T:System.Security.Permissions.SecurityPermission">for serialization. Associated enumeration: <see cref="F:System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter"></see></permission>
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            if (info == null) {
                throw new ArgumentNullException("info");
            }

            // Stored under "DataVersion" and "SupportedDataVersion" before the base exception data
            // is added.
            info.AddValue("DataVersion", this.DataVersion);
            info.AddValue("SupportedDataVersion", this.SupportedDataVersion);

            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Constructs the message for Data Version exception.
        /// </summary>
        /// <param name="dataVersion">The data version.</param>
        /// <param name="supportedDataVersion">The supported data version.</param>
        /// <returns>The constructed message.</returns>
        internal static string ConstructMessage(string dataVersion, string supportedDataVersion) {
            // Both null and empty strings throw ArgumentNullException.
            if (string.IsNullOrEmpty(dataVersion)) {
                throw new ArgumentNullException("dataVersion");
            }

            if (string.IsNullOrEmpty(supportedDataVersion)) {
                throw new ArgumentNullException("supportedDataVersion");
            }

            return string.Format(CultureInfo.InvariantCulture, "The data version differs from the supported data version. Data version:{0}, Supported Data version:{1}",
                        dataVersion, supportedDataVersion);
        }
        #endregion
    }
}
