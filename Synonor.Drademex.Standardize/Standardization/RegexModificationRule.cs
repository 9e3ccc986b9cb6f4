namespace Synonor.Drademex.Standardize.Standardization
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Regex modification rule.
    /// </summary>
    public class RegexModificationRule
    {
        /// <summary>
        /// The classification name.
        /// </summary>
        private string _classificationName;

        /// <summary>
        /// The regular expression.
        /// </summary>
        private Regex _regularExpression;

        /// <summary>
        /// Creates a new object based on the provided classification name and regular expression property value.
        /// </summary>
        /// <param name="classificationName">The classification name.</param>
        /// <param name="regularExpression">The regular expression.</param>
        /// <exception cref="System.ArgumentException">Classificationn name is null.
        /// or
        /// Regular expression is null.</exception>
        public RegexModificationRule(string classificationName, Regex regularExpression)
        {
            // Whitespace-only names are rejected too, even though the message only mentions null.
            if (string.IsNullOrWhiteSpace(classificationName))
            {
                throw new ArgumentException("Classification name is null.", "classificationName");
            }

            // Both checks throw ArgumentException, and the regex check is an explicit null test
            // rather than ArgumentNullException.
            if (regularExpression == null)
            {
                throw new ArgumentException("Regular expression is null.", "regularExpression");
            }

            this._classificationName = classificationName;
            this._regularExpression = regularExpression;
        }

        /// <summary>
        /// Gets the classification name.
        /// </summary>
        /// <value>The classification name.</value>
        public string ClassificationName
        {
            get
            {
                return _classificationName;
            }
        }

        /// <summary>
        /// Gets the regular expression.
        /// </summary>
        /// <value>The regular expression.</value>
        public Regex RegularExpression
        {
            get
            {
                return _regularExpression;
            }
        }
    }
}
