using Synonor.Valvito.Lib.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Synonor.Drademex.Standardize.Licensing
{
    internal abstract partial class NativeApiWrapper : NativeApi
    {
        #region Delegate method
        /// <summary>
        /// Initializes the license API. This function is called once at SDK level before any license functions.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void QALicInitFn();


        /// <summary>
        /// De-Initializes the license API. This function is called once at SDK level.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void QALicDeInitFn();


        /// <summary>
        /// Disables the license API provider, effectively removing all features from the library.
        /// Call this method to disable the provider if there is an error in the startup process.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void QALicDisableFn();


        /// <summary>
        /// Determines if the provider is disabled.
        /// </summary>
        /// <returns> 1 if the provider is disabled </returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int QALicIsDisabledFn();


        /// <summary>
        /// Initializes the license API with the path to the license file.
        /// Typically, you would call this function after the QALicInit and before any other license functions.
        /// </summary>
        /// <param name="licenseFile">The license file path and name</param>
        /// <returns>RetVal for error indications, RetVal = 0 -> Found and installed valid3 license file, for other values see constants</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int QALicStartupFn(string licenseFile);


        /// <summary>
        /// De-init the licensing module, releasing all resources
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void QALicShutdownFn();


        /// <summary>
        /// Adds a license key to a loaded license.
        /// </summary>
        /// <param name="licenseKey">The Xds-Xds-Xds-Xds-Csum format license key</param>
        /// <returns>Strictly QA_LIC_RESULT_NOT_DEFINED, QA_LIC_RESULT_OK or QA_LIC_RESULT_ERROR_DATA</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int QALicAddKeyFn(string licenseKey);


        /// <summary>
        /// Removes a license key from a loaded license.
        /// </summary>
        /// <param name="licenseKey">The Xds-Xds-Xds-Xds-Csum format license key</param>
        /// <returns>Strictly QA_LIC_RESULT_NOT_DEFINED, QA_LIC_RESULT_OK or QA_LIC_RESULT_ERROR_DATA</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int QALicRemoveKeyFn(string licenseKey);


        /// <summary>
        /// Retrieves detailed information about the feature name registered to a license key. This method is called in a iterative manner by
        /// incrementing the index to the next license key until the method returns a not defined value.
        /// </summary>
        /// <param name="index">Enumerator of the iteration count</param>
        /// <param name="feature">Empty StringBuilder object with capacity set according to the parameter featureLength</param>
        /// <param name="featureLength">Max length of the feature name based on the actual process buffer size</param>
        /// <param name="customerRef">Empty StringBuilder object with capacity set according to the parameter customerRefLength</param>
        /// <param name="customerRefLength">Max length of the customer reference name based on the actual process buffer size</param>
        /// <param name="expiryYear">The year of when the license will expire</param>
        /// <param name="expiryMonth">The month of when the license will expire</param>
        /// <param name="expiryDay">The day of when the license will expire</param>
        /// <param name="invalid">Return > 0 if the license has expired</param>
        /// <param name="type">Empty StringBuilder object with capacity set according to the parameter typeLength</param>
        /// <param name="typeLength">Max length of license type based on the actual process buffer size</param>
        /// <param name="licenseKey">Empty StringBuilder object with capacity set according to the parameter licenseKeyLength</param>
        /// <param name="licenseKeyLength">Max length of the license key based on the actual process buffer size</param>
        /// <param name="primaryToken">Empty StringBuilder object with capacity set according to the parameter primaryTokenLength</param>
        /// <param name="primaryTokenLength">Max length of the primary token based on the actual process buffer size</param>
        /// <param name="secondaryToken">Empty StringBuilder object with capacity set according to the parameter secondaryTokenLength</param>
        /// <param name="secondaryTokenLength">Max length of primary token based on the actual process buffer size</param>
        /// <returns>Strictly QA_LIC_RESULT_NOT_DEFINED, QA_LIC_RESULT_OK or QA_LIC_RESULT_OUT_OF_RANGE</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int QALicGetInfoFn(
            int index,
            StringBuilder feature,
            int featureLength,
            StringBuilder customerRef,
            int customerRefLength,
            ref int expiryYear,
            ref int expiryMonth,
            ref int expiryDay,
            ref int invalid,
            StringBuilder type,
            int typeLength,
            StringBuilder licenseKey,
            int licenseKeyLength,
            StringBuilder primaryToken,
            int primaryTokenLength,
            StringBuilder secondaryToken,
            int secondaryTokenLength);
        #endregion
    }

    internal abstract partial class NativeApiWrapper
    {
        #region Private Field
        /// <summary>
        /// Each field is bound to a native export in CreateFunctions. All of them are non-null
        /// after construction, otherwise the constructor throws.
        /// </summary>
        private QALicInitFn _licenseInitialize;
        private QALicDeInitFn _licenseDeInitialize;
        private QALicDisableFn _disableLicense;
        private QALicIsDisabledFn _isLicenseDisabled;
        private QALicStartupFn _licenseStartup;
        private QALicShutdownFn _licenseShutdown;
        private QALicAddKeyFn _addLicenseKey;
        private QALicRemoveKeyFn _removeLicenseKey;
        private QALicGetInfoFn _getLicenseInfo;
        /// <summary>
        /// Set once the native shutdown and de-initialise calls have run, so a second Dispose does
        /// not call into the library again.
        /// </summary>
        private bool _isDisposed = false;
        #endregion

        /// <summary>
        /// Retrieve a list of valid license which licensed for this SDK.
        /// </summary>
        /// <returns>A list of <see cref="LicenseInfo"/> object stored in this native component.</returns>
        public abstract IEnumerable<LicenseInfo> RetrieveLicenseInformation();
        #region Constructor
        /// <summary>
        /// CreateFunctions is expected to be called by the base class while loading the library.
        /// Initialize() then runs before any derived constructor body, so derived constructors can
        /// already use the native calls.
        /// </summary>
        public NativeApiWrapper(string libraryPath, bool allowMultipleLoads)
            : base(libraryPath, allowMultipleLoads)
        {
            Initialize();
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Determine if the license is being disabled in this component.
        /// </summary>
        public virtual bool IsDisabled
        {
            // The native call returns 1 when the provider is disabled; any other value, including
            // 2 or -1, is treated as enabled.
            get { return _isLicenseDisabled.Invoke().Equals(1); }
        }

        /// <summary>
        /// Initialize the components with license engine.
        /// </summary>
        public virtual void InitializeAPI()
        {
            // Must run once before Startup or any other licence call, as the native API requires.
            this._licenseInitialize.Invoke();
        }

        /// <summary>
        /// Dispose the components with license engine.
        /// </summary>
        public virtual void DeInitializeAPI()
        {
            // Counterpart of InitializeAPI. Dispose runs it after Shutdown, so the licence file is
            // released before the API is torn down.
            this._licenseDeInitialize.Invoke();
        }

        /// <summary>
        /// Disable the license to proceed with any operation after initiated.
        /// </summary>
        public virtual void Disable()
        {
            // Removes all features from the native provider. Meant for a failed startup sequence.
            this._disableLicense.Invoke();
        }

        /// <summary>
        /// Validate if required license is provided and start the license engine.
        /// </summary>
        /// <param name="licenseFilePath">The full path of the required license file.</param>
        /// <returns>The licensing result.</returns>
        public virtual int Startup(string licenseFilePath)
        {
            // An empty path is rejected here rather than passed to native code, where its effect
            // is not defined by this wrapper.
            if (string.IsNullOrEmpty(licenseFilePath))
                throw new ArgumentNullException("licenseFilePath");
            // Zero means a valid licence file was found and installed; StandardizeLicense treats
            // every other value as a startup failure.
            return _licenseStartup.Invoke(licenseFilePath);
        }

        /// <summary>
        /// Shutdown a started license engine.
        /// </summary>
        public virtual void Shutdown()
        {
            // Releases the licence file loaded by Startup.
            this._licenseShutdown.Invoke();
        }

        /// <summary>
        /// Add an additional license key to the existing license, only if Startup operation was successful.
        /// </summary>
        /// <param name="licenseKey">An active license string to be added.</param>
        /// <returns>The license registration result.</returns>
        public virtual int AddLicenseKey(string licenseKey)
        {
            // Only meaningful after a successful Startup. The native result is returned unchanged
            // for the caller to interpret.
            if (string.IsNullOrEmpty(licenseKey))
                throw new ArgumentNullException("licenseKey");
            return this._addLicenseKey.Invoke(licenseKey);
        }

        /// <summary>
        /// Remove a license key from the loaded license file, only if Startup operation was successful.
        /// </summary>
        /// <param name="licenseKey">The currently active license key to be removed.</param>
        /// <returns>The license removal result.</returns>
        public virtual int RemoveLicenseKey(string licenseKey)
        {
            // Only meaningful after a successful Startup. The native result is returned unchanged
            // for the caller to interpret.
            if (string.IsNullOrEmpty(licenseKey))
                throw new ArgumentNullException("licenseKey");
            return this._removeLicenseKey.Invoke(licenseKey);
        }

        /// <summary>
        /// Retrieve the detailed information about an active license based on the provided index.
        /// </summary>
        /// <param name="index">The index of the license info to be retrieve.</param>
        /// <param name="feature">A <see cref="StringBuilder"/> object to receive the operation result of the feature field. (out)</param>
        /// <param name="featureLength">The length of the feature string object.</param>
        /// <param name="customerRef">A <see cref="StringBuilder"/> object to receive the operation result of the customer reference field. (out)</param>
        /// <param name="customerRefLength">The length of the customer reference string object.</param>
        /// <param name="expiryYear">An integer object to receive the expiry year of the license. (out)</param>
        /// <param name="expiryMonth">An integer object to receive the expiry month of the license. (out)</param>
        /// <param name="expiryDay">An integer object to receive the expiry day of the license. (out)</param>
        /// <param name="invalid">An integer object to receive the value in whether the license is valid or not. (out)</param>
        /// <param name="type">A <see cref="StringBuilder"/> object to receive the operation result of the period field. (out)</param>
        /// <param name="typeLength">The length of the period string object.</param>
        /// <param name="licenseKey">A <see cref="StringBuilder"/> object to receive the operation result of the license key field. (out)</param>
        /// <param name="licenseKeyLength">The length of the license key string object.</param>
        /// <param name="primaryToken">A <see cref="StringBuilder"/> object to receive the operation result of the primary token field. (out)</param>
        /// <param name="primaryTokenLength">The length of the primary token string object.</param>
        /// <param name="secondaryToken">A <see cref="StringBuilder"/> object to receive the operation result of the secondary token field. (out)</param>
        /// <param name="secondaryTokenLength">The length of the secondary token string object.</param>
        /// <returns>The lookup result.</returns>
        public virtual int GetInfo(
            int index,
            StringBuilder feature,
            int featureLength,
            StringBuilder customerRef,
            int customerRefLength,
            ref int expiryYear,
            ref int expiryMonth,
            ref int expiryDay,
            ref int invalid,
            StringBuilder type,
            int typeLength,
            StringBuilder licenseKey,
            int licenseKeyLength,
            StringBuilder primaryToken,
            int primaryTokenLength,
            StringBuilder secondaryToken,
            int secondaryTokenLength)
        {
            // Each StringBuilder must already have a capacity at least equal to the length passed
            // with it. The native side writes up to that many characters into the buffer, and the
            // marshaller copies them back after the call.
            return _getLicenseInfo(
                index,
                feature,
                featureLength,
                customerRef,
                customerRefLength,
                ref expiryYear,
                ref expiryMonth,
                ref expiryDay,
                ref invalid,
                type,
                typeLength,
                licenseKey,
                licenseKeyLength,
                primaryToken,
                primaryTokenLength,
                secondaryToken,
                secondaryTokenLength);
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Runs the native Shutdown and then DeInitializeAPI exactly once per instance, then always
        /// passes the call on to the base class so the library itself can be released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                //This method needs to be call in order to properly dispose any license files.
                Shutdown();
                // Must follow Shutdown: the licence file is released first, then the API is torn
                // down.
                DeInitializeAPI();
                this._isDisposed = true;
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Every export must resolve. A library that lacks even one of them is rejected as a whole,
        /// so no later call can hit a null delegate.
        /// </summary>
        protected override void CreateFunctions()
        {
            // Export names must match the native library's exported symbols exactly, including
            // case.
            _licenseInitialize = GetDelegate<QALicInitFn>("QALicInit");
            _licenseDeInitialize = GetDelegate<QALicDeInitFn>("QALicDeInit");
            _disableLicense = GetDelegate<QALicDisableFn>("QALicDisable");
            _isLicenseDisabled = GetDelegate<QALicIsDisabledFn>("QALicIsDisabled");
            _licenseStartup = GetDelegate<QALicStartupFn>("QALicStartup");
            _licenseShutdown = GetDelegate<QALicShutdownFn>("QALicShutdown");
            _addLicenseKey = GetDelegate<QALicAddKeyFn>("QALicAddKey");
            _removeLicenseKey = GetDelegate<QALicRemoveKeyFn>("QALicRemoveKey");
            _getLicenseInfo = GetDelegate<QALicGetInfoFn>("QALicGetInfo");
            if (_licenseInitialize == null || _licenseDeInitialize == null || _disableLicense == null || _isLicenseDisabled == null || _licenseStartup == null ||
                _licenseShutdown == null || _addLicenseKey == null || _removeLicenseKey == null || _getLicenseInfo == null)
            {
                // Thrown during construction, so no wrapper ever exists with a partial set of
                // functions.
                throw new InvalidOperationException("The specified licensing library is not supported.");
            }
        }
    }

}
