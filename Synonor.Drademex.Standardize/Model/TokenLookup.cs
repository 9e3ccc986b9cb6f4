using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Synonor.Drademex.Standardize.Localization;
using Synonor.Drademex.Standardize.Model.Validator;
using Synonor.Drademex.Standardize.Properties;
using Synonor.Drademex.Standardize.Standardization;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Entity class for Token Lookup.
    /// </summary>
    [Serializable]
    public class TokenLookup
    {
        /// <summary>
        /// Regex for multi constraint pattern
        /// </summary>
        private const string MultiConstraintRegex = @"(?<PrefixContraint>(\{[^\}]+\})|\*|)(?<Value>[^\{\}\*]+)(?<SuffixContraint>(\{[^\}]+\})|\*|)";

        /// <summary>
        /// Prefix constraint name
        /// </summary>
        private const string PrefixContraintName = "PrefixContraint";

        /// <summary>
        /// Suffix constraint name
        /// </summary>
        private const string SuffixContraintName = "SuffixContraint";

        /// <summary>
        /// Value name
        /// </summary>
        private const string ValueName = "Value";

        /// <summary>
        /// Value string.
        /// </summary>
        private string _value;

        /// <summary>
        /// Standard spelling string.
        /// </summary>
        private string _standardSpelling;

        /// <summary>
        /// Standard abbreviation string.
        /// </summary>
        private string _standardAbbreviation;

        /// <summary>
        /// Primary language.
        /// </summary>
        private string _primaryLanguage;

        /// <summary>
        /// Confidence.
        /// </summary>
        private int? _confidence;

        /// <summary>
        /// Event.
        /// </summary>
        private uint? _event;

        /// <summary>
        /// Additional Properties
        /// </summary>
        private readonly Dictionary<string, String> _additionalProperties;

        /// <summary>
        /// Initializes a new instance of the <see cref="TokenLookup"/> class.
        /// </summary>
        public TokenLookup()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TokenLookup"/> class.
        /// </summary>
        /// <param name="value">The Lookup Token value</param>
        public TokenLookup(string value)
        {
            // Setting Value also recomputes Type, so Type always follows the latest value.
            Value = value;
            _additionalProperties = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets the type of the token.
        /// </summary>
        /// <value>The type of the token.</value>
        public TokenType Type { get; private set; }

        /// <summary>
        /// Gets or sets the value of the token.
        /// </summary>
        /// <value>The value of the token.</value>
        [Required]
        [Length(0, 105)]
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                SetTokenType(value);
            }
        }

        /// <summary>
        /// Gets or sets the confidence value.
        /// </summary>
        /// <value>Confidence</value>
        public int? Confidence
        {
            get
            {
                return _confidence;
            }
            set
            {
                _confidence = value;
            }
        }

        /// <summary>
        /// Gets or sets the event number.
        /// </summary>
        /// <value>Event number</value>
        [CLSCompliant(false)]
        public uint? EventNumber
        {
            get
            {
                return _event;
            }
            set
            {
                _event = value;
            }
        }

        /// <summary>
        /// Gets or sets the standard spelling.
        /// </summary>
        /// <value>The standard spelling.</value>
        public string StandardSpelling
        {
            get
            {
                return _standardSpelling;
            }
            set
            {
                _standardSpelling = value;
            }
        }

        /// <summary>
        /// Gets or sets the standard abbreviation.
        /// </summary>
        /// <value>The standard abbreviation.</value>
        public string StandardAbbreviation
        {
            get
            {
                return _standardAbbreviation;
            }
            set
            {
                _standardAbbreviation = value;
            }
        }

        /// <summary>
        /// Gets or sets the primary language.
        /// </summary>
        /// <value>The primary language.</value>
        public string PrimaryLanguage
        {
            get
            {
                return _primaryLanguage;
            }
            set
            {
                _primaryLanguage = value;
            }
        }

        #region Internal Properties

        /// <summary>
        /// Gets the prefix constraint.
        /// </summary>
        /// <value>The prefix constraint.</value>
        internal string PrefixConstraint
        {
            get
            {
                // The pattern allows empty prefix, value and suffix groups, so a match is found
                // for any string without braces or asterisks; Value must not be null.
                var match = RegexHelper.Match(Value, MultiConstraintRegex);
                // For "{abc}street" the prefix group is "{abc}" and trimming the braces leaves
                // "abc"; a bare "*" prefix trims to "*".
                return match.Groups[PrefixContraintName].Value.Trim(new[] { '{', '}' });
            }
        }

        /// <summary>
        /// Gets the suffix constraint.
        /// </summary>
        /// <value>The suffix constraint.</value>
        internal string SuffixConstraint
        {
            get
            {
                var match = RegexHelper.Match(Value, MultiConstraintRegex);
                return match.Groups[SuffixContraintName].Value.Trim(new[] { '{', '}' });
            }
        }

        /// <summary>
        /// Gets the cleaned value.
        /// </summary>
        /// <value>The cleaned value.</value>
        internal string CleanedValue
        {
            get
            {
                var match = RegexHelper.Match(Value, MultiConstraintRegex);
                // For "*road{x}" the value group is "road"; the asterisk and brace group are
                // excluded by the pattern itself.
                return match.Groups[ValueName].Value.Trim(new[] { '{', '}', '*' });
            }
        }

        /// <summary>
        /// Gets the cleaned standard spelling.
        /// </summary>
        /// <value>The cleaned standard spelling.</value>
        internal string CleanedStandardSpelling
        {
            get
            {
                // Null or empty spellings return an empty string instead of being passed to the
                // regex.
                if (!string.IsNullOrEmpty(_standardSpelling))
                {
                    return RegexHelper.Match(_standardSpelling, MultiConstraintRegex).Groups[ValueName].Value.Trim(new[] { '{', '}', '*' });
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the cleaned standard abbreviation.
        /// </summary>
        /// <value>The cleaned standard abbreviation.</value>
        internal string CleanedStandardAbbreviation
        {
            get
            {
                if (!string.IsNullOrEmpty(_standardAbbreviation))
                {
                    return RegexHelper.Match(_standardAbbreviation, MultiConstraintRegex).Groups[ValueName].Value.Trim(new[] { '{', '}', '*' });
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the cleaned primary language.
        /// </summary>
        /// <value>The cleaned primary language.</value>
        internal string CleanedPrimaryLanguage
        {
            get
            {
                if (!string.IsNullOrEmpty(_primaryLanguage))
                {
                    return RegexHelper.Match(_primaryLanguage, MultiConstraintRegex).Groups[ValueName].Value.Trim(new[] { '{', '}', '*' });
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is constraint.
        /// </summary>
        /// <value><c>true</c> if this instance is constraint; otherwise, <c>false</c>.</value>
        internal bool IsConstraint
        {
            get
            {
                // Type is a flag set, so a partial-and-constraint token such as "*abc{x}" also
                // counts as a constraint.
                return this.Type.HasFlag(TokenType.ConstraintPrefix) || this.Type.HasFlag(TokenType.ConstraintSuffix) || this.Type.HasFlag(TokenType.ConstraintMiddle);
            }
        }
        #endregion

        /// <summary>
        /// AdditionalPropertyNames method
        /// </summary>
        /// <returns>A string containing all the additionl token property names.</returns>
        public IEnumerable<string> AdditionalPropertyNames()
        {
            // A copy of the keys is returned, so later additions do not show up in a list already
            // handed out.
            return _additionalProperties.Keys.ToList().AsReadOnly();
        }

        /// <summary>
        /// AddAdditionalProperty method
        /// </summary>
        /// <param name="propertyName">Additional Property Name</param>
        /// <param name="value">Additional Property Value</param>
        public void AddAdditionalProperty(string propertyName, string value)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("Property name is null or empty.", "propertyName");
            }

            // The indexer overwrites an existing name rather than throwing on a duplicate.
            _additionalProperties[propertyName] = value;

        }

        /// <summary>
        /// GetAdditionalProperty method
        /// </summary>
        /// <param name="propertyName">Additional Property name</param>
        /// <returns>Additional Property Value</returns>
        public string GetAdditionalProperty(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("Property name is null or empty.", "propertyName");
            }

            // An unknown name returns null, the same as a name stored with a null value.
            return _additionalProperties.ContainsKey(propertyName) ? _additionalProperties[propertyName] : null;
        }

        /// <summary>
        /// Sets the type of the token.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetTokenType(string value)
        {
            // Null or empty values are Normal tokens, which also covers the parameterless
            // constructor.
            if (string.IsNullOrEmpty(value))
            {
                this.Type = TokenType.Normal;
                return;
            }

            // When both an asterisk and a brace appear, only the two mixed shapes are classified;
            // any other mix leaves Type at its previous value.
            if (value.Contains("*") && value.Contains("{"))
            {
                // "*abc{x}" gives PartialSuffix with ConstraintPrefix: a wildcard at the front and
                // a constraint at the end.
                if (value.StartsWith("*", StringComparison.OrdinalIgnoreCase) && value.EndsWith("}", StringComparison.OrdinalIgnoreCase))
                {
                    this.Type = TokenType.PartialSuffix | TokenType.ConstraintPrefix;
                }
                else if (value.StartsWith("{", StringComparison.OrdinalIgnoreCase) && value.EndsWith("*", StringComparison.OrdinalIgnoreCase))
                {
                    this.Type = TokenType.PartialPrefix | TokenType.ConstraintSuffix;
                }
            }
            else if (value.StartsWith("{", StringComparison.OrdinalIgnoreCase) && _value.EndsWith("}", StringComparison.OrdinalIgnoreCase))
            {
                // "{x}abc{y}" or "{x}" both land here as ConstraintMiddle.
                this.Type = TokenType.ConstraintMiddle;
            }
            else if (value.StartsWith("{", StringComparison.OrdinalIgnoreCase))
            {
                this.Type = TokenType.ConstraintSuffix;
            }
            else if (value.EndsWith("}", StringComparison.OrdinalIgnoreCase))
            {
                this.Type = TokenType.ConstraintPrefix;
            }
            else if (value.StartsWith("*", StringComparison.OrdinalIgnoreCase) && _value.EndsWith("*", StringComparison.OrdinalIgnoreCase))
            {
                this.Type = TokenType.PartialMiddle;
            }
            else if (value.StartsWith("*", StringComparison.OrdinalIgnoreCase))
            {
                this.Type = TokenType.PartialSuffix;
            }
            else if (value.EndsWith("*", StringComparison.OrdinalIgnoreCase))
            {
                this.Type = TokenType.PartialPrefix;
            }
            else
            {
                this.Type = TokenType.Normal;
            }
        }
    }
}
