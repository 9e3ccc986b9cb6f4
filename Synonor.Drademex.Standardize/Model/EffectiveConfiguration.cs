/*
 * Presents a Configuration as it is in effect once its chain of Parent configurations is taken
 * into account, resolving each member on first read and caching the result. Dictionary members
 * merge entries from every level so that the nearest level wins on a key clash. Container members
 * take the first non-null container found walking from this level up to the root. Each cached
 * member has its own lock, so a member is built once even under concurrent first reads, while
 * different members can be built in parallel. Simple settings, the country spotting loads and the
 * gazetteer load go straight to the wrapped configuration without any walk.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using log4net;
using Synonor.Drademex.Standardize.Standardization;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Represents the configurations after inheritance taken in mind.
    /// </summary>
    public class EffectiveConfiguration : IConfiguration
    {
        /// <summary>
        /// The configuration this view starts from; every walk begins here and follows Parent until
        /// it reaches null. The constructor does not check it for null, and members dereference it,
        /// so a null value surfaces as a NullReferenceException on first use.
        /// </summary>
        private readonly Configuration _configuration;
        /// <summary>
        /// Merged dictionaries stay null until their property is first read; after that the same
        /// instance is reused, so entries added to any level's dictionaries later are not reflected
        /// here.
        /// </summary>
        private IDictionary<string, TokenDefinition> _tokenDefinitions;
        private IDictionary<string, LineClassification> _lineClassifications;
        private IDictionary<string, LayoutFormat> _layoutFormats;
        /// <summary>
        /// Containers resolved from the hierarchy. A field stays null until some level supplies a
        /// non-null container, and because only a non-null result is cached, a failed lookup is
        /// walked and logged again on every read.
        /// </summary>
        private TokenContextRuleContainer _tokenContextRuleContainer;
        private PatternDefinitionContainer _patternDefinitionContainer;
        private ManipulationContainer _genericManipulationContainer;
        private InitialLineContextContainer _initialLineContextContainer;
        private TransformationContainer _organisationTransformationContainer;
        private TransformationContainer _nameTransformationContainer;
        private ManipulationContainer _nameManipulationContainer;
        private TransformationContainer _premiseAndStreetTransformationContainer;
        private ManipulationContainer _premiseAndStreetManipulationContainer;

        /// <summary>
        /// One lock per cached member rather than a shared one: building one member never blocks a
        /// reader of another, and each lock makes the null check and the population one step, so
        /// two threads cannot both fill the same cache.
        /// </summary>
        private readonly object _tokenDefinitionLock = new object();
        private readonly object _lineClassificationLock = new object();
        private readonly object _tokenContextRuleLock = new object();
        private readonly object _patternDefinitionLock = new object();
        private readonly object _genericManipulationLock = new object();
        private readonly object _initialLineContextLock = new object();
        private readonly object _organizationTransformationLock = new object();
        private readonly object _nameTransformationLock = new object();
        private readonly object _nameManipulationLock = new object();
        private readonly object _premiseTransformationLock = new object();
        private readonly object _premiseManipulationLock = new object();
        /// <summary>
        /// Serializes every LoadTokenLookups call on this instance, including the delegated load
        /// itself.
        /// </summary>
        private readonly object _tokenLookupLock = new object();
        private readonly object _layoutFormatLock = new object();

        /// <summary>
        /// Shared by all instances; lookups that find nothing are logged as errors or warnings
        /// rather than thrown.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(EffectiveConfiguration));

        /// <summary>
        /// Initializes a new instance of the <see cref="EffectiveConfiguration"/> class.
        /// </summary>
        public EffectiveConfiguration(Configuration configuration) => _configuration = configuration;

        #region IConfiguration interface implementations

        /// <summary>
        /// Gets the name of the configuration.
        /// </summary>
        public string Name => _configuration.Name;

        /// <summary>
        /// Gets the <see cref="RangeConfiguration"/> type.<br/>
        /// This indicates the level of this <see cref="RangeConfiguration"/> in the global configuration hierarchy.
        /// </summary>
        public Type Level => _configuration.Level;

        /// <summary>
        /// Gets or sets a value indicating whether the lookup associated with <see cref="GazetteerEvent"/> will
        /// be localized.<br/>
        /// Setting this <see langword="true"/> forcibly localizes the lookup.<br/>
        /// Setting to <see langword="false"/> instructs the <see cref="EffectiveConfiguration" /> 
        /// to use the setting specified in the <see cref="MasterConfiguration" />.
        /// </summary>
        public bool IsEventLookupResourceLocalized
        {
            // Reads and writes go straight through to the wrapped configuration with no hierarchy
            // walk, so a set changes that Configuration object itself and is seen by anything else
            // holding it.
            get => _configuration.IsEventLookupResourceLocalized;
            set => _configuration.IsEventLookupResourceLocalized = value;
        }

        /// <summary>
        /// Gets the token definitions.
        /// </summary>
        public ReadOnlyDictionary<string, TokenDefinition> TokenDefinitions
        {
            get
            {
                // The whole check, build and return sequence runs under the lock, so a second
                // caller waits for the first build to finish and then takes the cached branch.
                lock (_tokenDefinitionLock)
                {
                    if (_tokenDefinitions != null)
                    {
                        // A new wrapper is created on each read over the cached dictionary;
                        // callers get a read-only view of it, not a separate copy.
                        return new ReadOnlyDictionary<string, TokenDefinition>(_tokenDefinitions);
                    }

                    _tokenDefinitions = new Dictionary<string, TokenDefinition>();

                    Configuration config = _configuration;

                    // Walks from this level up to the root; because a key is added only when
                    // absent, the nearest level's definition wins. Example: if this level and its
                    // parent both define key A and only the parent defines B, the result holds
                    // this level's A and the parent's B.
                    do
                    {
                        foreach (KeyValuePair<string, TokenDefinition> tokenDefinitionPair in config.TokenDefinitions)
                        {
                            if (!_tokenDefinitions.ContainsKey(tokenDefinitionPair.Key))
                            {
                                _tokenDefinitions.Add(tokenDefinitionPair.Key, tokenDefinitionPair.Value);
                            }
                        }

                        config = config.Parent;
                    } while (config != null);

                    return new ReadOnlyDictionary<string, TokenDefinition>(_tokenDefinitions);
                }
            }
        }

        /// <summary>
        /// Gets the line classifications.
        /// </summary>
        public ReadOnlyDictionary<string, LineClassification> LineClassifications
        {
            get
            {
                lock (_lineClassificationLock)
                {
                    if (_lineClassifications != null)
                    {
                        return new ReadOnlyDictionary<string, LineClassification>(_lineClassifications);
                    }

                    _lineClassifications = new Dictionary<string, LineClassification>();

                    // Move down the hierarchy
                    List<Configuration> hierarchy = new List<Configuration>();
                    Configuration config = _configuration;

                    // The chain is collected first because merging here runs in the opposite
                    // direction to the TokenDefinitions walk.
                    do
                    {
                        hierarchy.Add(config);
                        config = config.Parent;
                    } while (config != null);

                    // After the reverse the root comes first and this level last. Each later level
                    // overwrites an earlier one's value for the same key, giving the same
                    // precedence as TokenDefinitions: with the root mapping X to R and this level
                    // mapping X to S, the loop stores R and then replaces it with S.
                    hierarchy.Reverse();

                    // Hierarchy will be ordered from most generic to most specific
                    foreach (Configuration sourceConfig in hierarchy)
                    {
                        foreach (KeyValuePair<string, LineClassification> lineClassificationPair in sourceConfig.LineClassifications)
                        {
                            if (!_lineClassifications.ContainsKey(lineClassificationPair.Key))
                            {
                                _lineClassifications.Add(lineClassificationPair.Key, lineClassificationPair.Value);
                            }
                            else
                            {
                                // Merge any existing definitions
                                _lineClassifications[lineClassificationPair.Key] = lineClassificationPair.Value;
                            }
                        }
                    }

                    return new ReadOnlyDictionary<string, LineClassification>(_lineClassifications);
                }
            }
        }

        /// <summary>
        /// Gets the token context ruleset container.
        /// </summary>
        public TokenContextRuleContainer TokenContextRuleContainer
        {
            get
            {
                // The first non-null container found from this level upward is used whole;
                // containers further up are not combined with it.
                lock (_tokenContextRuleLock)
                {
                    if (_tokenContextRuleContainer != null)
                    {
                        return _tokenContextRuleContainer;
                    }

                    Configuration config = _configuration;

                    // The break ends the loop as soon as a container is found; the loop condition
                    // alone stops at the root, so a chain with no container ends with the field
                    // still null.
                    do
                    {
                        if (config.TokenContextRuleContainer != null)
                        {
                            _tokenContextRuleContainer = config.TokenContextRuleContainer;
                            break;
                        }

                        config = config.Parent;
                    } while (_tokenContextRuleContainer == null && config != null);

                    // Nothing is thrown: the caller receives null, and the error is logged on this
                    // and every later read that finds no container.
                    if (_tokenContextRuleContainer == null)
                    {
                        _log.Error("Unable to find effective token context rule set container.");
                    }

                    return _tokenContextRuleContainer;
                }
            }
        }

        /// <summary>
        /// Gets the pattern definition container.
        /// </summary>
        public PatternDefinitionContainer PatternDefinitionContainer
        {
            get
            {
                // Resolved the same way as TokenContextRuleContainer: the nearest level with a
                // non-null container supplies it, and only a found container is cached.
                lock (_patternDefinitionLock)
                {
                    if (_patternDefinitionContainer != null)
                    {
                        return _patternDefinitionContainer;
                    }

                    Configuration config = _configuration;

                    do
                    {
                        if (config.PatternDefinitionContainer != null)
                        {
                            _patternDefinitionContainer = config.PatternDefinitionContainer;
                            break;
                        }

                        config = config.Parent;
                    } while (_patternDefinitionContainer == null && config != null);

                    if (_patternDefinitionContainer == null)
                    {
                        _log.Error("Unable to find effective pattern definition container.");
                    }

                    return _patternDefinitionContainer;
                }
            }
        }

        /// <summary>
        /// Gets the generic manipulation container.
        /// </summary>
        public ManipulationContainer GenericManipulationContainer
        {
            get
            {
                // A level that leaves GenericManipulationContainer null defers to its parent; a
                // non-null container at this level hides any parent container entirely.
                lock (_genericManipulationLock)
                {
                    if (_genericManipulationContainer != null)
                    {
                        return _genericManipulationContainer;
                    }

                    Configuration config = _configuration;

                    do
                    {
                        if (config.GenericManipulationContainer != null)
                        {
                            _genericManipulationContainer = config.GenericManipulationContainer;
                            break;
                        }

                        config = config.Parent;
                    } while (_genericManipulationContainer == null && config != null);

                    if (_genericManipulationContainer == null)
                    {
                        _log.Error("Unable to find effective generic line manipulation container.");
                    }

                    return _genericManipulationContainer;
                }
            }
        }

        /// <summary>
        /// Gets the initial line context container.
        /// </summary>
        public InitialLineContextContainer InitialLineContextContainer
        {
            get
            {
                // Same walk and caching as the other containers; with no container anywhere in the
                // chain the getter logs and returns null.
                lock (_initialLineContextLock)
                {
                    if (_initialLineContextContainer != null)
                    {
                        return _initialLineContextContainer;
                    }

                    Configuration config = _configuration;

                    do
                    {
                        if (config.InitialLineContextContainer != null)
                        {
                            _initialLineContextContainer = config.InitialLineContextContainer;
                            break;
                        }

                        config = config.Parent;
                    } while (_initialLineContextContainer == null && config != null);

                    if (_initialLineContextContainer == null)
                    {
                        _log.Error("Unable to find effective initial line context container.");
                    }

                    return _initialLineContextContainer;
                }
            }
        }

        /// <summary>
        /// Gets the organisation transformation container.
        /// </summary>
        public TransformationContainer OrganisationTransformationContainer
        {
            get
            {
                // The organisation, name and premise transformation containers are each resolved
                // on their own, so each may come from a different level of the chain.
                lock (_organizationTransformationLock)
                {
                    if (_organisationTransformationContainer != null)
                    {
                        return _organisationTransformationContainer;
                    }

                    Configuration config = _configuration;

                    do
                    {
                        if (config.OrganisationTransformationContainer != null)
                        {
                            _organisationTransformationContainer = config.OrganisationTransformationContainer;
                            break;
                        }

                        config = config.Parent;
                    } while (_organisationTransformationContainer == null && config != null);

                    if (_organisationTransformationContainer == null)
                    {
                        _log.Error("Unable to find effective organization transformation container.");
                    }

                    return _organisationTransformationContainer;
                }
            }
        }

        /// <summary>
        /// Gets the name transformation container.
        /// </summary>
        public TransformationContainer NameTransformationContainer
        {
            get
            {
                // Only a level's NameTransformationContainer is considered here; other containers
                // on that level play no part in this choice.
                lock (_nameTransformationLock)
                {
                    if (_nameTransformationContainer != null)
                    {
                        return _nameTransformationContainer;
                    }

                    Configuration config = _configuration;

                    do
                    {
                        if (config.NameTransformationContainer != null)
                        {
                            _nameTransformationContainer = config.NameTransformationContainer;
                            break;
                        }

                        config = config.Parent;
                    } while (_nameTransformationContainer == null && config != null);

                    if (_nameTransformationContainer == null)
                    {
                        _log.Error("Unable to find effective name transformation container.");
                    }

                    return _nameTransformationContainer;
                }
            }
        }

        /// <summary>
        /// Gets the name manipulation container.
        /// </summary>
        public ManipulationContainer NameManipulationContainer
        {
            get
            {
                // Found independently of NameTransformationContainer, so the two name containers
                // may come from different levels.
                lock (_nameManipulationLock)
                {
                    if (_nameManipulationContainer != null)
                    {
                        return _nameManipulationContainer;
                    }

                    Configuration config = _configuration;

                    do
                    {
                        if (config.NameManipulationContainer != null)
                        {
                            _nameManipulationContainer = config.NameManipulationContainer;
                            break;
                        }

                        config = config.Parent;
                    } while (_nameManipulationContainer == null && config != null);

                    if (_nameManipulationContainer == null)
                    {
                        _log.Error("Unable to find effective premise and street manipulation.");
                    }

                    return _nameManipulationContainer;
                }
            }
        }

        /// <summary>
        /// Gets the premise and street transformation container.
        /// </summary>
        public TransformationContainer PremiseAndStreetTransformationContainer
        {
            get
            {
                // Nearest non-null container wins, as for the other containers; a null result is
                // returned to the caller rather than replaced by a default.
                lock (_premiseTransformationLock)
                {
                    if (_premiseAndStreetTransformationContainer != null)
                    {
                        return _premiseAndStreetTransformationContainer;
                    }

                    Configuration config = _configuration;

                    do
                    {
                        if (config.PremiseAndStreetTransformationContainer != null)
                        {
                            _premiseAndStreetTransformationContainer = config.PremiseAndStreetTransformationContainer;
                            break;
                        }

                        config = config.Parent;
                    } while (_premiseAndStreetTransformationContainer == null && config != null);

                    if (_premiseAndStreetTransformationContainer == null)
                    {
                        _log.Error("Unable to find effective premise and street transformation.");
                    }

                    return _premiseAndStreetTransformationContainer;
                }
            }
        }

        /// <summary>
        /// Gets the premise and street manipulation container.
        /// </summary>
        public ManipulationContainer PremiseAndStreetManipulationContainer
        {
            get
            {
                // Resolved separately from PremiseAndStreetTransformationContainer under its own
                // lock, so the pair may come from different levels.
                lock (_premiseManipulationLock)
                {
                    if (_premiseAndStreetManipulationContainer != null)
                    {
                        return _premiseAndStreetManipulationContainer;
                    }

                    Configuration config = _configuration;

                    do
                    {
                        if (config.PremiseAndStreetManipulationContainer != null)
                        {
                            _premiseAndStreetManipulationContainer = config.PremiseAndStreetManipulationContainer;
                            break;
                        }

                        config = config.Parent;
                    } while (_premiseAndStreetManipulationContainer == null && config != null);

                    if (_premiseAndStreetManipulationContainer == null)
                    {
                        _log.Error("Unable to find effective premise and street manipulation.");
                    }

                    return _premiseAndStreetManipulationContainer;
                }
            }
        }

        /// <summary>
        /// Gets the gazetteer settings.
        /// </summary>
        public GazetteerSettings GazetteerSettings => _configuration.GazetteerSettings;

        /// <summary>
        /// Gets the layout formats.
        /// </summary>
        public ReadOnlyDictionary<string, LayoutFormat> LayoutFormats
        {
            get
            {
                // Built like TokenDefinitions: the walk goes from this level upward and a key
                // already taken by a nearer level is skipped, so the nearest layout format of a
                // given name wins.
                lock (_layoutFormatLock)
                {
                    if (_layoutFormats != null)
                    {
                        return new ReadOnlyDictionary<string, LayoutFormat>(_layoutFormats);
                    }

                    _layoutFormats = new Dictionary<string, LayoutFormat>();

                    Configuration config = _configuration;

                    do
                    {
                        foreach (KeyValuePair<string, LayoutFormat> layoutFormatPair in config.LayoutFormats)
                        {
                            if (!_layoutFormats.ContainsKey(layoutFormatPair.Key))
                            {
                                _layoutFormats.Add(layoutFormatPair.Key, layoutFormatPair.Value);
                            }
                        }

                        config = config.Parent;
                    } while (config != null);

                    return new ReadOnlyDictionary<string, LayoutFormat>(_layoutFormats);
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the default layout format.<br/>
        /// Setting to null instructs the <see cref="EffectiveConfiguration"/> to use the setting
        /// specified in the <see cref="MasterConfiguration"/>.
        /// </summary>
        public string DefaultLayoutName
        {
            // DefaultLayoutName is not looked up along the Parent chain here, unlike
            // LayoutFormats, so a value set here changes the wrapped Configuration itself.
            get => _configuration.DefaultLayoutName;
            set => _configuration.DefaultLayoutName = value;
        }

        /// <summary>
        /// Loads the token lookups.
        /// </summary>
        /// <param name="tokenLookupName">Name of the token lookup resource as stored on <see cref="TokenDefinition"/>.</param>
        public SortedResource<TokenLookup> LoadTokenLookups(string tokenLookupName)
        {
            // Finds the nearest level in the chain that can serve the named resource and lets that
            // level load it; when none can, it returns an empty TokenResource and logs a warning
            // instead of throwing.
            lock (_tokenLookupLock)
            {
                // Null, empty and whitespace-only names take this path and get an empty resource.
                if (string.IsNullOrWhiteSpace(tokenLookupName))
                {
                    _log.Warn("Token type not specified! Process continues without this tokenization.");
                    return new TokenResource(new List<TokenLookup>());
                }

                // The name Events, compared without regard to case, switches the test below: such
                // a level qualifies when its IsEventLookupResourceLocalized is true, while any
                // other name qualifies a level whose own TokenDefinitions contains that name.
                bool isCheckingLocalization = !tokenLookupName.Equals("Events", StringComparison.OrdinalIgnoreCase);
                Configuration configCanLoad = null;

                // Find closest point within hierarchy where token of this resource name exists
                Configuration config = _configuration;
                // Checks each level's own TokenDefinitions, not the merged TokenDefinitions
                // property, and stops at the first match. Example: with this level, its parent and
                // the root, and a name defined only in the root, the first two fail the test and
                // the root loads the resource.
                while (config != null)
                {
                    if (isCheckingLocalization ? config.TokenDefinitions.ContainsKey(tokenLookupName) : config.IsEventLookupResourceLocalized)
                    {
                        configCanLoad = config;
                        break;
                    }

                    config = config.Parent;
                }

                // Reached when the walk passes the root without a match, including an Events
                // request where no level has IsEventLookupResourceLocalized set.
                if (configCanLoad == null)
                {
                    _log.WarnFormat("Token of type '{0}' is not found in all configuration hierarchy! Process continues without this tokenization.", tokenLookupName);
                    return new TokenResource(new List<TokenLookup>());
                }

                // After the break, config and configCanLoad refer to the same level, so the logged
                // name is that of the loading level.
                _log.DebugFormat("Token of type '{0}' found in {1}.", tokenLookupName, config.Name);

                // The loading level's result is returned as is; nothing from other levels is
                // combined with it.
                SortedResource<TokenLookup> tokenLookups = configCanLoad.LoadTokenLookups(tokenLookupName);
                return tokenLookups;
            }
        }

        /// <summary>
        /// Loads the country tokens and offset value from the sorted resource table file or SQL of sorted resource tables
        /// in an accessible database.
        /// </summary>
        /// <param name="tokenLookupName">The name of the token lookup resource as stored on <see cref="TokenDefinition" />.</param>
        public IDictionary<string, IEnumerable<CountryTokenLookup>> LoadCountrySpottingLookupDictionary(string tokenLookupName)
        {
            // Whitespace-only names are rejected with ArgumentNullException too, unlike
            // LoadTokenLookups, which returns an empty resource for them.
            if (string.IsNullOrWhiteSpace(tokenLookupName))
            {
                throw new ArgumentNullException(nameof(tokenLookupName));
            }

            // Only the wrapped configuration is asked; this method does not walk up the Parent
            // chain.
            return _configuration.LoadCountrySpottingLookupDictionary(tokenLookupName);
        }

        /// <summary>
        /// Loads the country tokens and offset value from the sorted resource table file.
        /// </summary>
        /// <param name="tokenLookupName">The name of the token lookup resource as stored on <see cref="TokenDefinition" />.</param>
        public IEnumerable<CountryTokenLookup> LoadCountrySpottingLookups(string tokenLookupName)
        {
            if (string.IsNullOrWhiteSpace(tokenLookupName))
            {
                throw new ArgumentNullException(nameof(tokenLookupName));
            }

            // Same as the dictionary load: the name is checked here, then the call goes to the
            // wrapped configuration alone.
            return _configuration.LoadCountrySpottingLookups(tokenLookupName);
        }

        /// <summary>
        /// Loads the gazetteer.
        /// </summary>
        public IDictionary<string, GazetteerResource> LoadGazetteerTokens() => _configuration.LoadGazetteerTokens();

        #endregion
    }
}
