using System;
using Synonor.Drademex.Standardize.Localization;
using Synonor.Drademex.Standardize.Properties;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Entity class for the Pattern operator.
    /// </summary>
    [Serializable]
    public class PatternOperator : PatternItem
    {
        /// <summary>
        /// Name of the any pattern.
        /// </summary>
        public const string AnyPatternName = "ANY";

        /// <summary>
        /// Value of the any pattern.
        /// </summary>
        public const string AnyPatternValue = ".";

        /// <summary>
        /// Regex pattern of the any pattern
        /// </summary>
        public const string AnyRegexPattern = "[a-zA-Z0-9]";

        /// <summary>
        /// Name of the or pattern.
        /// </summary>
        public const string OrPatternName = "OR";

        /// <summary>
        /// Value of the Or pattern.
        /// </summary>
        public const string OrPatternValue = "|";

        /// <summary>
        /// The unclassified name
        /// </summary>
        public const string UnclassifiedPatternName = "Unclassified";

        /// <summary>
        /// The unclassified value
        /// </summary>
        public const string UnclassifiedPatternValue = "U";

        /// <summary>
        /// The any operator
        /// </summary>
        public static readonly PatternOperator AnyOperator = new PatternOperator(AnyPatternName, AnyPatternValue);

        /// <summary>
        /// The or operator
        /// </summary>
        public static readonly PatternOperator OrOperator = new PatternOperator(OrPatternName, OrPatternValue);

        /// <summary>
        /// Initializes a new instance of the <see cref="PatternOperator"/> class.
        /// </summary>
        /// <param name="name">The pattern operator name.</param>
        /// <param name="pattern">The pattern value.</param>
        public PatternOperator(string name, string pattern)
            : base(name, pattern)
        {
        }
    }
}
