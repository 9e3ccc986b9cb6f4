/*
 * Wraps a DataFileMetadata created from an assembly version and exposes its official and user data
 * versions as int properties, stored underneath as uint. The one-argument constructor starts both
 * versions at zero. Each setter refuses negative values before casting. The internal property
 * returns the same wrapped object, so both views share one state.
 */
using System;
using Synonor.Drademex.Standardize.Dal.Serializer;

namespace Synonor.Drademex.Standardize.Dal
{
    /// <summary>
    /// Standardize library metadata version information
    /// </summary>
    public class MetadataVersion
    {
        #region PUBLIC METHODS

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="assemblyVersion">Assembly version</param>
        public MetadataVersion(Version assemblyVersion) : this (assemblyVersion, 0, 0)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="assemblyVersion">Assembly version</param>
        /// <param name="officialDataVersion">Official data version</param>
        /// <param name="userDataVersion">User data version</param>
        public MetadataVersion(
            Version assemblyVersion,
            int officialDataVersion,
            int userDataVersion)
        {
            // The null check runs before DataFileMetadata is built, so no metadata object is
            // created for a null version.
            if (assemblyVersion == null)
            {
                throw new ArgumentNullException("assemblyVersion");
            }

            _dataFileMetadata = new DataFileMetadata(assemblyVersion);

            // These assignments go through the setters, so a negative argument such as -1 makes
            // the constructor throw ArgumentException.
            OfficialDataVersion = officialDataVersion;
            UserDataVersion = userDataVersion;
        }

        /// <summary>
        /// Gets or sets official data version
        /// </summary>
        public int OfficialDataVersion
        {
            get
            {
                return (int)_dataFileMetadata.OfficialDataVersion;
            }
            set
            {
                // Zero passes this check and only negatives are refused, so the uint cast below
                // never wraps.
                if (value < 0)
                {
                    throw new ArgumentException("OfficialDataVersion should be larger than 0");
                }
                _dataFileMetadata.OfficialDataVersion = (uint)value;
            }
        }

        /// <summary>
        /// Gets or sets user data version
        /// </summary>
        public int UserDataVersion
        {
            get
            {
                // Values stored through the setters lie between 0 and int.MaxValue, so casting
                // back returns them unchanged: 7 is stored as 7u and read as 7.
                return (int)_dataFileMetadata.UserDataVersion;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("UserDataVersion should be larger than 0");
                }
                _dataFileMetadata.UserDataVersion = (uint)value;
            }
        }

        /// <summary>
        /// Returns the wrapped instance itself, so internal callers read and change the same
        /// versions these properties show.
        /// </summary>
        internal DataFileMetadata DataFileMetadata
        {
            get
            {
                return _dataFileMetadata;
            }
        }

        #endregion

        #region PRIVATE MEMBERS

        private DataFileMetadata _dataFileMetadata;

        #endregion
    }
}
