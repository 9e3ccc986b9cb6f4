using System;

namespace Synonor.Drademex.Standardize.Licensing
{
    /// <summary>
    /// Contains information regarding a license for a feature of the product.
    /// </summary>
    public class LicenseInfo
    {
        /// <summary>
        /// Gets the feature that the license is for.
        /// </summary>
        public string Feature { get; internal set; }

        /// <summary>
        /// Gets the customer reference the license is licensed to.
        /// </summary>
        public string CustomerRef { get; internal set; }

        /// <summary>
        /// Gets the expiry date of the license.
        /// </summary>
        public DateTime? ExpiryDate { get; internal set; }

        /// <summary>
        /// Gets the current type of the license i.e. development or just standard.
        /// </summary>
        public string LicenseType { get; internal set; }

        /// <summary>
        /// Whether this is a valid license or not. 
        /// </summary>
        public bool IsValid { get; internal set; }

        /// <summary>
        /// Gets the key used to decipher and populate the license information.
        /// </summary>
        public string LicenseKey { get; internal set; }

        /// <summary>
        /// Gets the primary token.
        /// </summary>
        public string PrimaryToken { get; internal set; }

        /// <summary>
        /// Gets the secondary token.
        /// </summary>
        public string SecondaryToken { get; internal set; }
    }
}
