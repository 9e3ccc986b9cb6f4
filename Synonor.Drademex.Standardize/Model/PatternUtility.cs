/*
 * Turns lists of pattern lines into two strings. The readable form holds item values, "?" for
 * optional items and commas between lines. The regular expression makes each non-operator item a
 * named capture group and joins lines with commas. After each line's regex is built, runs of
 * single-character groups joined by pipes are wrapped in parentheses, so the alternation stays
 * inside that run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Represents the utility for the pattern.
    /// </summary>
    internal sealed class PatternUtility
    {
        #region Fields
        /// <summary>
        /// Expands to "(group){1}(\|group)+" with the one-group pattern in both places: one group
        /// followed by one or more pipe-and-group pairs. PatternForOneGroup is a const, so it
        /// already has its value even though it is declared below.
        /// </summary>
        private static readonly string PatternToMatchOrPipes = string.Format(CultureInfo.InvariantCulture, "({0}){{1}}(\\|{1})+", PatternForOneGroup, PatternForOneGroup);
        private static readonly Regex RegexToMatchOrPipes = new Regex(PatternToMatchOrPipes, RegexOptions.Compiled);
        
        private const string PatternEndOfLine = ",";
        private const string PatternOrPipe = "|";
        private const string PatternOrStart = "(";
        private const string PatternOrEnd = ")";
        private const string FormatOrStartEnd = "({0})";
        private const string OptionalMetaCharacterDisplay = "?";

        /// <summary>
        /// Matches one named group holding exactly one character other than a comma, pipe or
        /// parenthesis, with an optional trailing "?", such as "(?&lt;A1&gt;N)" or
        /// "(?&lt;A1&gt;N?)". A group holding "[a-zA-Z0-9]" does not match.
        /// </summary>
        private const string PatternForOneGroup = "\\(\\?<[a-zA-Z0-9]+>[^,\\|\\(\\)]{1}\\??\\)";

        #endregion

        #region Methods        
        /// <summary>
        /// Builds the match pattern for display.
        /// </summary>
        /// <param name="patternLines">The pattern lines.</param>
        /// <returns>The <see cref="System.String"/> value containing the match pattern for display.</returns>
        internal static string BuildMatchPatternForDisplay(IEnumerable<PatternLine> patternLines)
        {
            StringBuilder builder = new StringBuilder();

            // An empty sequence yields an empty string.
            if (patternLines.Any())
            {
                foreach (PatternLine line in patternLines)
                {
                    foreach (PatternItem item in line.Items)
                    {
                        builder.Append(item.PatternValue);
                        if (item.MetaCharacter.HasValue)
                        {
                            switch (item.MetaCharacter.Value)
                            {
                                case PatternMetaCharacter.Optional:
                                    builder.Append(OptionalMetaCharacterDisplay);
                                    break;
                            }
                        }
                    }
                    // Each line ends with a comma and the last one is stripped below, so lines [X,
                    // optional Y] and [Z] give "XY?,Z".
                    builder.Append(PatternEndOfLine);
                }
                if (builder.ToString().EndsWith(PatternEndOfLine, StringComparison.Ordinal))
                {
                    builder = builder.Remove(builder.Length - 1, 1);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Builds the match pattern for regex.
        /// </summary>
        /// <param name="patternLines">The pattern lines.</param>
        /// <returns>The <see cref="System.String"/> value containing the match pattern for regex.</returns>
        internal static string BuildMatchPatternForRegex(IEnumerable<PatternLine> patternLines)
        {
            List<string> linePatterns = new List<string>();
            foreach (PatternLine patternLine in patternLines)
            {
                StringBuilder builder = new StringBuilder();
                foreach (PatternItem item in patternLine.Items)
                {
                    if (item is PatternOperator)
                    {
                        // The ANY operator matches one alphanumeric character, as an item named
                        // "ANY" does below, not the line separator that its "." would also match.
                        builder.Append(item.Name.Equals(PatternOperator.AnyPatternName) ? PatternOperator.AnyRegexPattern : item.PatternValue);
                    }
                    else
                    {
                        string pattern = string.Empty;

                        if (item.Name.Equals("ANY"))
                        {
                            pattern = "[a-zA-Z0-9]";
                        }
                        else
                        {
                            pattern = item.PatternValue;
                        }

                        if (item.MetaCharacter.HasValue)
                        {
                            switch (item.MetaCharacter.Value)
                            {
                                case PatternMetaCharacter.Optional:
                                    // The "?" goes inside the named group, after the item's
                                    // pattern, so the group itself may capture an empty string.
                                    pattern += "?";
                                    break;
                            }
                        }

                        string regexExpression = string.Format(CultureInfo.InvariantCulture, "(?<{0}>{1})", item.RegexCapturedGroupName, pattern);
                        builder.Append(regexExpression);
                    }
                }

                // Match indices refer to the unchanged string, while each wrap adds two characters
                // to the builder, so totalLen carries that shift; a second run found at index 20
                // is edited at 22 after one earlier wrap.
                int totalLen = 0;
                var linePattern = builder.ToString();
                foreach (Match match in RegexToMatchOrPipes.Matches(linePattern))
                {
                    // Turns "(?<A1>N)|(?<A2>S)" into "((?<A1>N)|(?<A2>S))".
                    var groupOr = string.Format(CultureInfo.InvariantCulture, FormatOrStartEnd, match.Value);
                    builder.Remove(match.Index + totalLen, match.Length);
                    builder.Insert(match.Index + totalLen, groupOr);
                    totalLen += groupOr.Length - match.Length;
                }

                linePatterns.Add(builder.ToString());
            }

            // An empty input gives an empty string, and a line with no items adds an empty segment
            // between commas.
            return string.Join(PatternEndOfLine, linePatterns);
        }
        #endregion
    }
}
