namespace Synonor.Drademex.Standardize.Dal {
    using Synonor.Drademex.Standardize.Dal.Serializer;

    /// <summary>
    /// Service to determine metadata version based on the to be executed context.
    /// </summary>
    internal class MetadataVersionHelper {
        /// <summary>
        /// Get data file metadata of the official binary distribution.
        /// </summary>
        public static DataFileMetadata ExpectedDataFileMetadata {
            get {
                // A new instance on every read, so callers may change its versions without
                // affecting later callers.
                return new DataFileMetadata(new System.Version("4.0.0.0")) {
                    OfficialDataVersion = 0,
                    UserDataVersion = 0
                };
            }
        }
    }
}
