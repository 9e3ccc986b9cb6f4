using Synonor.Drademex.Standardize.Standardization;
using System;
using System.Globalization;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    /// <summary>
    /// Custom regex capable of specifying own regex pattern.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class CustomRegexAttribute : BaseValidationAttribute
    {
        private const string ErrorFormat = "Invalid pattern in {0}.";

        private string _pattern;

        /// <summary>
        /// Initializes an instance of CustomRegexAttribute.
        /// </summary>
        public CustomRegexAttribute(string pattern)
        {
            _pattern = pattern;
        }

        /// <summary>
        /// Gets pattern.
        /// </summary>
        public string Pattern
        {
            get
            {
                return _pattern;
            }
        }

        /// <summary>
        /// Tries to validate the specified value.
        /// </summary>
        /// <param name="value">Specifies the value to validate.</param>
        /// <param name="propertyName">Specifies the property name to be validated ones</param>
        /// <param name="errorMessage">When this method returns, contains a error message.</param>
        public override bool TryValidate(object value, string propertyName, out string errorMessage)
        {
            // A non-string value becomes null here and is passed on to Matches.
            var stringValue = value as string;
            var matches = RegexHelper.Matches(stringValue, _pattern);
            // Passes only when exactly one match covers the whole value, e.g. "AB1" against
            // [A-Z0-9]+. Comparing lengths checks coverage without checking the match's start
            // position.
            if (matches.Count == 1 && matches[0].Length == stringValue.Length)
            {
                errorMessage = string.Empty;
                return true;
            }

            errorMessage = string.Format(CultureInfo.InvariantCulture, ErrorFormat, propertyName);
            return false;
        }
    }
}
