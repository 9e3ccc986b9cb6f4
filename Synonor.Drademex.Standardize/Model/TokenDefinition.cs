/*
 * Holds one token's configuration: a name, a pattern value, a description, an optional regex
 * pattern, an identification type, nullable confidence bounds and default, and an append-only
 * attribute list. Validation attributes on the properties declare the rules, and the class itself
 * checks nothing. The parameterless constructor chains to the three-argument one with empty
 * strings, so Name, PatternValue and Description start empty rather than null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Synonor.Drademex.Standardize.Localization;
using Synonor.Drademex.Standardize.Model.Validator;
using Synonor.Drademex.Standardize.Properties;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Entity class for Token Definition.
    /// </summary>
    [Serializable]
    public class TokenDefinition : ConfigurationModelBase
    {
        private IdentificationType _identificationType;
        private string _name;
        private string _patternValue;
        private string _description;
        private string _regexPattern;

        private int? _confidenceMinimum;
        private int? _confidenceMaximum;
        private int? _confidenceDefault;

        public TokenDefinition()
            : this(string.Empty, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Created with the object, before either constructor body runs. Only AddAttribute adds to
        /// it, and nothing in this class removes entries.
        /// </summary>
        private List<string> _attributes = new List<string>();

        public TokenDefinition(string name, string patternValue,string description)
        {
            // Assigns through the properties, so Description's setter trims the text; for example
            // " abc " is stored as "abc".
            Name = name;
            PatternValue = patternValue;
            Description = description;
        }

        public IdentificationType IdentificationType
        {
            get
            {
                return _identificationType;
            }
            set
            {
                _identificationType = value;
            }
        }

        [Required]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// The attributes declare one character, letters or digits only, so "A" or "7" fits while
        /// "AB" or "-" does not.
        /// </summary>
        [Required]
        [Length(1, 1)]
        [CustomRegex("^[a-zA-Z0-9]+$")]
        public string PatternValue
        {
            get
            {
                return _patternValue;
            }
            set
            {
                _patternValue = value;
            }
        }

        [Length(0, 500)]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                // Null or empty becomes string.Empty and other text is trimmed, so Description
                // never holds null; the 500 bound is only declared on the property.
                _description = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
            }
        }

        public string RegexPattern
        {
            get
            {
                return _regexPattern;
            }
            set
            {
                _regexPattern = value;
            }
        }

        public ReadOnlyCollection<string> Attributes
        {
            get
            {
                // Wraps the live list, so later AddAttribute calls also show through a collection
                // returned earlier.
                return _attributes.AsReadOnly();
            }
        }

        /// <summary>
        /// No code here keeps minimum, default and maximum in order; the three are independent
        /// nullable values.
        /// </summary>
        public int? ConfidenceMinimum
        {
            get
            {
                return _confidenceMinimum;
            }
            set
            {
                _confidenceMinimum = value;
            }
        }
       
        public int? ConfidenceMaximum
        {
            get
            {
                return _confidenceMaximum;
            }
            set
            {
                _confidenceMaximum = value;
            }
        }

        [Required]
        public int? ConfidenceDefault
        {
            get
            {
                return _confidenceDefault;
            }
            set
            {
                _confidenceDefault = value;
            }
        }

        public void AddAttribute(string attribute)
        {
            _attributes.Add(attribute);
        }
    }
}
