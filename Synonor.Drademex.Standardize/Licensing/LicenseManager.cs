using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using log4net;

namespace Synonor.Drademex.Standardize.Licensing
{
    /// <summary>
    /// Specifies license key manager for this SDK package.
    /// </summary>
    internal class LicenseManager
    {
        #region Private Field
        /// <summary>
        /// Created by the public constructor as a StandardizeLicense, which loads the native
        /// library and starts the licence file before this class uses it.
        /// </summary>
        private NativeApiWrapper _licenseComponent;
        /// <summary>
        /// Holds a deferred LINQ query, so the product and validity filter runs again on every
        /// enumeration, over the sequence returned by the last UpdateLicenses call.
        /// </summary>
        private IEnumerable<LicenseInfo> _allLicenses;
        private readonly ILog _log = LogManager.GetLogger(typeof(LicenseManager));
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseManager"/> class.
        /// </summary>
        public LicenseManager()
            : this(new StandardizeLicense())
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseManager"/> class with native component.
        /// </summary>
        /// <param name="licenseComponent"><see cref="NativeApiWrapper"/> for license check event.</param>
        internal LicenseManager(NativeApiWrapper licenseComponent)
        {
            // A null component would only fail later inside UpdateLicenses, so it is rejected here
            // with the parameter name.
            if (licenseComponent == null)
                throw new ArgumentNullException("licenseComponent");
            _licenseComponent = licenseComponent;
            // Licences are read once at construction, so a manager is never left without a licence
            // list; call UpdateLicenses again to pick up keys added afterwards.
            UpdateLicenses();
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Retrieve a list of valid license which licensed for this SDK.
        /// </summary>
        /// <returns>A list of <see cref="LicenseInfo"/>.</returns>
        public IEnumerable<LicenseInfo> RetrieveStandardizeLicense()
        {
            // Builds a new list on each call, so removing expired licences never changes
            // _allLicenses.
            var standardizeLicense = new List<LicenseInfo>();
            foreach (var license in this._allLicenses)
            {
                // A licence without an expiry date never expires and is always kept.
                if (license.ExpiryDate.HasValue)
                {
                    // Compares against local time including the time of day. An expiry date parsed
                    // as 2025-3-1 is midnight, so the licence counts as expired from the first
                    // moment of that day.
                    if (DateTime.Now > license.ExpiryDate.Value)
                    {
                        Logging("Expired license: {0}, expiry date [{1}]", license.Feature, license.ExpiryDate.Value.ToString());
                        continue;
                    }
                }
                standardizeLicense.Add(license);
            }
            return standardizeLicense;
        }

        /// <summary>
        /// Keeps only licences the native component reports as valid whose primary token is this
        /// product's token. This includes "PRO" rider licences, which StandardizeLicense rewrites
        /// to that token.
        /// </summary>
        internal void UpdateLicenses()
        {
            var allLicenses = this._licenseComponent.RetrieveLicenseInformation();
            // The Equals call throws if a licence has a null PrimaryToken; the native reader
            // always fills it from a StringBuilder, so it is never null there.
            this._allLicenses = allLicenses.Where(
                lic => lic.PrimaryToken.Equals(StandardizeLicense.StandardizeProductLicense) && lic.IsValid
            );
            foreach (var license in this._allLicenses)
            {
                if (license.ExpiryDate.HasValue)
                {
                    Logging("License found: {0}, expiry date [{1}]", license.Feature, license.ExpiryDate.Value.ToString());
                }
                else
                {
                    Logging("License found: {0}", license.Feature);
                }
            }
        }
        #endregion

        #region Private Method

        /// <summary>
        /// Formatting is skipped unless debug logging is on, so the expiry dates are only turned
        /// into strings for output when debug is enabled.
        /// </summary>
        private void Logging(string format, params string[] message)
        {
            if (_log.IsDebugEnabled)
                _log.DebugFormat(CultureInfo.InvariantCulture, format, message);
        }
        #endregion
    }
}
