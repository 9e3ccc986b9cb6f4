/*
 * Static helpers for model validation. There are checks for generic, file and folder names, and
 * numeric and string conversions that report failure through a bool instead of throwing. There are
 * also pattern and line-layout checks used by the transformation and manipulation validators. Each
 * internal pattern or line check throws a ValidationException holding a single error at the first
 * rule broken. The regular expressions are built once as compiled static fields and shared by all
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    /// <summary>
    /// Utility class for model validation.
    /// </summary>
    public static class ValidationUtility
    {
        #region Private Fields
        /// <summary>
        /// Characters that Path.GetInvalidFileNameChars reports for the running platform, joined
        /// into one string so IsValidFileName can turn them into a regex character class.
        /// </summary>
        private static string _invalidFileNameCharactersInString = new string(Path.GetInvalidFileNameChars());

        /// <summary>
        /// Matches an OR group in which one side is the ANY dot, each side optionally followed by
        /// ?. For example, ".|A" matches the first branch and "A|.?" the second, while "A|B"
        /// matches neither.
        /// </summary>
        private static Regex _notPairedAnyPatternRegex = new Regex(@"(\.\??(\|.{1}\??)+)|(.{1}\??(\|\.\??)+)", RegexOptions.Compiled);
        /// <summary>
        /// Captures, as OrGroup, a run of single characters joined by |, each optionally followed
        /// by ?. In "XA|B?|CY" the captured group is "A|B?|C".
        /// </summary>
        private static Regex _forOrGroupRegex = new Regex("(?<OrGroup>.{1}\\??(\\|.{1}\\??)+)", RegexOptions.Compiled);
        /// <summary>
        /// Flags a pattern that starts or ends with |, contains ||, or has | next to a comma, for
        /// example "|A", "A||B" or "A,|B".
        /// </summary>
        private static Regex _invalidOrUsageRegex = new Regex(@"(^\|.*)|(.*\|$)|(.*\|\|.*)|(.*\|,)|(.*,\|.*)", RegexOptions.Compiled);
        #endregion

        #region Public Methods
        /// <summary>
        /// Checks that content of name is not empty.
        /// </summary>
        /// <param name="name">Name to be checked</param>
        /// <returns>True if content of name is not empty</returns>
        public static bool IsValidGenericName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            // The pattern is not anchored, so IsMatch succeeds when any single ASCII letter or
            // digit appears anywhere. Both "a-b" and a 60-character name return true, while "---"
            // returns false.
            string validDefName = "[a-zA-Z0-9]{1,50}";
            return Regex.IsMatch(name, validDefName);
        }

        /// <summary>
        /// Check Validity of Filename
        /// </summary>
        /// <param name="name">FileName</param>
        /// <returns>Check Validated</returns>
        public static bool IsValidFileName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // Builds a character class from the escaped invalid characters; one occurrence
            // anywhere in the name is enough to fail.
            string invalidVldFileName = System.String.Concat(@"[", Regex.Escape(_invalidFileNameCharactersInString), @"]+");
            bool isFileAndExtnValidated = !Regex.IsMatch(name, invalidVldFileName);
            // The reserved-name test compares the whole upper-cased name, so "con" fails but
            // "CON.txt" passes. The non-short-circuit & evaluates both sides.
            return !ReservedFolderNames().Contains(name.ToUpper(CultureInfo.InvariantCulture)) & isFileAndExtnValidated;
        }

        /// <summary>
        /// Check Validity of Folder Name
        /// </summary>
        /// <param name="name">Folder Path Name</param>
        /// <returns>Check Validated</returns>
        public static bool IsValidFolderName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // Accepts a name whose first character is neither an invalid character nor a dot, that
            // contains no invalid characters, and that does not end in a dot. The trailing ^$
            // alternative also accepts the empty string, so "" returns true, while ".git" and
            // "logs." return false.
            string validDefFolderName = @"^[^\\\\/:*?""<>|.][^\\\\/:*?""<>|]*(?<!\.)(^[^\\\\/:*?""<>|]|$)|^$";
            bool isValidVldFolderName = Regex.IsMatch(name, validDefFolderName);
            return !ReservedFolderNames().Contains(name.ToUpper(CultureInfo.InvariantCulture)) & isValidVldFolderName;
        }

        /// <summary>
        /// Converts a specified value to a double-precision floating-point number. A return value indicates whether the conversion succeeded.
        /// </summary>
        /// <param name="source">An object that implements the <see cref="IConvertible"/> interface, or null.</param>
        /// <param name="value">When this method returns, contains the double-precision floating-point number equivalent of the value parameter, 
        /// if the conversion succeeded, or zero if the conversion failed.</param>
        /// <returns>true if value was converted successfully; otherwise, false.</returns>
        public static bool TryConvertToDouble(object source, out double value)
        {
            try
            {
                value = Convert.ToDouble(source, CultureInfo.InvariantCulture);
                if (double.IsInfinity(value))
                {
                    value = 0;
                    return false;
                }

                return true;
            }
            catch (OverflowException)
            {
            }
            catch (FormatException)
            {
            }
            catch (InvalidCastException)
            {
            }

            // Reached only after one of the three caught exceptions; any other exception type
            // propagates to the caller.
            value = 0;
            return false;
        }

        /// <summary>
        /// Converts a specified value to a long. A return value indicates whether the conversion succeeded.
        /// </summary>
        /// <param name="value">An object that implements the <see cref="IConvertible"/> interface, or null.</param>
        /// <returns>true if value was converted successfully; otherwise, false.</returns>
        public static bool TryConvertToLong(object source, out long value)
        {
            try
            {
                // Convert.ToInt64 rounds fractional numbers to the nearest even integer, so 2.5
                // gives 2 and 3.5 gives 4. The string "2.5" fails parsing instead and returns
                // false.
                value = Convert.ToInt64(source, CultureInfo.InvariantCulture);
                return true;
            }
            catch (OverflowException)
            {
            }
            catch (FormatException)
            {
            }
            catch (InvalidCastException)
            {
            }

            value = 0;
            return false;
        }

        /// <summary>
        /// Converts a specified value to a string. A return value always indicates true.
        /// </summary>
        /// <param name="value">An object that implements the <see cref="IConvertible"/> interface, or null.</param>
        /// <returns>true if value was converted successfully; otherwise, false.</returns>
        public static bool TryConvertToString(object source, out string value)
        {
            // Convert.ToString turns null into an empty string, so this path always returns true.
            value = Convert.ToString(source, CultureInfo.InvariantCulture);
            return true;
        }
        #endregion

        #region Internals Methods
        internal static IList<string> ReservedFolderNames()
        {
            // A new list is built on each call. The entries are upper case because callers
            // upper-case the name before calling Contains.
            List<string> reservedFolderNames = new List<string>();
            reservedFolderNames.Add("CON");
            reservedFolderNames.Add("AUX");
            reservedFolderNames.Add("PRN");
            reservedFolderNames.Add("NUL");
            reservedFolderNames.Add("COM1");
            reservedFolderNames.Add("COM2");
            reservedFolderNames.Add("COM3");
            reservedFolderNames.Add("COM4");
            reservedFolderNames.Add("COM5");
            reservedFolderNames.Add("COM6");
            reservedFolderNames.Add("COM7");
            reservedFolderNames.Add("COM8");
            reservedFolderNames.Add("COM9");
            reservedFolderNames.Add("LPT1");
            reservedFolderNames.Add("LPT2");
            reservedFolderNames.Add("LPT3");
            reservedFolderNames.Add("LPT4");
            reservedFolderNames.Add("LPT5");
            reservedFolderNames.Add("LPT6");
            reservedFolderNames.Add("LPT7");
            reservedFolderNames.Add("LPT8");
            reservedFolderNames.Add("LPT9");
            return reservedFolderNames;
        }
        #endregion

        #region Internal Methods
        internal static void ValidateOrIsNotPairedWithAnyPattern(string matchPattern)
        {
            if (_notPairedAnyPatternRegex.IsMatch(matchPattern))
            {
                var validationResult = new ValidationResult();
                validationResult.AddError("OR operator cannot contain metacharacter \"ANY\".");
                throw new ValidationException(validationResult);
            }
        }

        internal static void ValidateOrGroupHasUniqueCharacters(string matchPattern)
        {
            var matches = _forOrGroupRegex.Matches(matchPattern);
            for (int i = 0; i < matches.Count; i++)
            {
                // Each OR group is stripped of ? and split on |, and any repeated token rejects
                // the pattern. "A|B?|A" yields A, B, A and fails, while "A|B" passes.
                var orGroup = matches[i].Groups["OrGroup"].Value.Replace("?", string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                var grouppedOrGroup = orGroup.GroupBy(t => t);
                if (grouppedOrGroup.Any(g => g.Count() > 1))
                {
                    var validationResult = new ValidationResult();
                    validationResult.AddError("OR operator cannot be applied between two tokens of the same type.");
                    throw new ValidationException(validationResult);
                }
            }
        }

        internal static void ValidateOrUsage(string matchPattern)
        {
            if (_invalidOrUsageRegex.IsMatch(matchPattern))
            {
                var validationResult = new ValidationResult();
                validationResult.AddError("Invalid matching pattern.");
                throw new ValidationException(validationResult);
            }
        }

        /// <summary>
        /// Message templates for the line-layout checks; {0} receives the line label, for example
        /// "Match Lines".
        /// </summary>
        private const string ErrorAtFirstLine = "Empty line is not allowed in first {0}.";
        private const string ErrorBetweenLine = "Empty line is not allowed in between {0}.";
        private const string ErrorAtEndLine = "Empty line is not allowed at the end of {0}.";

        internal static void ValidateNoEmptyLineBetweenMatchLines(List<PatternLine> matchLines)
        {
            if (matchLines != null && matchLines.Count > 0)
            {
                string errorMessage = string.Empty;
                // Index of the last line with items, or -1 when there is none. Only lines up to it
                // are searched for gaps, so trailing empty lines pass here. Item counts [2,0,1,0]
                // give index 2 and the gap at 1 fails, while [2,1,0] passes.
                int lastIndex = matchLines.IndexOf(matchLines.LastOrDefault(m => m.Items.Count > 0));

                // An empty first line is reported ahead of any gap, because the else branch keeps
                // only one message.
                if (matchLines[0].Items.Count == 0)
                {
                    errorMessage = string.Format(CultureInfo.CurrentCulture, ErrorAtFirstLine, "Match Line");
                }
                else if (matchLines.Take(lastIndex + 1).Any(m => m.Items.Count == 0))
                {
                    errorMessage = string.Format(CultureInfo.CurrentCulture, ErrorBetweenLine, "Match Lines");
                }

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    var validationResult = new ValidationResult();
                    validationResult.AddError(errorMessage);
                    throw new ValidationException(validationResult);
                }
            }
        }

        internal static void ValidateNoEmptyLineAtTheEndOfMatchLines(List<PatternLine> matchLines)
        {
            // Fails when any line follows the last non-empty one: counts [2,1,0] give index 1, and
            // 2 < 3 fails. Last throws InvalidOperationException when the list is empty or every
            // line is empty.
            var lastIndex = matchLines.IndexOf(matchLines.Last(m => m.Items.Count > 0));
            if (lastIndex + 1 < matchLines.Count)
            {
                string errorMessage = string.Format(CultureInfo.CurrentCulture, ErrorAtEndLine, "Match Lines");
                var validationResult = new ValidationResult();
                validationResult.AddError(errorMessage);
                throw new ValidationException(validationResult);
            }
        }

        internal static void ValidateNoEmptyLineBetweenOutputLines(List<PatternLine> outputLines)
        {
            // Same layout rule as the match-line check above, applied to output lines, with the
            // message formatted in the invariant culture; a null or empty list passes.
            if (outputLines != null && outputLines.Count > 0)
            {
                string errorMessage = string.Empty;
                int lastIndex = outputLines.IndexOf(outputLines.LastOrDefault(m => m.Items.Count > 0));
                if (outputLines[0].Items.Count == 0)
                {
                    errorMessage = string.Format(CultureInfo.InvariantCulture, ErrorAtFirstLine, "Output Line");
                }
                else if (outputLines.Take(lastIndex + 1).Any(m => m.Items.Count == 0))
                {
                    errorMessage = string.Format(CultureInfo.InvariantCulture, ErrorBetweenLine, "Output Lines");
                }

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    var validationResult = new ValidationResult();
                    validationResult.AddError(errorMessage);
                    throw new ValidationException(validationResult);
                }
            }
        }

        internal static void ValidateNoEmptyOutputLines(List<PatternLine> outputLines)
        {
            string errorMessage = "One or more groups of Output Pattern is totally blank.";
            // The group passes if any one line has items. It fails only when every line is empty
            // or the list itself is empty.
            foreach (PatternLine outputLine in outputLines)
            {
                if (outputLine.Items.Count > 0)
                {
                    return;
                }
            }
            var validationResult = new ValidationResult();
            validationResult.AddError(errorMessage);
            throw new ValidationException(validationResult);
        }

        internal static void ValidateExplicitNoAnyPattern(string matchPattern)
        {
            // Any dot anywhere in the pattern is treated as the ANY metacharacter, so "A.B" is
            // rejected.
            if (matchPattern.Contains("."))
            {
                var validationResult = new ValidationResult();
                validationResult.AddError("Explicit Transformation cannot contain metacharacter \"ANY\".");
                throw new ValidationException(validationResult);
            }
        }
        #endregion
    }
}
