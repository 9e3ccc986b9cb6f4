using Synonor.Drademex.Standardize.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Encapsulates the configuration data for the Global Data Quality (DRADEMEX) business service.
    /// </summary>
    [Serializable]
    public abstract class Configuration : IConfiguration
    {
        #region Private Members

        /// <summary>
        /// The parent configuration from which this configuration is derived.
        /// </summary>
        [NonSerialized]
        private Configuration _parent;

        /// <summary>
        /// The configurations that derive from this configuration.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, Configuration> _children;

        /// <summary>
        /// The name of the configuration.
        /// </summary>
        private string _name;

        /// <summary>
        /// The token definitions.
        /// </summary>
        private readonly Dictionary<string, TokenDefinition> _tokenDefinitions;

        /// <summary>
        /// The line classifications.
        /// </summary>
        private readonly Dictionary<string, LineClassification> _lineClassifications;

        /// <summary>
        /// The currently configured token and pattern transformation rule container.
        /// </summary>
        private TokenContextRuleContainer _tokenContextRuleContainer;

        /// <summary>
        /// The currently configured pattern definition container.
        /// </summary>
        private PatternDefinitionContainer _patternDefinitionContainer;

        /// <summary>
        /// The currently configured generic manipulation container.
        /// </summary>
        private ManipulationContainer _genericManipulationContainer;

        /// <summary>
        /// The currently configured line context container.
        /// </summary>
        private InitialLineContextContainer _initialLineContextContainer;

        /// <summary>
        /// The currently configured organisation transformation container.
        /// </summary>
        private TransformationContainer _organisationTransformationContainer;

        /// <summary>
        /// The currently configured name transformation container.
        /// </summary>
        private TransformationContainer _nameTransformationContainer;

        /// <summary>
        /// The currently configured name manipulation container.
        /// </summary>
        private ManipulationContainer _nameManipulationContainer;

        /// <summary>
        /// The currently configured premise and street transformation container.
        /// </summary>
        private TransformationContainer _premiseAndStreetTransformationContainer;

        /// <summary>
        /// The currently configured premise and street manipulation container.
        /// </summary>
        private ManipulationContainer _premiseAndStreetManipulationContainer;

        /// <summary>
        /// The currently configured gazetteer settings.
        /// </summary>
        private GazetteerSettings _gazetteerSettings;

        /// <summary>
        /// The currently configured layout formats.
        /// </summary>
        private Dictionary<string, LayoutFormat> _layoutFormats;

        /// <summary>
        /// The currently configured default layout name.
        /// </summary>
        private string _defaultLayoutName;

        /// <summary>
        /// The internal configuration level.
        /// </summary>
        [NonSerialized]
        private readonly Type _configurationLevel;

        /// <summary>
        /// Indicates whenever the event lookup resource is modified.
        /// </summary>
        private bool _isEventLookupResourceLocalized;

        /// <summary>
        /// This property is used as cache for the environment context object that we might reuse
        /// after multiple context load methods.
        /// </summary>
        [NonSerialized]
        private Context _context;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the configuration resource key.
        /// </summary>
        public abstract string Key { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Loads the token lookups.
        /// </summary>
        /// <param name="tokenLookupName">The name of the token lookup.</param>
        /// <returns>The enumeration of token lookups.</returns>
        public abstract SortedResource<TokenLookup> LoadTokenLookups(string tokenLookupName);

        #endregion

        #region Public Constructor

        /// <summary>
        /// Initializes a new instance of the Configuration class with the specified name and parent.
        /// </summary>
        /// <param name="name">The name of the configuration.</param>
        /// <param name="parent">The parent configuration.</param> 
        /// <param name="context">The context that will be used for this configuration.</param>         
        protected Configuration(string name, Configuration parent, Context context)
        {
            _name = name;
            _parent = parent;
            _context = context;
            _tokenDefinitions = new Dictionary<string, TokenDefinition>();
            _lineClassifications = new Dictionary<string, LineClassification>();
            _layoutFormats = new Dictionary<string, LayoutFormat>();
            _defaultLayoutName = string.Empty;

            // Every container starts null. Rule methods need the matching Add...Container or
            // Localize... call before use.
            _patternDefinitionContainer = null;
            _tokenContextRuleContainer = null;
            _genericManipulationContainer = null;
            _initialLineContextContainer = null;
            _organisationTransformationContainer = null;
            _nameTransformationContainer = null;
            _premiseAndStreetTransformationContainer = null;
            _premiseAndStreetManipulationContainer = null;
            // The field is readonly and set to null here, so Level always returns null unless a
            // subclass overrides it.
            _configurationLevel = null;
            _gazetteerSettings = null;
            _isEventLookupResourceLocalized = false;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the configuration.
        /// </summary>
        public virtual string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets the parent configuration.
        /// </summary>
        public virtual Configuration Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        /// <summary>
        /// Gets the configuration level.
        /// </summary>
        public virtual Type Level
        {
            get { return _configurationLevel; }
        }

        /// <summary>
        /// Gets the child configurations.
        /// </summary>
        public ReadOnlyDictionary<string, Configuration> Children
        {
            // Note: This may seem like an odd design, but we want to ensure that no children of this level... 
            // ... are legally added (using the AddConfiguration method). Since DataContract serialization 
            // does not use a constructor when deserializing a class, we will only allocate memory for the 
            // dictionary when it is used for the first time.
            get
            {
                // Deserialization skips the constructor and _children is not serialized, so the
                // dictionary may be null here and is created on first use.
                if (_children == null) { _children = new Dictionary<string, Configuration>(); }
                // The result is a read-only view over the live dictionary, not a copy, so later
                // AddConfiguration calls show through it.
                return new ReadOnlyDictionary<string, Configuration>(_children);
            }
        }

        #region Token Configuration

        /// <summary>
        /// Gets the token definitions.
        /// </summary>
        public ReadOnlyDictionary<string, TokenDefinition> TokenDefinitions
        {
            // This is a read-only view over the live dictionary, not a snapshot.
            get { return new ReadOnlyDictionary<string, TokenDefinition>(_tokenDefinitions); }
        }

        /// <summary>
        /// Gets the line classifications.
        /// </summary>
        public ReadOnlyDictionary<string, LineClassification> LineClassifications
        {
            get { return new ReadOnlyDictionary<string, LineClassification>(_lineClassifications); }
        }

        /// <summary>
        /// Gets the currently configured token and pattern transformation rule container.
        /// </summary>
        public TokenContextRuleContainer TokenContextRuleContainer
        {
            get { return _tokenContextRuleContainer; }
        }

        /// <summary>
        /// Gets the currently configured pattern definition container.
        /// </summary>
        public PatternDefinitionContainer PatternDefinitionContainer
        {
            get { return _patternDefinitionContainer; }
        }

        /// <summary>
        /// Gets the currently configured generic manipulation container.
        /// </summary>
        public ManipulationContainer GenericManipulationContainer
        {
            get { return _genericManipulationContainer; }
        }

        #endregion

        #region Parsing Configuration

        /// <summary>
        /// Gets the currently configured line context container.
        /// </summary>
        public InitialLineContextContainer InitialLineContextContainer
        {
            get { return _initialLineContextContainer; }
        }

        #endregion

        #region Classification Configuration

        /// <summary>
        /// Gets the currently configured organisation transformation container.
        /// </summary>
        public TransformationContainer OrganisationTransformationContainer
        {
            get { return _organisationTransformationContainer; }
        }

        /// <summary>
        /// Gets the currently configured name transformation container.
        /// </summary>
        public TransformationContainer NameTransformationContainer
        {
            get { return _nameTransformationContainer; }
        }

        /// <summary>
        /// Gets the currently configured name manipulation container.
        /// </summary>
        public ManipulationContainer NameManipulationContainer
        {
            get { return _nameManipulationContainer; }
            // Note: Private as the setter is only used for serialization purposes
            private set { _nameManipulationContainer = value; }
        }

        /// <summary>
        /// Gets the currently configured premise and street transformation container.
        /// </summary>
        public TransformationContainer PremiseAndStreetTransformationContainer
        {
            get { return _premiseAndStreetTransformationContainer; }
        }

        /// <summary>
        /// Gets the currently configured premise and street manipulation container.
        /// </summary>
        public ManipulationContainer PremiseAndStreetManipulationContainer
        {
            get { return _premiseAndStreetManipulationContainer; }
            // Note: Private as the setter is only used for serialization purposes
            private set { _premiseAndStreetManipulationContainer = value; }
        }

        /// <summary>
        /// Gets the currently configured gazetteer settings.
        /// </summary>
        public GazetteerSettings GazetteerSettings
        {
            get { return _gazetteerSettings; }
        }

        #endregion

        #region Output Configuration

        /// <summary>
        /// Gets the currently configured layout formats.
        /// </summary>
        public ReadOnlyDictionary<string, LayoutFormat> LayoutFormats
        {
            // Only this level's formats are returned; a parent's formats are not merged in.
            get { return new ReadOnlyDictionary<string, LayoutFormat>(LocalLayoutFormats); }
        }

        /// <summary>
        /// Gets or sets the currently configured default layout name.
        /// </summary>
        public string DefaultLayoutName
        {
            get { return _defaultLayoutName; }
            set { _defaultLayoutName = value; }
        }

        /// <summary>
        /// Gets or sets whenever the event lookup resource is modified.
        /// </summary>
        public virtual bool IsEventLookupResourceLocalized
        {
            get { return _isEventLookupResourceLocalized; }
            set { _isEventLookupResourceLocalized = value; }
        }

        /// <summary>
        /// Gets or sets the context that will be used for this configuration.
        /// </summary>
        /// <remarks>
        /// Do not change or access this property unless you know what you are doing. It is
        /// meant to ease internal implementation in the configuration provider specifically for Context object.
        /// </remarks>
        internal Context Context { get { return _context; } set { _context = value; } }

        /// <summary>
        /// Gets the local layout formats. Unlike the LayoutFormats property, this property
        /// returns the content of the current configuration level (or those that are explicitly
        /// localized), instead of its parents.
        /// </summary>
        private Dictionary<string, LayoutFormat> LocalLayoutFormats
        {
            get
            {
                // Deserialization can leave _layoutFormats null, so it is created on demand here.
                if (_layoutFormats == null) { _layoutFormats = new Dictionary<string, LayoutFormat>(); }
                return _layoutFormats;
            }
        }

        #endregion

        #endregion

        #region Derived Methods

        #region Child Management Methods

        /// <summary>
        /// Adds a child configuration to a configuration.
        /// </summary>
        /// <param name="configuration">The configuration to add to the configurations children.</param>
        public void AddConfiguration(Configuration configuration)
        {
            if (configuration == null)
            { throw new ArgumentNullException("configuration"); }

            // Note: This may seem like an odd design, but we want to ensure that no children of this level...
            // ...are legally added (using the AddConfiguration method). Since DataContract serialization 
            // does not use a constructor when deserializing a class, we will only allocate memory for the 
            // dictionary when it is used for the first time.
            if (_children == null) { _children = new Dictionary<string, Configuration>(); }

            // NOTE: Just like the AddConfiguration, the property side effects are needed
            configuration.Parent = this;
            // Parent is assigned before the insert. A second child with the same Key throws
            // ArgumentException after its Parent has already been changed.
            _children.Add(configuration.Key, configuration);
        }

        /// <summary>
        /// Removes a child configuration to a configuration.
        /// </summary>
        /// <param name="configuration">The configuration to remove from the configurations children.</param>
        public void RemoveConfiguration(Configuration configuration)
        {
            if (configuration == null)
            { throw new ArgumentNullException("configuration"); }

            // Note: This may seem like an odd design, but we want to ensure that no children of this level...
            // ...are legally added (using the AddConfiguration method). Since DataContract serialization 
            // does not use a constructor when deserializing a class, we will only allocate memory for the 
            // dictionary when it is used for the first time.
            if (_children == null) { _children = new Dictionary<string, Configuration>(); }


            // NOTE: Just like the AddConfiguration, the property side effects are needed
            configuration.Parent = null;
            // Removing a key that is not present is a no-op for the dictionary, but Parent is
            // still cleared.
            _children.Remove(configuration.Key);
        }

        #endregion

        #region Token Management Methods

        /// <summary>
        /// Adds a token definition to a configuration.
        /// </summary>
        /// <param name="tokenDefinition">The token definition to add to a configuration.</param>
        public void AddTokenDefinition(TokenDefinition tokenDefinition)
        {
            if (tokenDefinition == null)
            { throw new ArgumentNullException("tokenDefinition"); }

            // NOTE: We do not want to localize (e.g. copy) the parents token lookup, therefore we only... 
            // ... work with the local dictionary of token definitions.
            // NOTE: Just like the AddTokenDefinition, the property side effects are needed
            _tokenDefinitions.Add(tokenDefinition.Name, tokenDefinition);
            tokenDefinition.Configuration = this;
        }

        /// <summary>
        /// Updates a token definition from a configuration.
        /// </summary>
        /// <param name="tokenDefinition">The token definition to update from a configuration.</param>
        public void UpdateTokenDefinition(TokenDefinition tokenDefinition)
        {
            if (tokenDefinition == null)
            { throw new ArgumentNullException("tokenDefinition"); }

            // NOTE: We do not want to localize (e.g. copy) the parents token lookup, therefore we only... 
            // ... work with the local dictionary of token definitions.
            // NOTE: Just like the AddTokenDefinition, the property side effects are needed
            _tokenDefinitions[tokenDefinition.Name] = tokenDefinition;
            tokenDefinition.Configuration = this;
        }

        /// <summary>
        /// Removes a token definition from a configuration.
        /// </summary>
        /// <param name="tokenDefinitionName">The name of the token definition to remove from a configuration.</param>
        public void RemoveTokenDefinition(string tokenDefinitionName)
        {
            if (tokenDefinitionName == null)
            { throw new ArgumentNullException("tokenDefinitionName"); }

            // NOTE: We do not want to localize (e.g. copy) the parents token lookup, therefore we only... 
            // ... work with the local dictionary of token definitions.
            // NOTE: Just like the RemoveTokenDefinition, the property side effects are needed
            _tokenDefinitions[tokenDefinitionName].Configuration = null;
            _tokenDefinitions.Remove(tokenDefinitionName);
        }

        /// <summary>
        /// Adds a line classification to a configuration.
        /// </summary>
        /// <param name="lineClassification">The line classification to add to a configuration.</param>
        public void AddLineClassification(LineClassification lineClassification)
        {
            if (lineClassification == null)
            { throw new ArgumentNullException("lineClassification"); }

            // NOTE: We do not want to localize (e.g. copy) the parents line classifications, therefore we... 
            // ... only work with the local dictionary of line classifications.
            // NOTE: Just like the AddLineClassification, the property side effects are needed
            _lineClassifications.Add(lineClassification.Name, lineClassification);
            lineClassification.Configuration = this;
        }

        /// <summary>
        /// Updates a line classification from a configuration.
        /// </summary>
        /// <param name="lineClassification">The line classification to update from a configuration.</param>
        public void UpdateLineClassification(LineClassification lineClassification)
        {
            if (lineClassification == null)
            { throw new ArgumentNullException("lineClassification"); }

            // NOTE: We do not want to localize (e.g. copy) the parents line classifications, therefore we... 
            // ... only work with the local dictionary of line classifications.
            // NOTE: Just like the AddLineClassification, the property side effects are needed
            _lineClassifications[lineClassification.Name] = lineClassification;
            lineClassification.Configuration = this;
        }

        /// <summary>
        /// Removes a line classification from a configuration.
        /// </summary>
        /// <param name="lineClassificationName">The name of the line classification to remove from a configuration.</param>
        public void RemoveLineClassification(string lineClassificationName)
        {
            // NOTE: We do not want to localize (e.g. copy) the parents line classifications, therefore we... 
            // ... only work with the local dictionary of line classifications.
            // NOTE: Just like the RemoveLineClassification, the property side effects are needed
            _lineClassifications[lineClassificationName].Configuration = null;
            _lineClassifications.Remove(lineClassificationName);
        }
        #endregion

        #region Parsing Configuration Methods

        #region InitialLineContext Management Methods

        /// <summary>
        /// Adds an initialLineContext to a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void AddInitialLineContext(InitialLineContext initialLineContext)
        {
            if (initialLineContext == null)
            { throw new ArgumentNullException("initialLineContext"); }

            // The container is null until it is set or localized, so calling this before then
            // throws NullReferenceException. The same holds for every rule method that forwards to
            // a container.
            _initialLineContextContainer.AddInitialLineContext(initialLineContext);
        }
        /// <summary>
        /// Updates an initialLineContext to a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void UpdateInitialLineContext(InitialLineContext initialLineContext)
        {
            if (initialLineContext == null)
            { throw new ArgumentNullException("initialLineContext"); }

            _initialLineContextContainer.UpdateInitialLineContext(initialLineContext);
        }

        #endregion

        #endregion

        #region Classification Configuration Methods

        #region DerivedInfluenceRuleSet Management Methods

        /// <summary>
        /// Adds a derived influence rule set to a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void AddDerivedInfluenceRuleSet(DerivedInfluenceRuleSet derivedInfluenceRuleSet)
        {
            if (derivedInfluenceRuleSet == null)
            { throw new ArgumentNullException("derivedInfluenceRuleSet"); }

            // This needs _tokenContextRuleContainer to be set or localized first.
            _tokenContextRuleContainer.AddDerivedInfluenceRuleSet(derivedInfluenceRuleSet);
        }
        /// <summary>
        /// Updates a derived influence rule set to a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void UpdateDerivedInfluenceRuleSet(DerivedInfluenceRuleSet derivedInfluenceRuleSet)
        {
            if (derivedInfluenceRuleSet == null)
            { throw new ArgumentNullException("derivedInfluenceRuleSet"); }

            _tokenContextRuleContainer.UpdateDerivedInfluenceRuleSet(derivedInfluenceRuleSet);
        }
        /// <summary>
        /// Removes a derived influence rule set from a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void RemoveDerivedInfluenceRuleSet(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            { throw new ArgumentNullException("key"); }

            _tokenContextRuleContainer.RemoveDerivedInfluenceRuleSet(key);
        }

        #endregion

        #region TokenContextRuleSet Management Methods

        /// <summary>
        /// Adds a token context rule set to a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void AddTokenContextRuleSet(TokenContextRuleSet tokenContextRuleSet)
        {
            if (tokenContextRuleSet == null)
            { throw new ArgumentNullException("tokenContextRuleSet"); }

            _tokenContextRuleContainer.AddTokenContextRuleSet(tokenContextRuleSet);
        }
        /// <summary>
        /// Updates a token context rule set to a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void UpdateTokenContextRuleSet(TokenContextRuleSet tokenContextRuleSet)
        {
            if (tokenContextRuleSet == null)
            { throw new ArgumentNullException("tokenContextRuleSet"); }

            _tokenContextRuleContainer.UpdateTokenContextRuleSet(tokenContextRuleSet);
        }
        /// <summary>
        /// Removes a token context rule set from a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void RemoveTokenContextRuleSet(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            { throw new ArgumentNullException("key"); }

            _tokenContextRuleContainer.RemoveTokenContextRuleSet(key);
        }

        #endregion

        #region TokenContextRuleContainer Management Methods

        /// <summary>
        /// Sets the token and pattern transformation rule container on a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void AddTokenContextRuleContainer(TokenContextRuleContainer tokenContextRuleContainer)
        {
            if (tokenContextRuleContainer == null)
            { throw new ArgumentNullException("tokenContextRuleContainer"); }

            // The previous container is replaced without being cleared and keeps its own
            // Configuration reference.
            _tokenContextRuleContainer = tokenContextRuleContainer;
            tokenContextRuleContainer.Configuration = this;
        }

        /// <summary>
        /// Removes the token and pattern transformation rule container on a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void RevertTokenContextRuleContainer()
        {
            if (_tokenContextRuleContainer == null)
            { return; }

            // The rules are cleared on the container object itself, so any other holder of that
            // object also sees it emptied.
            _tokenContextRuleContainer.ClearDerivedInfluenceRuleSet();
            _tokenContextRuleContainer.ClearTokenContextRuleSet();
            _tokenContextRuleContainer = null;
        }

        #endregion

        #region PatternDefinition Management Methods

        /// <summary>
        /// Adds a PatternDefinition to a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void AddPatternDefinition(PatternDefinition patternDefinition)
        {
            if (patternDefinition == null)
            { throw new ArgumentNullException("patternDefinition"); }

            // This needs _patternDefinitionContainer to be set or localized first.
            _patternDefinitionContainer.AddPatternDefinition(patternDefinition);
        }
        /// <summary>
        /// Updates a PatternDefinition to a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void UpdatePatternDefinition(PatternDefinition patternDefinition)
        {
            if (patternDefinition == null)
            { throw new ArgumentNullException("patternDefinition"); }

            _patternDefinitionContainer.UpdatePatternDefinition(patternDefinition);
        }

        #endregion

        #region PatternDefinitionContainer Management Methods

        /// <summary>
        /// Sets the PatternDefinitionContainer on a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void AddPatternDefinitionContainer(PatternDefinitionContainer patternDefinitionContainer)
        {
            if (patternDefinitionContainer == null)
            { throw new ArgumentNullException("patternDefinitionContainer"); }

            _patternDefinitionContainer = patternDefinitionContainer;
            patternDefinitionContainer.Configuration = this;
        }

        /// <summary>
        /// Removes the PatternDefinitionContainer from a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void RevertPatternDefinitionContainer()
        {
            if (_patternDefinitionContainer == null)
            { return; }

            _patternDefinitionContainer.ClearPatternDefinition();
            _patternDefinitionContainer = null;
        }

        #endregion

        #region GenericManipulation Management Methods
        // ---- Management method(s) -----
        /// <summary>
        /// Adds a ManipulationRule to the GenericManipulationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void AddGenericManipulationRule(Manipulation manipulationRule)
        {
            if (manipulationRule == null)
            { throw new ArgumentNullException("manipulationRule"); }

            _genericManipulationContainer.AddManipulationRule(manipulationRule);
        }

        /// <summary>
        /// Updates a ManipulationRule to the GenericManipulationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void UpdateGenericManipulationRule(Manipulation manipulationRule)
        {
            if (manipulationRule == null)
            { throw new ArgumentNullException("manipulationRule"); }

            _genericManipulationContainer.UpdateManipulationRule(manipulationRule);
        }

        /// <summary>
        /// Removes a ManipulationRule from the GenericManipulationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void RemoveGenericManipulationRule(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            { throw new ArgumentException("Invalid GUID.", "guid"); }

            _genericManipulationContainer.RemoveManipulationRule(guid);
        }

        /// <summary>
        /// Swaps a ManipulationRule from the GenericManipulationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void SwapGenericManipulationRule(Manipulation manipulationRule, bool withPrevious)
        {
            if (manipulationRule == null)
            { throw new ArgumentNullException("manipulationRule"); }

            _genericManipulationContainer.SwapManipulationRule(manipulationRule, withPrevious);
        }
        /// <summary>
        /// Sets a ManipulationContainer on a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void AddGenericManipulationContainer(ManipulationContainer genericManipulationContainer)
        {
            if (genericManipulationContainer == null)
            { throw new ArgumentNullException("genericManipulationContainer"); }

            _genericManipulationContainer = genericManipulationContainer;
            genericManipulationContainer.Configuration = this;
        }

        /// <summary>
        /// Removes a ManipulationContainer from a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void RevertGenericManipulationContainer()
        {
            if (_genericManipulationContainer == null)
            { return; }

            _genericManipulationContainer.ClearManipulationRule();
            _genericManipulationContainer = null;
        }
        #endregion
        #endregion

        #region Parsing Configuration Methods

        #region InitialLineContextContainer Management Methods

        /// <summary>
        /// Sets the InitialLineContextContainer on a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void AddInitialLineContextContainer(InitialLineContextContainer initialLineContextContainer)
        {
            if (initialLineContextContainer == null)
            { throw new ArgumentNullException("initialLineContextContainer"); }

            _initialLineContextContainer = initialLineContextContainer;
            initialLineContextContainer.Configuration = this;
        }
        /// <summary>
        /// Removes the InitialLineContextContainer from a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void RevertInitialLineContextContainer()
        {
            if (_initialLineContextContainer == null)
            { return; }

            _initialLineContextContainer.ClearInitialLineContext();
            _initialLineContextContainer = null;
        }

        #endregion

        #endregion

        #region Classification Configuration Methods

        #region ManipulationOrTransformation Management Methods

        #region OrganisationTransformation Management Methods
        // ---- Management method(s) -----

        /// <summary>
        /// Adds a TransformationRule to the OrganisationTransformationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void AddOrganisationTransformationRule(Transformation transformationRule)
        {
            if (transformationRule == null) { throw new ArgumentNullException("transformationRule"); }

            AddOrganisationTransformationRule(transformationRule, false);
        }

        /// <summary>
        /// Adds a TransformationRule to the OrganisationTransformationContainer of a configuration.
        /// </summary>
        public void AddOrganisationTransformationRule(Transformation transformationRule, bool isLocalizing)
        {
            if (transformationRule == null)
            { throw new ArgumentNullException("transformationRule"); }

            _organisationTransformationContainer.AddTransformationRule(transformationRule, isLocalizing);
        }

        /// <summary>
        /// Updates a TransformationRule to the OrganisationTransformationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void UpdateOrganisationTransformationRule(Transformation transformationRule)
        {
            if (transformationRule == null)
            { throw new ArgumentNullException("transformationRule"); }

            _organisationTransformationContainer.UpdateTransformationRule(transformationRule);
        }

        /// <summary>
        /// Removes a TransformationRule from the OrganisationTransformationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void RemoveOrganisationTransformationRule(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            { throw new ArgumentException("Invalid GUID.", "guid"); }

            _organisationTransformationContainer.RemoveTransformationRule(guid);
        }

        /// <summary>
        /// Swaps a TransformationRule from the OrganisationTransformationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void SwapOrganisationTransformationRule(Transformation transformationRule, bool withPrevious)
        {
            if (transformationRule == null)
            { throw new ArgumentNullException("transformationRule"); }

            _organisationTransformationContainer.SwapTransformationRule(transformationRule, withPrevious);
        }

        /// <summary>
        /// Sets a TransformationContainer on a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void AddOrganisationTransformationContainer(TransformationContainer organisationTransformationContainer)
        {
            if (organisationTransformationContainer == null)
            { throw new ArgumentNullException("organisationTransformationContainer"); }

            _organisationTransformationContainer = organisationTransformationContainer;
            organisationTransformationContainer.Configuration = this;
        }

        /// <summary>
        /// Removes a TransformationContainer from a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void RevertOrganisationTransformationContainer()
        {
            if (_organisationTransformationContainer == null)
            { return; }

            _organisationTransformationContainer.ClearTransformationRule();
            _organisationTransformationContainer = null;
        }

        #endregion

        #region NameTransformation Management Methods

        /// <summary>
        /// Adds transformation rule to name transformation container.
        /// </summary>
        /// <param name="nameTransformation">Name transformation to be added</param>
        public void AddNameTransformationRule(Transformation nameTransformation)
        {
            // No null check is made here; the overload below throws for a null rule.
            AddNameTransformationRule(nameTransformation, false);
        }

        /// <summary>
        /// Adds transformation rule to name transformation container.
        /// </summary>
        /// <param name="nameTransformation">Name transformation to be added</param>
        public void AddNameTransformationRule(Transformation nameTransformation, bool isLocalizing)
        {
            if (nameTransformation == null)
            { throw new ArgumentNullException("nameTransformation"); }

            _nameTransformationContainer.AddTransformationRule(nameTransformation, isLocalizing);
        }

        /// <summary>
        /// Updates a TransformationRule to the NameTransformationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void UpdateNameTransformationRule(Transformation transformationRule)
        {
            if (transformationRule == null)
            { throw new ArgumentNullException("transformationRule"); }

            _nameTransformationContainer.UpdateTransformationRule(transformationRule);
        }

        /// <summary>
        /// Removes a TransformationRule to the NameTransformationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void RemoveNameTransformationRule(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            { throw new ArgumentException("Invalid GUID.", "guid"); }

            _nameTransformationContainer.RemoveTransformationRule(guid);
        }

        /// <summary>
        /// Swaps a TransformationRule to the NameTransformationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void SwapNameTransformationRule(Transformation transformationRule, bool withPrevious)
        {
            if (transformationRule == null)
            { throw new ArgumentNullException("transformationRule"); }

            _nameTransformationContainer.SwapTransformationRule(transformationRule, withPrevious);
        }

        /// <summary>
        /// Sets a TransformationContainer on a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void AddNameTransformationContainer(TransformationContainer nameTransformationContainer)
        {
            if (nameTransformationContainer == null)
            { throw new ArgumentNullException("nameTransformationContainer"); }

            _nameTransformationContainer = nameTransformationContainer;
            nameTransformationContainer.Configuration = this;
        }

        /// <summary>
        /// Removes a TransformationContainer from a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void RevertNameTransformationContainer()
        {
            if (_nameTransformationContainer == null)
            { return; }

            _nameTransformationContainer.ClearTransformationRule();
            _nameTransformationContainer = null;
        }

        #endregion

        #region NameManipulation Management Methods

        /// <summary>
        /// Sets name manipulation container
        /// </summary>
        /// <param name="nameManipulationContainer">Name manipulation container</param>
        public void AddNameManipulationContainer(ManipulationContainer nameManipulationContainer)
        {
            if (nameManipulationContainer == null)
            { throw new ArgumentNullException("nameManipulationContainer"); }

            _nameManipulationContainer = nameManipulationContainer;
            nameManipulationContainer.Configuration = this;
        }

        /// <summary>
        /// Removes name manipulation container
        /// </summary>
        public void RevertNameManipulationContainer()
        {
            if (_nameManipulationContainer == null)
            { return; }

            _nameManipulationContainer.ClearManipulationRule();
            _nameManipulationContainer = null;
            // Reverting name manipulations also drops the name transformations. Reverting name
            // transformations alone does not touch the manipulations.
            RevertNameTransformationContainer();
        }

        /// <summary>
        /// Adds manipulation rule to name manipulation container
        /// </summary>
        /// <param name="nameManipulation">Name manipulation rule</param>
        public void AddNameManipulationRule(Manipulation nameManipulation)
        {
            if (nameManipulation == null)
            { throw new ArgumentNullException("nameManipulation"); }

            // This behaves the same as the overload with isLocalizing set to false.
            _nameManipulationContainer.AddManipulationRule(nameManipulation, false);
        }

        /// <summary>
        /// Adds manipulation rule to name manipulation container
        /// </summary>
        /// <param name="nameManipulation">Name manipulation rule</param>
        public void AddNameManipulationRule(Manipulation nameManipulation, bool isLocalizing)
        {
            if (nameManipulation == null)
            { throw new ArgumentNullException("nameManipulation"); }

            _nameManipulationContainer.AddManipulationRule(nameManipulation, isLocalizing);
        }

        /// <summary>
        /// Updates a ManipulationRule to the NameManipulationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void UpdateNameManipulationRule(Manipulation nameManipulation)
        {
            if (nameManipulation == null)
            { throw new ArgumentNullException("nameManipulation"); }

            _nameManipulationContainer.UpdateManipulationRule(nameManipulation);
        }

        /// <summary>
        /// Removes a ManipulationRule to the NameManipulationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void RemoveNameManipulationRule(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            { throw new ArgumentException("Invalid GUID.", "guid"); }

            _nameManipulationContainer.RemoveManipulationRule(guid);
        }

        /// <summary>
        /// Swaps a ManipulationRule to the NameManipulationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void SwapNameManipulationRule(Manipulation nameManipulation, bool withPrevious)
        {
            if (nameManipulation == null)
            { throw new ArgumentNullException("nameManipulation"); }

            _nameManipulationContainer.SwapManipulationRule(nameManipulation, withPrevious);
        }

        #endregion

        #region PremiseAndStreetTransformation Management Methods

        /// <summary>
        /// Sets premise and street transformation container
        /// </summary>
        /// <param name="premiseAndStreetTransformationContainer">Premise and street transformation container</param>
        public void AddPremiseAndStreetTransformationContainer(TransformationContainer premiseAndStreetTransformationContainer)
        {
            if (premiseAndStreetTransformationContainer == null)
            { throw new ArgumentNullException("premiseAndStreetTransformationContainer"); }

            _premiseAndStreetTransformationContainer = premiseAndStreetTransformationContainer;
            premiseAndStreetTransformationContainer.Configuration = this;
        }

        /// <summary>
        /// Removes premise and street transformation container and premise and street manipulation container
        /// </summary>
        public void RevertPremiseAndStreetTransformationContainer()
        {
            if (_premiseAndStreetTransformationContainer == null)
            { return; }

            _premiseAndStreetTransformationContainer.ClearTransformationRule();
            // The field is nulled before the call into the manipulation revert. When that revert
            // calls back here, the guard sees null and returns, so the mutual calls stop after one
            // round.
            _premiseAndStreetTransformationContainer = null;
            // Reverting street transformations also reverts street manipulations. The two
            // containers are always dropped together.
            RevertPremiseAndStreetManipulationContainer();
        }

        /// <summary>
        /// Adds a transformation rule to premise and street transformation container
        /// </summary>
        /// <param name="premiseAndStreetTransformation">Premise and street transformation rule</param>
        public void AddPremiseAndStreetTransformationRule(Transformation premiseAndStreetTransformation)
        {
            if (premiseAndStreetTransformation == null)
            { throw new ArgumentNullException("premiseAndStreetTransformation"); }

            _premiseAndStreetTransformationContainer.AddTransformationRule(premiseAndStreetTransformation, false);
        }

        /// <summary>
        /// Adds a transformation rule to premise and street transformation container
        /// </summary>
        /// <param name="premiseAndStreetTransformation">Premise and street transformation rule</param>
        public void AddPremiseAndStreetTransformationRule(Transformation premiseAndStreetTransformation, bool isLocalizing)
        {
            if (premiseAndStreetTransformation == null)
            { throw new ArgumentNullException("premiseAndStreetTransformation"); }

            _premiseAndStreetTransformationContainer.AddTransformationRule(premiseAndStreetTransformation, isLocalizing);
        }

        /// <summary>
        /// Updates a TransformationRule to the PremiseAndStreetTransformationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void UpdatePremiseAndStreetTransformationRule(Transformation transformationRule)
        {
            if (transformationRule == null)
            { throw new ArgumentNullException("transformationRule"); }

            _premiseAndStreetTransformationContainer.UpdateTransformationRule(transformationRule);
        }

        /// <summary>
        /// Removes a TransformationRule to the PremiseAndStreetTransformationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void RemovePremiseAndStreetTransformationRule(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            { throw new ArgumentException("Invalid GUID.", "guid"); }

            _premiseAndStreetTransformationContainer.RemoveTransformationRule(guid);
        }

        /// <summary>
        /// Swaps a TransformationRule to the PremiseAndStreetTransformationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void SwapPremiseAndStreetTransformationRule(Transformation transformationRule, bool withPrevious)
        {
            if (transformationRule == null)
            { throw new ArgumentNullException("transformationRule"); }

            _premiseAndStreetTransformationContainer.SwapTransformationRule(transformationRule, withPrevious);
        }

        #endregion

        #region PremiseAndStreetManipulation Management Methods

        /// <summary>
        /// Sets premise and street manipulation container
        /// </summary>
        /// <param name="premiseAndStreetManipulationContainer">Premise and street manipulation container</param>
        public void AddPremiseAndStreetManipulationContainer(ManipulationContainer premiseAndStreetManipulationContainer)
        {
            if (premiseAndStreetManipulationContainer == null)
            { throw new ArgumentNullException("premiseAndStreetManipulationContainer"); }

            _premiseAndStreetManipulationContainer = premiseAndStreetManipulationContainer;
            premiseAndStreetManipulationContainer.Configuration = this;
        }

        /// <summary>
        /// Removes premise and street manipulation container and premise and street transformation container
        /// </summary>
        public void RevertPremiseAndStreetManipulationContainer()
        {
            if (_premiseAndStreetManipulationContainer == null)
            { return; }

            _premiseAndStreetManipulationContainer.ClearManipulationRule();
            // The field is nulled first, so the call back from the transformation revert hits this
            // method's null guard and ends the recursion.
            _premiseAndStreetManipulationContainer = null;
            // Reverting street manipulations also drops the street transformations.
            RevertPremiseAndStreetTransformationContainer();
        }

        /// <summary>
        /// Adds a manipulation rule to premise and street manipulation container
        /// </summary>
        /// <param name="premiseAndStreetManipulation">premise and street manipulation rule</param>
        public void AddPremiseAndStreetManipulationRule(Manipulation premiseAndStreetManipulation)
        {
            if (premiseAndStreetManipulation == null)
            { throw new ArgumentNullException("premiseAndStreetManipulation"); }

            _premiseAndStreetManipulationContainer.AddManipulationRule(premiseAndStreetManipulation, false);
        }

        /// <summary>
        /// Adds a manipulation rule to premise and street manipulation container
        /// </summary>
        /// <param name="premiseAndStreetManipulation">premise and street manipulation rule</param>
        public void AddPremiseAndStreetManipulationRule(Manipulation premiseAndStreetManipulation, bool isLocalizing)
        {
            if (premiseAndStreetManipulation == null)
            { throw new ArgumentNullException("premiseAndStreetManipulation"); }

            _premiseAndStreetManipulationContainer.AddManipulationRule(premiseAndStreetManipulation, isLocalizing);
        }

        /// <summary>
        /// Updates a ManipulationRule to the PremiseAndStreetManipulationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void UpdatePremiseAndStreetManipulationRule(Manipulation premiseAndStreetManipulation)
        {
            if (premiseAndStreetManipulation == null)
            { throw new ArgumentNullException("premiseAndStreetManipulation"); }

            _premiseAndStreetManipulationContainer.UpdateManipulationRule(premiseAndStreetManipulation);
        }

        /// <summary>
        /// Removes a ManipulationRule to the PremiseAndStreetManipulationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void RemovePremiseAndStreetManipulationRule(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            { throw new ArgumentException("Invalid GUID.", "guid"); }

            _premiseAndStreetManipulationContainer.RemoveManipulationRule(guid);
        }

        /// <summary>
        /// Swaps a ManipulationRule to the PremiseAndStreetManipulationContainer of a configuration.
        /// </summary>
        /// <remarks>
        /// This method should never be called directly by customers. Instead, they must use the Configuration 
        /// instance given from the IConfigurationProvider instance.
        /// </remarks>
        public void SwapPremiseAndStreetManipulationRule(Manipulation premiseAndStreetManipulation, bool withPrevious)
        {
            if (premiseAndStreetManipulation == null)
            { throw new ArgumentNullException("premiseAndStreetManipulation"); }

            _premiseAndStreetManipulationContainer.SwapManipulationRule(premiseAndStreetManipulation, withPrevious);
        }

        #endregion

        #region GazetteerSetting Management Methods

        /// <summary>
        /// Updates gazetteer settings for a configuration.
        /// </summary>
        /// <param name="gazetteerSettings">Gazetteer settings</param>
        public void UpdateGazetteerSettings(GazetteerSettings gazetteerSettings)
        {
            if (gazetteerSettings == null)
                throw new ArgumentNullException("gazetteerSettings");

            // NOTE: We do not want to localize (e.g. copy) the settings, therefore we only work
            // with the local instance of the gazetteer settings.
            // NOTE: Just like the UpdateGazetteerSettings, the property side effects are needed
            _gazetteerSettings = gazetteerSettings;
            // The settings object is shared, not copied. Its Configuration now points at this
            // level even if another level also holds it.
            _gazetteerSettings.Configuration = this;
        }

        #endregion

        #endregion

        #region LayoutFormat Management Methods

        /// <summary>
        /// Adds a layout format to a configuration.
        /// </summary>
        /// <param name="layoutFormat">The layout format to add to a configuration.</param>
        public void AddLayoutFormat(LayoutFormat layoutFormat)
        {
            if (layoutFormat == null)
            { throw new ArgumentNullException("layoutFormat"); }

            // NOTE: We do not want to localize (e.g. copy) the parents layout formats, therefore we... 
            // ... only work with the local dictionary of layout formats.
            // NOTE: Just like the AddLayoutFormat, the property side effects are needed
            LocalLayoutFormats.Add(layoutFormat.Name, layoutFormat);
            layoutFormat.Configuration = this;
        }

        /// <summary>
        /// Updates a layout format from a configuration.
        /// </summary>
        /// <param name="layoutFormat">The layout format to update from a configuration.</param>
        /// <exception cref="System.InvalidOperationException">The method has been called to update...
        /// ... a non existing layout format. Please use the AddLayoutFormat method instead.</exception>
        public void UpdateLayoutFormat(LayoutFormat layoutFormat)
        {
            if (layoutFormat == null)
            { throw new ArgumentNullException("layoutFormat"); }

            // NOTE: We do not want to localize (e.g. copy) the parents layout formats, therefore we... 
            // ... only work with the local dictionary of layout formats.
            if (!LocalLayoutFormats.ContainsKey(layoutFormat.Name))
            { throw new InvalidOperationException("Unable to update non-existing layout format."); }
            // Only names that already exist can be updated; new ones must go through
            // AddLayoutFormat.
            LocalLayoutFormats[layoutFormat.Name] = layoutFormat;

            // NOTE: Just like the AddLayoutFormat, the property side effects are needed
            layoutFormat.Configuration = this;
        }

        /// <summary>
        /// Removes a layout format from a configuration.
        /// </summary>
        /// <param name="layoutName">The name of the layout format to remove from a configuration.</param>
        public void RemoveLayoutFormat(string layoutName)
        {
            if (string.IsNullOrEmpty(layoutName))
            { throw new ArgumentException("Layout name is null or empty.", "layoutName"); }

            // NOTE: We do not want to localize (e.g. copy) the parents layout formats, therefore we... 
            // ... only work with the local dictionary of layout formats.
            LocalLayoutFormats.Remove(layoutName);

            // This relies on DefaultLayoutName not being null. The constructor sets it to an empty
            // string, but the setter accepts null.
            if (DefaultLayoutName.Equals(layoutName))
            { DefaultLayoutName = string.Empty; }
        }

        #endregion

        #region PremiseAndStreet Management Methods

        /// <summary>
        /// Removes premise and street containers
        /// </summary>
        public void RevertPremiseAndStreetContainers()
        {
            // This clears both containers directly, without going through the paired Revert
            // methods.
            if (_premiseAndStreetManipulationContainer != null)
            {
                _premiseAndStreetManipulationContainer.ClearManipulationRule();
                _premiseAndStreetManipulationContainer = null;
            }

            if (_premiseAndStreetTransformationContainer != null)
            {
                _premiseAndStreetTransformationContainer.ClearTransformationRule();
                _premiseAndStreetTransformationContainer = null;
            }
        }

        #endregion

        #region Context Methods

        /// <summary>
        /// Loads country spotting lookup.
        /// </summary>
        /// <param name="tokenLookupName">Token lookup name</param>
        /// <returns>Country spotting lookup</returns>
        public IDictionary<string, IEnumerable<CountryTokenLookup>> LoadCountrySpottingLookupDictionary(string tokenLookupName)
        {
            if (string.IsNullOrWhiteSpace(tokenLookupName))
            { throw new ArgumentNullException("tokenLookupName"); }

            // _context is not serialized, so after deserialization it is null until the Context
            // property is set. That applies to all three loaders.
            return _context.LoadCountrySpottingLookupDictionary(tokenLookupName);
        }

        /// <summary>
        /// Loads country spotting lookup.
        /// </summary>
        /// <param name="tokenLookupName">Token lookup name</param>
        /// <returns>Country spotting lookup</returns>
        public IEnumerable<CountryTokenLookup> LoadCountrySpottingLookups(string tokenLookupName)
        {
            if (string.IsNullOrWhiteSpace(tokenLookupName))
            { throw new ArgumentNullException("tokenLookupName"); }

            return _context.LoadCountrySpottingLookups(tokenLookupName);
        }

        /// <summary>
        /// Loads gazetteer tokens.
        /// </summary>
        /// <returns>Gazetteer tokens</returns>
        public IDictionary<string, GazetteerResource> LoadGazetteerTokens()
        {
            // The gazetteer lookup is keyed by this configuration's Name, so renaming a level
            // changes which lookups load.
            return _context.LoadGazetteerLookups(Name);
        }

        #endregion

        #endregion

        #endregion

        #region Internal Methods

        /// <summary>
        /// Copies the parent configurations token pattern definitions to self
        /// </summary>
        internal void LocalizePatternDefinitionContainer()
        {
            if (_patternDefinitionContainer != null)
            { return; }

            Configuration parentConfiguration = this;
            // The guard above means this level's field is null, so the loop effectively starts at
            // the parent. A chain with no pattern container anywhere ends in a
            // NullReferenceException on a null Parent.
            while (parentConfiguration._patternDefinitionContainer == null)
            { parentConfiguration = parentConfiguration.Parent; }

            // The container must be assigned before the loop, because AddPatternDefinition writes
            // into _patternDefinitionContainer.
            _patternDefinitionContainer = new PatternDefinitionContainer();
            _patternDefinitionContainer.Configuration = this;

            foreach (PatternDefinition parentPatternDefinition in parentConfiguration._patternDefinitionContainer.PatternDefinitions.Values)
            {
                // Each parent definition is copied, so later edits at this level leave the
                // parent's definitions untouched.
                PatternDefinition patternDefinition = new PatternDefinition(parentPatternDefinition);
                AddPatternDefinition(patternDefinition);
            }
        }

        /// <summary>
        /// Copies the parent configurations token and pattern rule container to self
        /// </summary>
        /// <param name="excludedTokenContextKeys">Token context keys to be excluded</param>
        /// <param name="excludedDerivedInfluenceKeys">Derived influence keys to be excluded</param>
        internal void LocalizeTokenContextRuleContainer(string[] excludedTokenContextKeys = null, string[] excludedDerivedInfluenceKeys = null)
        {
            if (_tokenContextRuleContainer != null)
            { return; }

            Configuration parentConfiguration = this;
            // This needs some ancestor with a token context container; otherwise Parent runs out
            // to null and this throws.
            while (parentConfiguration._tokenContextRuleContainer == null)
            { parentConfiguration = parentConfiguration.Parent; }

            // The container is assigned before copying because AddDerivedInfluenceRuleSet and
            // AddTokenContextRuleSet write to this field.
            _tokenContextRuleContainer = new TokenContextRuleContainer();
            _tokenContextRuleContainer.Configuration = this;

            //DerivedInfluenceRuleSet copy rule
            var parentTokenContextRuleContainer = parentConfiguration._tokenContextRuleContainer;
            foreach (DerivedInfluenceRuleSet parentRule in parentTokenContextRuleContainer.DerivedInfluenceRuleSets.Values)
            {
                // A null exclusion array copies everything. Keys are matched by exact,
                // case-sensitive string equality.
                if (excludedDerivedInfluenceKeys == null || !Array.Exists(excludedDerivedInfluenceKeys, element => element == parentRule.Key))
                {
                    DerivedInfluenceRuleSet tokenContextCopy = new DerivedInfluenceRuleSet(parentRule);
                    AddDerivedInfluenceRuleSet(tokenContextCopy);
                }
            }

            //TokenContextRuleSet copy rules
            foreach (TokenContextRuleSet parentRule in parentTokenContextRuleContainer.TokenContextRuleSets.Values)
            {
                if (excludedTokenContextKeys == null || !Array.Exists(excludedTokenContextKeys, element => element == parentRule.Key))
                {
                    TokenContextRuleSet tokenContextCopy = new TokenContextRuleSet(parentRule);
                    AddTokenContextRuleSet(tokenContextCopy);
                }
            }
        }

        /// <summary>
        /// Copies the parent configurations manipulation container to self
        /// </summary>
        /// <param name="excludedKeys">Generic manipulation keys to be excluded</param>
        internal void LocalizeGenericManipulationContainer(string[] excludedKeys = null)
        {
            if (_genericManipulationContainer != null)
            { return; }

            Configuration parentConfiguration = this;
            while (parentConfiguration._genericManipulationContainer == null)
            { parentConfiguration = parentConfiguration.Parent; }

            _genericManipulationContainer = new ManipulationContainer();
            _genericManipulationContainer.Configuration = this;

            // Apply manipulation rule (order by execution order)
            foreach (Manipulation parentManipulation in parentConfiguration._genericManipulationContainer.Manipulations.Values.OrderBy(e => e.ExecutionOrder))
            {
                if (excludedKeys == null || !Array.Exists(excludedKeys, element => element == parentManipulation.Key))
                {
                    // The copy is rebuilt field by field. MatchLines and OutputLines are copied
                    // into new arrays, while EventNumbers is passed on as it is.
                    Manipulation manipulationCopy = new Manipulation(parentManipulation.Key, parentManipulation.EventNumbers, parentManipulation.MatchLines.ToArray(),
                        parentManipulation.OutputLines.ToArray(), parentManipulation.Description, parentManipulation.ExecutionOrder);

                    // This uses the single-argument add, so the container's own add behaviour
                    // decides the final placement.
                    AddGenericManipulationRule(manipulationCopy);
                }
            }
        }

        /// <summary>
        /// Copies the parent initial line context container to self
        /// </summary>
        /// <param name="excludedKeys">Initial line context keys to be excluded</param>
        internal void LocalizeInitializeLineContextContainer(string[] excludedKeys = null)
        {
            if (_initialLineContextContainer != null)
            { return; }

            Configuration parentConfiguration = this;
            while (parentConfiguration._initialLineContextContainer == null)
            { parentConfiguration = parentConfiguration.Parent; }

            _initialLineContextContainer = new InitialLineContextContainer();
            // The container is set before copying because AddInitialLineContext writes into
            // _initialLineContextContainer.
            _initialLineContextContainer.Configuration = this;

            foreach (InitialLineContext parentInitialLineContext in parentConfiguration._initialLineContextContainer.InitialLineContexts.Values)
            {
                if (excludedKeys == null || !Array.Exists(excludedKeys, element => element == parentInitialLineContext.Key))
                {
                    // The copy is built only from LineContextRules; no other property of the
                    // parent context is passed on.
                    InitialLineContext initialLineContextCopy = new InitialLineContext(parentInitialLineContext.LineContextRules);
                    AddInitialLineContext(initialLineContextCopy);
                }
            }
        }

        /// <summary>
        /// Copies the parent configurations transformation container to self
        /// </summary>
        /// <param name="excludedKeys">Organisation transformation keys to be excluded</param>
        internal void LocalizedOrganisationTransformationContainer(string[] excludedKeys = null)
        {
            // Parameter expression for access to this
            var thisParam = System.Linq.Expressions.Expression.Parameter(typeof(Configuration), "c");

            // Expression that gets for configuration class organisation transformation container
            var fieldExpression = System.Linq.Expressions.Expression.Lambda<Func<Configuration, TransformationContainer>>
                (System.Linq.Expressions.Expression.Field(thisParam, typeof(Configuration).GetField("_organisationTransformationContainer",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)), thisParam);

            // Expression that calls configuration class AddOrganisationTransformationRule method
            thisParam = System.Linq.Expressions.Expression.Parameter(typeof(Configuration), "c");
            // This lambda is only handed to ClassHelper to identify the Add method; it is never
            // compiled in this class. The null and false constants exist only so the call matches
            // the (Transformation, bool) overload. The method name string must track any rename.
            var addMethodExpression = System.Linq.Expressions.Expression.Lambda<Action<Configuration>>(
                System.Linq.Expressions.Expression.Call(
                thisParam, typeof(Configuration).GetMethod("AddOrganisationTransformationRule",
                new Type[] { typeof(Transformation), typeof(bool) }), System.Linq.Expressions.Expression.Constant(null, typeof(Transformation)),
                    System.Linq.Expressions.Expression.Constant(false, typeof(bool))), thisParam);

            // Pass the expressions
            LocalizeTransformationContainer(fieldExpression, addMethodExpression, excludedKeys);
        }

        /// <summary>
        /// Copies the parent configurations name transformation container to self
        /// </summary>
        /// <param name="excludedKeys">Name transformation keys to be excluded</param>
        internal void LocalizeNameTransformationContainer(string[] excludedKeys = null)
        {
            // Parameter expression for access to this
            var thisParam = System.Linq.Expressions.Expression.Parameter(typeof(Configuration), "c");

            // Expression that gets for configuration class name transformation container
            var fieldExpression = System.Linq.Expressions.Expression.Lambda<Func<Configuration, TransformationContainer>>
                (System.Linq.Expressions.Expression.Field(thisParam, typeof(Configuration).GetField("_nameTransformationContainer",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)), thisParam);

            // Expression that calls configuration class AddNameTransformationRule method
            thisParam = System.Linq.Expressions.Expression.Parameter(typeof(Configuration), "c");
            // The method is resolved by name and parameter types. Renaming
            // AddNameTransformationRule or changing its signature breaks this at run time, not at
            // compile time.
            var addMethodExpression = System.Linq.Expressions.Expression.Lambda<Action<Configuration>>(
                System.Linq.Expressions.Expression.Call(
                thisParam, typeof(Configuration).GetMethod("AddNameTransformationRule",
                new Type[] { typeof(Transformation), typeof(bool) }), System.Linq.Expressions.Expression.Constant(null, typeof(Transformation)),
                    System.Linq.Expressions.Expression.Constant(false, typeof(bool))), thisParam);

            // Pass the expressions
            LocalizeTransformationContainer(fieldExpression, addMethodExpression, excludedKeys);
        }

        /// <summary>
        /// Copies the parent configurations manipulation container to self
        /// </summary>
        /// <param name="excludedKeys">Name manipulation keys to be excluded</param>
        internal void LocalizeNameManipulationContainer(string[] excludedKeys = null)
        {
            // Parameter expression for access to this
            var thisParam = System.Linq.Expressions.Expression.Parameter(typeof(Configuration), "c");

            // Expression that gets for configuration class name manipulation container
            var fieldExpression = System.Linq.Expressions.Expression.Lambda<Func<Configuration, ManipulationContainer>>
                (System.Linq.Expressions.Expression.Field(thisParam, typeof(Configuration).GetField("_nameManipulationContainer",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)), thisParam);

            // Expression that calls configuration class AddNameManipulationRule method
            thisParam = System.Linq.Expressions.Expression.Parameter(typeof(Configuration), "c");
            // The method is resolved by name as the (Manipulation, bool) overload. The constant
            // arguments only satisfy that signature.
            var addMethodExpression = System.Linq.Expressions.Expression.Lambda<Action<Configuration>>(
                System.Linq.Expressions.Expression.Call(
                thisParam, typeof(Configuration).GetMethod("AddNameManipulationRule",
                new Type[] { typeof(Manipulation), typeof(bool) }), System.Linq.Expressions.Expression.Constant(null, typeof(Manipulation)),
                    System.Linq.Expressions.Expression.Constant(false, typeof(bool))), thisParam);

            // Pass the expressions
            LocalizeManipulationContainer(fieldExpression, addMethodExpression, excludedKeys);
        }

        /// <summary>
        /// Copies the parent configurations premise and street transformation to self
        /// </summary>
        /// <param name="excludedKeys">List of premise and street transformation keys to be excluded</param>
        internal void LocalizePremiseAndStreetTransformationContainer(string[] excludedKeys = null)
        {
            // Parameter expression for access to this
            var thisParam = System.Linq.Expressions.Expression.Parameter(typeof(Configuration), "c");

            // Expression that gets for configuration class premise and street transformation container
            var fieldExpression = System.Linq.Expressions.Expression.Lambda<Func<Configuration, TransformationContainer>>
                (System.Linq.Expressions.Expression.Field(thisParam, typeof(Configuration).GetField("_premiseAndStreetTransformationContainer",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)), thisParam);

            // Expression that calls configuration class AddPremiseAndStreetTransformationRule method
            thisParam = System.Linq.Expressions.Expression.Parameter(typeof(Configuration), "c");
            // The method is resolved by name with the (Transformation, bool) signature, so keep it
            // in step with the method below.
            var addMethodExpression = System.Linq.Expressions.Expression.Lambda<Action<Configuration>>(
                System.Linq.Expressions.Expression.Call(
                thisParam, typeof(Configuration).GetMethod("AddPremiseAndStreetTransformationRule",
                new Type[] { typeof(Transformation), typeof(bool) }), System.Linq.Expressions.Expression.Constant(null, typeof(Transformation)),
                    System.Linq.Expressions.Expression.Constant(false, typeof(bool))), thisParam);

            // Pass the expressions
            LocalizeTransformationContainer(fieldExpression, addMethodExpression, excludedKeys);
        }

        /// <summary>
        /// Copies the parent configurations premise and street manipulation to self
        /// </summary>
        /// <param name="excludedKeys">List of premise and street manipulation keys to be excluded</param>
        internal void LocalizePremiseAndStreetManipulationContainer(string[] excludedKeys = null)
        {
            // Parameter expression for access to this
            var thisParam = System.Linq.Expressions.Expression.Parameter(typeof(Configuration), "c");

            // Expression that gets for configuration class premise and street manipulation container
            var fieldExpression = System.Linq.Expressions.Expression.Lambda<Func<Configuration, ManipulationContainer>>
                (System.Linq.Expressions.Expression.Field(thisParam, typeof(Configuration).GetField("_premiseAndStreetManipulationContainer",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)), thisParam);

            // Expression that calls configuration class AddPremiseAndStreetManipulationRule method
            thisParam = System.Linq.Expressions.Expression.Parameter(typeof(Configuration), "c");
            // The method is resolved by name with the (Manipulation, bool) signature, so keep it
            // in step with the method below.
            var addMethodExpression = System.Linq.Expressions.Expression.Lambda<Action<Configuration>>(
                System.Linq.Expressions.Expression.Call(
                thisParam, typeof(Configuration).GetMethod("AddPremiseAndStreetManipulationRule",
                new Type[] { typeof(Manipulation), typeof(bool) }), System.Linq.Expressions.Expression.Constant(null, typeof(Manipulation)),
                    System.Linq.Expressions.Expression.Constant(false, typeof(bool))), thisParam);

            // Pass the expressions
            LocalizeManipulationContainer(fieldExpression, addMethodExpression, excludedKeys);
        }

        /// <summary>
        /// Copies the parent configurations default layout format to self
        /// </summary>
        internal void LocalizeDefaultLayoutFormat()
        {
            // Note: The local configuration (self) should always override the parents settings
            if (_parent != null)
            { DefaultLayoutName = _parent.DefaultLayoutName; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Copies the parent configurations manipulation container to self
        /// </summary>
        /// <param name="expression">Expression to get manipulation container</param>
        /// <param name="addMethodExpression">Expression to call Add manipulation rule</param>
        /// <param name="excludedKeys">Generic manipulation keys to be excluded</param>
        private void LocalizeManipulationContainer(System.Linq.Expressions.Expression<Func<Configuration, ManipulationContainer>> expression,
            System.Linq.Expressions.Expression<Action<Configuration>> addMethodExpression, string[] excludedKeys = null)
        {
            // Get field info of expression
            var fieldInfo = ClassHelper.GetFieldInfo(expression);

            // Get method info of configuration add manipulation rule methods
            var addManipulationRuleMethod = ClassHelper.GetMethodInfo(addMethodExpression);

            // Check if manipulation container is initialize
            var manipulationContainer = fieldInfo.GetValue(this) as ManipulationContainer;

            // Return it no longer to localize 
            if (manipulationContainer != null) { return; }

            // Find for the manipulation container in parent configuration
            var parentConfiguration = this;
            // The walk starts from this level's parent, because this level's own field was just
            // found null. It climbs until some ancestor holds a container. If no ancestor has one,
            // Parent becomes null and FieldInfo.GetValue throws on the null target, so the root
            // must always carry every container.
            do
            {
                parentConfiguration = parentConfiguration.Parent;
            } while (fieldInfo.GetValue(parentConfiguration) == null);

            // Get manipulation container of parent configuration
            var parentManipulationContainer =
                fieldInfo.GetValue(parentConfiguration) as ManipulationContainer;

            // Set new manipulation container
            manipulationContainer = new ManipulationContainer();
            manipulationContainer.Configuration = this;
            // The new container is stored before any copy is added, because the add methods reach
            // it through the field.
            fieldInfo.SetValue(this, manipulationContainer);

            // Tracking New Execution Order
            List<int> excludedOrders = new List<int>();

            // Apply manipulation rule
            foreach (Manipulation parentManipulation in parentManipulationContainer.Manipulations.Values)
            {
                // Excluded rules are skipped, and the order of every excluded rule is
                // remembered for the renumbering below.
                if (excludedKeys != null && Array.Exists(excludedKeys, element => element == parentManipulation.Key))
                {
                    excludedOrders.Add(parentManipulation.ExecutionOrder);
                    continue;
                }

                Manipulation manipulationCopy =
                    new Manipulation(parentManipulation);

                // Each copy goes through the resolved Add...Rule(rule, bool) method with
                // isLocalizing set to true. The method was chosen by name and exact signature, so
                // renaming it or changing its parameter list only fails at run time.
                addManipulationRuleMethod.Invoke(this, new object[] { manipulationCopy, true });
            }

            // Update the new execution orders
            foreach (KeyValuePair<string, Manipulation> entry in manipulationContainer.Manipulations)
            {
                // This closes the gap left by an exclusion. For example, parent orders 1, 2, 3, 4
                // with the rule at 2 excluded give copies at 1, 3, 4, which become 1, 2, 3. Rules
                // below the excluded order keep their numbers.
                entry.Value.ExecutionOrder -= excludedOrders.Count(order => order < entry.Value.ExecutionOrder);
            }
        }

        /// <summary>
        /// Copies the parent configurations transformation container to self
        /// </summary>
        /// <param name="expression">Expression to get transformation container</param>
        /// <param name="addMethodExpression">Expression to call Add transformation rule</param>
        /// <param name="excludedKeys">Transformation keys to be excluded</param>
        private void LocalizeTransformationContainer(System.Linq.Expressions.Expression<Func<Configuration, TransformationContainer>> expression,
            System.Linq.Expressions.Expression<Action<Configuration>> addMethodExpression, string[] excludedKeys = null)
        {
            // Get field info of expression
            var fieldInfo = ClassHelper.GetFieldInfo(expression);

            // Get method info of configuration add transformation rule methods
            var addTransformationRuleMethod = ClassHelper.GetMethodInfo(addMethodExpression);

            // Check if transformation container is initialize
            var transformationContainer = fieldInfo.GetValue(this) as TransformationContainer;

            // Return it no longer to localize 
            if (transformationContainer != null) { return; }

            // Find for the transformation container in parent configuration
            var parentConfiguration = this;
            // Same parent walk as in the manipulation case. It needs an ancestor that holds this
            // container, or GetValue on a null Parent throws.
            do
            {
                parentConfiguration = parentConfiguration.Parent;
            } while (fieldInfo.GetValue(parentConfiguration) == null);

            // Get transformation container of parent configuration
            var parentTransformationContainer =
                fieldInfo.GetValue(parentConfiguration) as TransformationContainer;

            // Set new transformation container
            transformationContainer = new TransformationContainer();
            transformationContainer.Configuration = this;
            // The new container is stored first so that the invoked add method finds it on this
            // level.
            fieldInfo.SetValue(this, transformationContainer);

            // Tracking New Execution Order
            List<int> excludedOrders = new List<int>();

            // Apply transformation rule
            foreach (Transformation parentTransformation in parentTransformationContainer.Transformations.Values)
            {
                // The order of every excluded transformation is kept, and each later rule
                // moves down by the number of excluded rules before it.
                if (excludedKeys != null && Array.Exists(excludedKeys, element => element == parentTransformation.Key))
                {
                    excludedOrders.Add(parentTransformation.ExecutionOrder);
                    continue;
                }

                Transformation transformationCopy =
                    new Transformation(parentTransformation);

                // Copies are added with isLocalizing set to true through the method resolved from
                // the expression. That method's name and (Transformation, bool) signature must
                // stay as written.
                addTransformationRuleMethod.Invoke(this, new object[] { transformationCopy, true });
            }

            // Update the new execution orders
            foreach (KeyValuePair<string, Transformation> entry in transformationContainer.Transformations)
            {
                // Example: orders 1, 2, 3 with 1 excluded become 1, 2 for the remaining two rules.
                entry.Value.ExecutionOrder -= excludedOrders.Count(order => order < entry.Value.ExecutionOrder);
            }
        }

        #endregion
    }
}
