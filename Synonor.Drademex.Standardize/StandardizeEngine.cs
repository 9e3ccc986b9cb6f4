using System;
using System.Collections.Generic;
using System.Linq;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Dal;
using log4net;

namespace Synonor.Drademex.Standardize
{
    using Synonor.Drademex.Standardize.Standardization;

    /// <summary>
    /// Provides methods that allow the User to standardize an address (or person). It does so through a collection of classifications and rules defined in X-Forms, 
    /// that are created for this specific purpose. DRADEMEX is a collection of processes that comprise it, of which we consider XFORMS the most prominent.
    /// </summary>
    public class StandardizeEngine
    {
        /// <summary>
        /// A static lock, so config loading is serialized across every engine instance even though
        /// each engine has its own cache.
        /// </summary>
        private static object _lockObj = new object();

        private ILog _log = LogManager.GetLogger(typeof(StandardizeEngine));

        private IContext _context;
        private EffectiveConfiguration _globalConfiguration;

        /// <summary>
        /// Contains all loaded effective configurations belonging to this instance of the engine. Key is a string (containing in this case only the country code in
        /// upper-case) 
        /// </summary>
        private Dictionary<string, EffectiveConfiguration> _effectiveConfiguration = new Dictionary<string, EffectiveConfiguration>();

        /// <summary>
        /// Contains users created StandardizeSession). Once disposed, the session will remove itself from this list.
        /// </summary>
        private List<StandardizeSession> _sessions = new List<StandardizeSession>();

        public StandardizeEngine() : this(DalProviderManager.Provider) { }

        public StandardizeEngine(DalProvider provider) : this(new Context(provider)) { }

        internal StandardizeEngine(IContext context)
        {
            if (context == null)
            {
                _log.Error("context is null.");
                throw new ArgumentNullException("context");
            }

            _context = context;
        }

        public IContext EngineContext
        {
            get { return _context; }
        }

        /// <summary>
        /// Gets the effective configuration for the global configuration.
        /// </summary>
        public EffectiveConfiguration GlobalConfiguration
        {
            get
            {
                if (_globalConfiguration == null)
                {
                    // Lazily created without the lock, so concurrent first reads can each build a
                    // separate instance.
                    _globalConfiguration = new EffectiveConfiguration(_context.GlobalConfiguration);
                }

                return _globalConfiguration;
            }
        }

        /// <summary>
        /// Creates a StandardizeSession.
        /// </summary>
        /// <returns></returns>
        public StandardizeSession CreateSession()
        {
            StandardizeSession newSession = new StandardizeSession(this);
            // The session list is not guarded by the lock used for configuration loading.
            _sessions.Add(newSession);

            return newSession;
        }

        /// <summary>
        /// Remove a session from the engine session pool.
        /// </summary>
        /// <param name="session"></param>
        public void RemoveSession(StandardizeSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session", "Session object should not be null.");
            }

            _sessions.Remove(session);
        }

        /// <summary>
        /// Loads country specific configuration or global configuration if there are no country specific configuration available.
        /// </summary>
        /// <param name="countryCode"></param>
        /// <returns></returns>
        internal EffectiveConfiguration LoadCountryConfig(string countryCode)
        {
            // The check and the add below must stay under the lock; otherwise two threads could
            // both miss the cache and the second Add would throw on a duplicate key.
            lock (_lockObj)
            {
                // Keys are matched exactly as given. The cache does not change case, so codes
                // differing only in case get separate entries.
                if (_effectiveConfiguration.ContainsKey(countryCode))
                {
                    _log.Debug("Specific configuration loaded.");
                    return _effectiveConfiguration[countryCode];
                }
                else
                {
                    CountryBindingNode countryNode = _context.CountryBinding.Find(ConfigurationKey.CreateKeyForCountry(countryCode));
                    Model.Configuration configuration = null;
                    if (countryNode != null)
                    {
                        configuration = _context.LoadConfiguration(countryNode.GetPath());
                        if (configuration != null)
                        {
                            _log.Debug("Specific configuration loaded.");
                        }
                    }

                    // A binding whose path fails to load also falls back to global, and that
                    // fallback is cached for the country, so later calls never retry the specific
                    // configuration.
                    if (configuration == null)
                    {
                        // Country-specific unspecified so just use global config
                        _log.Debug("Global configuration loaded.");
                        configuration = _context.GlobalConfiguration;
                    }

                    EffectiveConfiguration loadedConfiguration = new EffectiveConfiguration(configuration);
                    _effectiveConfiguration.Add(countryCode, loadedConfiguration);
                    return loadedConfiguration;
                }
            }
        }

        /// <summary>
        /// Checks whether country specific configuration is available.
        /// </summary>
        /// <param name="countryCode"></param>
        /// <returns></returns>
        internal bool IsCountryConfigAvailable(string countryCode)
        {
            // Only checks that a binding exists; the configuration it points to may still fail to
            // load, and LoadCountryConfig then falls back to global.
            return _context.CountryBinding.Find(ConfigurationKey.CreateKeyForCountry(countryCode)) != null;
        }

    }
}
