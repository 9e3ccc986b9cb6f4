/*
 * Loads the licensing library and the license file from the directory of the executing assembly,
 * then starts the native licensing engine. It reads license entries by index until the engine
 * reports no more and builds one LicenseInfo per distinct license key. Entries whose primary token
 * is "PRO" and whose feature is the tag plus three characters are rewritten as product licenses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace Synonor.Drademex.Standardize.Licensing
{
    internal sealed class StandardizeLicense : NativeApiWrapper
    {
        #region Private Constant Field
        /// <summary>
        /// Global Data Quality (DRADEMEX) Standardize.
        /// </summary>
        public const string StandardizeProductLicense = "GDQSTAND";
        /// <summary>
        /// Month and day are unpadded to match the string built from the three integers, for
        /// example 2030, 3 and 7 give "2030-3-7".
        /// </summary>
        private const string DatePattern = @"yyyy-M-d";
        private const string StandardizeRidingLicense = "PRO";
        private const string LicenseIniFileName = "license.ini";
        private const string CustomLibraryName = "gdqliced.dll";
        /// <summary>
        /// This tag is twelve characters long, so a matching feature must be exactly fifteen
        /// characters.
        /// </summary>
        private const string StandardizeFeatureTag = "___GDQSTAND_";
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardizeLicense"/> class.
        /// </summary>
        public StandardizeLicense()
            : this(
                CreateRelativeFilePath(LicenseIniFileName),
                CreateRelativeFilePath(CustomLibraryName))
        {

        }
        /// <summary>
        /// The base constructor runs before these checks, so the library load is attempted first.
        /// </summary>
        internal StandardizeLicense(string licenseFileName, string libraryPath)
            : base(libraryPath, true)
        {
            if (string.IsNullOrEmpty(licenseFileName))
                throw new ArgumentNullException("licenseFileName");
            if (string.IsNullOrEmpty(libraryPath))
                throw new ArgumentNullException("libraryPath");

            // A missing license file throws before any native licensing call is made.
            if (!File.Exists(licenseFileName))
                throw new FileNotFoundException("File not found at: " + licenseFileName);

            // InitializeAPI must run before Startup. Any nonzero Startup result throws, and the
            // native code is included in the message.
            InitializeAPI();

            int result = Startup(licenseFileName);
            if (!result.Equals(0))
                throw new InvalidOperationException("Failed to startup native licensing component with error: " + result);
        }

        /// <summary>
        /// Retrieve a list of valid license which licensed for this SDK.
        /// </summary>
        /// <returns>A list of <see cref="LicenseInfo"/> object stored in this native component.</returns>
        public override IEnumerable<LicenseInfo> RetrieveLicenseInformation()
        {
            // The index is post-incremented in the GetInfo call, so the first request uses 0.
            int index = 0; // Start with zero - contract with the native code
            int result = 0;
            bool hasMore = true;

            Dictionary<string, LicenseInfo> licenses = new Dictionary<string, LicenseInfo>();

            // Each buffer's capacity is passed as the maximum length the native side may write.
            // The buffers are reused for every entry.
            var feature = new StringBuilder(32);
            var customerRef = new StringBuilder(32);
            var licenseType = new StringBuilder(32);
            var licenseKey = new StringBuilder(128);
            var primaryToken = new StringBuilder(32);
            var secondaryToken = new StringBuilder(32);

            while (hasMore)
            {
                // Clear resets the length but keeps the capacity, so each entry starts from empty
                // buffers.
                feature.Clear();
                customerRef.Clear();
                licenseType.Clear();
                licenseKey.Clear();
                primaryToken.Clear();
                secondaryToken.Clear();

                // These are reset for each entry. If the native call leaves them at zero, "0-0-0"
                // fails to parse and ExpiryDate stays unset.
                int expiryYear = 0;
                int expiryMonth = 0;
                int expiryDay = 0;
                int invalid = 0;

                result = GetInfo(
                    index++,
                    feature, feature.Capacity,
                    customerRef, customerRef.Capacity,
                    ref expiryYear, ref expiryMonth,
                    ref expiryDay, ref invalid,
                    licenseType, licenseType.Capacity,
                    licenseKey, licenseKey.Capacity,
                    primaryToken, primaryToken.Capacity,
                    secondaryToken, secondaryToken.Capacity);

                // For a repeated license key, only the first entry is kept and later ones are
                // skipped.
                if (result.Equals(LicenseApiConstants.Ok))
                {
                    var key = licenseKey.ToString();

                    if (!licenses.ContainsKey(key))
                    {
                        var info = new LicenseInfo
                        {
                            Feature = feature.ToString(),
                            CustomerRef = customerRef.ToString(),
                            LicenseType = licenseType.ToString(),
                            PrimaryToken = primaryToken.ToString(),
                            SecondaryToken = secondaryToken.ToString(),
                            IsValid = invalid.Equals(0),
                            LicenseKey = key
                        };

                        DateTime expiryDate;
                        if (DateTime.TryParseExact(
                                              expiryYear + "-" + expiryMonth + "-" + expiryDay,
                                              DatePattern,
                                              CultureInfo.InvariantCulture,
                                              DateTimeStyles.None,
                                              out expiryDate))
                        {
                            info.ExpiryDate = expiryDate;
                        }

                        // A match returns the same object, now modified, so both branches store it
                        // under its own license key.
                        var processedLicense = TryGetStandardizeLicense(info);

                        if (processedLicense == null)
                            licenses.Add(info.LicenseKey, info);
                        else
                            licenses.Add(processedLicense.LicenseKey, processedLicense);
                    }
                }
                else
                {
                    // If NotDefined comes back on the first call, the result is empty. Any code
                    // other than Ok or NotDefined throws.
                    if (result.Equals(LicenseApiConstants.NotDefined))
                    {
                        // No more licenses in this file, or the license file fails to load;
                        // exit the while loop.
                        break;
                    }
                    throw new InvalidOperationException("Processing license returns with VALVITO error: " + result + " please revise the license file.");
                }
            }
            return licenses.Values;
        }

        private static LicenseInfo TryGetStandardizeLicense(LicenseInfo licenseInfo)
        {
            // The comparison ignores case. A null primary token does not match, so the entry is
            // left unchanged.
            if (!StandardizeRidingLicense.Equals(licenseInfo.PrimaryToken, StringComparison.OrdinalIgnoreCase))
                return null;

            int riderLength = StandardizeFeatureTag.Length;

            // For example, "___GDQSTAND_ABC" has length 15 and starts with the tag, so Feature
            // becomes "ABC".
            if (licenseInfo.Feature.Length.Equals(riderLength + 3) &&
                licenseInfo.Feature.StartsWith(StandardizeFeatureTag, StringComparison.OrdinalIgnoreCase))
            {
                licenseInfo.Feature = licenseInfo.Feature.Substring(riderLength, 3);
                // The new token is the product constant, which LicenseManager compares against
                // when it filters licenses.
                licenseInfo.PrimaryToken = StandardizeProductLicense;
                return licenseInfo;
            }
            return null;
        }

        private static string CreateRelativeFilePath(string iniFileName)
        {
            if (string.IsNullOrEmpty(iniFileName))
                throw new ArgumentException("Invalid ini file name.", "iniFileName");

            // The file name is resolved against the folder holding the executing assembly, not the
            // current working directory.
            return Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                iniFileName);
        }
    }
}
