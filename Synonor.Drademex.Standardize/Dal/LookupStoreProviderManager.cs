namespace Synonor.Drademex.Standardize.Dal {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using log4net;
    using Synonor.Drademex.Standardize.Configuration;

    /// <summary>
    /// A collection of DalProvider class
    /// </summary>
    public class DalProviderCollection : ICollection, IEnumerable {
        #region Fields

        /// <summary>
        /// Determines whether the collection is read-only
        /// </summary>
        private bool isReadOnly = false;

        /// <summary>
        /// List of the DalProvider classes
        /// </summary>
        private Dictionary<string, DalProvider> providers = new Dictionary<string, DalProvider>();

        #endregion

        #region Properties

        /// <summary>
        /// Gets the DalProvider with the specified name
        /// </summary>
        /// <param name="name">Name of the provider to return</param>
        /// <returns>The DalProvider with the specified name</returns>
        public DalProvider this[string name] {
            // Returns null for an unknown name instead of throwing; a null name still throws from
            // the dictionary.
            get {
                DalProvider returnProvider = null;
                providers.TryGetValue(name, out returnProvider);

                return returnProvider;
            }
        }

        /// <summary>
        /// Gets the number of elements actually contained in the DalProviderCollection class.
        /// </summary>
        /// <returns>The number of elements actually contained in the DalProviderCollection class.</returns>
        public int Count {
            get { return providers.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether access to the DalProviderCollection class is synchronized (thread safe).
        /// </summary>
        /// <returns>True if access to the DalProviderCollection class is synchronized (thread safe); otherwise, false.</returns>
        public bool IsSynchronized {
            // The collection takes no locks itself; callers that share it across threads must lock
            // on SyncRoot.
            get { return false; }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the DalProviderCollection class.
        /// </summary>
        /// <returns>An object that can be used to synchronize access to the DalProviderCollection class.</returns>
        public object SyncRoot {
            get { return this; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a new provider to the collection
        /// </summary>
        /// <param name="provider">The name of the provider to be added</param>
        public void Add(DalProvider provider) {
            // After SetReadOnly, Add does nothing and reports no error; a name already present
            // throws ArgumentException.
            if (!isReadOnly)
                providers.Add(provider.Name, provider);
        }

        /// <summary>
        /// Removes all providers from the collection.
        /// </summary>
        public void Clear() {
            // Like Add and Remove, this does nothing once the collection is read-only.
            if (!isReadOnly)
                providers.Clear();
        }

        /// <summary>
        /// Copies the DalProviderCollection class elements to an existing one-dimensional Array, starting at the specified index of the target array.
        /// </summary>
        /// <param name="array">The one-dimensional Array that is the destination of the elements copied from DalProviderCollection. The Array must have zero-based indexing.</param>
        /// <param name="index">The zero-based index in array at which copying begins.</param>
        public void CopyTo(System.Array array, int index) {
            ((ICollection)providers.Values).CopyTo(array, index);
        }

        /// <summary>
        /// Returns an enumerator that can iterate through the DalProviderCollection class.
        /// </summary>
        /// <returns>An IEnumerator for the entire DalProviderCollection class.</returns>
        public IEnumerator GetEnumerator() {
            // Enumerates only the providers, not the names, in no guaranteed order.
            return providers.Values.GetEnumerator();
        }

        /// <summary>
        /// Removes a provider from the collection.
        /// </summary>
        /// <param name="name">The name of the provider to remove from the collection</param>
        public void Remove(string name) {
            // Removing an unknown name does nothing.
            if (!isReadOnly)
                providers.Remove(name);
        }

        /// <summary>
        /// Sets a value indicating whether the collection is read-only
        /// </summary>
        public void SetReadOnly() {
            // One-way switch: nothing in this class makes the collection writable again.
            isReadOnly = true;
        }

        #endregion
    }

    /// <summary>
    /// Provides static access to the DalProvider for each thread.
    /// </summary>
    public sealed class DalProviderManager {
        private static DalProvider defaultProvider;
        private static DalProviderCollection providers;

        /// <summary>
        /// Runs once, before the first use of Provider or Providers; an exception from Initialize
        /// reaches callers wrapped in a TypeInitializationException.
        /// </summary>
        static DalProviderManager() {
            Initialize();
        }

        // Prevent instance creation
        private DalProviderManager() {
            
        }

        /// <summary>
        /// Gets the default DalProvider instance
        /// </summary>
        /// <returns>The default DalProvider instance</returns>
        public static DalProvider Provider {
            get { return defaultProvider; }
        }

        /// <summary>
        /// Gets a collection of all the DalProviders configured for the application
        /// </summary>
        /// <returns>A collection of all the DalProviders configured for the application</returns>
        public static DalProviderCollection Providers {
            get { return providers; }
        }

        /// <summary>
        /// Instantiates all data providers configured for the application
        /// </summary>
        /// <exception cref="System.Configuration.ConfigurationErrorsException">
        /// Standardization provider section could not be loaded.
        /// </exception>
        private static void Initialize() {
            // The section name is fixed; when it is missing from the application configuration,
            // the type fails to initialize and neither Provider nor Providers can be used.
            DalProviderConfiguration section = (DalProviderConfiguration)ConfigurationManager.GetSection("Standardization/StandardizationDalProvider");
            if (section == null)
                throw new ConfigurationErrorsException("Standardization DAL Provider configuration section is not set correctly.");

            providers = new DalProviderCollection();
            foreach (ProviderSettings settings in section.Providers) {
                DalProvider provider = InstantiateProvider(settings);
                // The first provider listed in configuration becomes the default; the others can
                // only be reached by name through Providers.
                if (defaultProvider == null)
                    defaultProvider = provider;

                // Providers are keyed by Name, so two configured entries with the same name make
                // Add throw and stop initialization.
                providers.Add(provider);
            }
        }

        /// <summary>
        /// Instantiates a specific provider
        /// </summary>
        /// <param name="providerSettings">The provider to instantiate</param>
        /// <returns>The instantiated provider</returns>
        private static DalBinaryProvider InstantiateProvider(ProviderSettings providerSettings) {
            // Every configured entry is built as a DalBinaryProvider; only its name and parameters
            // are passed from the settings.
            DalBinaryProvider provider = new DalBinaryProvider();
            provider.Initialize(providerSettings.Name, providerSettings.Parameters);

            return provider;
        }
    }
}
