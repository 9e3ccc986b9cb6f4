namespace Synonor.Drademex.Standardize.Normalization
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// The class acts as model to hold values from normalization dictionary. It also stores the additional values if specified.
    /// </summary>
    public class NormalizationProperty
    {
        /// <summary>
        /// Backing store for the additional properties; keys compare with the default ordinal,
        /// case-sensitive comparer.
        /// </summary>
        private Dictionary<string, string> _additionalProperties;

        /// <summary>
        /// Initializes a new instance of the <see cref="NormalizationProperty"/> class.
        /// </summary>
        public NormalizationProperty()
        {
            // Every string property starts empty rather than null, so callers such as the
            // normalizer can test with IsNullOrEmpty alone.
            Value = string.Empty;
            LookupStandardSpelling = string.Empty;
            StandardAbbreviation = string.Empty;
            StandardSpelling = string.Empty;
            PrimaryLanguage = string.Empty;
            _additionalProperties = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets or sets token value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets standard spelling of token.
        /// </summary>
        public string StandardSpelling { get; set; }

        /// <summary>
        /// Gets or sets standard abbreviation of token.
        /// </summary>
        public string StandardAbbreviation { get; set; }

        /// <summary>
        /// Gets or sets language.
        /// </summary>
        public string PrimaryLanguage { get; set; }

        /// <summary>
        /// Gets additional properties if stored, in form of a key-value pair, as configured.
        /// </summary>
        public ReadOnlyDictionary<string, string> AdditionalProperties
        {
            get
            {
                // A new read-only wrapper is built on each call; it is a live view, so later
                // AddAdditionalProperty calls show through it.
                return new ReadOnlyDictionary<string, string>(_additionalProperties);
            }
        }

        /// <summary>
        /// Internal and not exposed to callers; it starts empty like the public spellings.
        /// </summary>
        internal string LookupStandardSpelling { get; set; }

        /// <summary>
        /// Adds an additional property for current instance of <see cref="NormalizationProperty"/>.
        /// </summary>
        /// <param name="propertyName">Name of additional property.</param>
        /// <param name="value">Value of property.</param>
        public void AddAdditionalProperty(string propertyName, string value)
        {
            // Indexer assignment, so adding an existing name overwrites the old value instead of
            // throwing.
            _additionalProperties[propertyName] = value;
        }

        /// <summary>
        /// Gets value as stored for properties configured.
        /// </summary>
        /// <param name="propertyName">Name of additional property.</param>
        /// <returns>The value stored for the configured property.</returns>
        public string GetAdditionalProperty(string propertyName)
        {
            // Returns null, not an empty string, for an unknown name, so callers can tell "not
            // configured" from "configured as empty".
            if (_additionalProperties.ContainsKey(propertyName))
            {
                return _additionalProperties[propertyName];
            }

            return null;
        }
    }
}
