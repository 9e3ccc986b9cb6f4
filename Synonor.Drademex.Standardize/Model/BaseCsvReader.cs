namespace Synonor.Drademex.Standardize.Model
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    using Synonor.Drademex.Standardize.Model.Validator;

    /// <summary>
    /// The class contains functionalities that can be reused for other CSV reader implementations.
    /// </summary>
    /// <typeparam name="T">The type of the tokens to read with the reader.</typeparam>
    internal abstract class BaseCsvReader<T> : ITokenReader<T>
    {
        /// <summary>
        /// The split column regular expression
        /// </summary>
        private static readonly Regex SplitColumnRegex = new Regex(
            ",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))",
            RegexOptions.Compiled);

        /// <summary>
        /// The none empty comma regular expression
        /// </summary>
        private static readonly Regex NoneEmptyCommaRegex = new Regex("^,+$", RegexOptions.Compiled);

        /// <summary>
        /// Validators are kept in the order they are added, and readers see them through
        /// Validators.
        /// </summary>
        private List<BaseValidator<T>> _validators = new List<BaseValidator<T>>();

        public abstract Dictionary<string, IEnumerable<T>> ReadAll(
            ImportOptions importOptions,
            out List<CsvValidationResult> results);

        /// <summary>
        /// Gets the validators attached to the import workflow.
        /// </summary>
        protected IEnumerable<BaseValidator<T>> Validators
        {
            get { return _validators; }
        }

        /// <summary>
        /// Adds a custom validator to the import workflow.
        /// </summary>
        /// <param name="validator">The custom validator.</param>
        public void AddValidator(BaseValidator<T> validator)
        {
            _validators.Add(validator);
        }

        /// <summary>
        /// Reads the content from the specified file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The lines of the specified file.</returns>
        protected static List<string> ReadFile(string filePath)
        {
            List<string> lines = new List<string>();

            try
            {
                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (FileStream fileStream = new FileStream(
                    filePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite))
                {
                    // Falls back to the system ANSI code page unless a byte order mark is found,
                    // because detectEncodingFromByteOrderMarks is true.
                    using (StreamReader reader = new StreamReader(
                        fileStream,
                        Encoding.Default,
                        true))
                    {
                        string lineBuffer = string.Empty;
                        while (!reader.EndOfStream)
                        {
                            string lineContent = string.Empty;
                            if (string.IsNullOrEmpty(lineBuffer))
                            {
                                lineContent = reader.ReadLine();
                            }
                            else
                            {
                                // Continues a record whose quoted field spans lines; the break is
                                // restored as Environment.NewLine, not the file's original break.
                                lineContent = lineBuffer + Environment.NewLine + reader.ReadLine();
                            }

                            // An odd number of quote characters means a quoted field is still
                            // open, so the line is held and joined with the next one.
                            if (lineContent.Contains("\"")
                                && ((lineContent.Length - lineContent.Replace("\"", string.Empty).Length) % 2 != 0))
                            {
                                // If the file ends while a field is open, the held text is never
                                // added to the result.
                                lineBuffer = lineContent;
                                continue;
                            }

                            // Blank lines are skipped, and each kept record is trimmed at both
                            // ends.
                            if (!string.IsNullOrEmpty(lineContent))
                            {
                                string temp = lineContent.Trim();
                                lines.Add(temp);
                            }

                            lineBuffer = string.Empty;
                        }
                    }
                }
            }
            catch (EndOfStreamException exception)
            {
                throw new EndOfStreamException("Failed to read from file.", exception);
            }

            return lines;
        }

        /// <summary>
        /// Splits the content of a row into fields.
        /// </summary>
        /// <param name="rowContent">Content of the row.</param>
        /// <returns>The columns of a row.</returns>
        protected static List<string> SplitRowContent(string rowContent)
        {
            // Splits only on commas followed by an even number of quotes, so commas inside quoted
            // fields are kept.
            var lineFields = BaseCsvReader<T>.SplitColumnRegex.Split(rowContent.Trim());

            for (int i = 0; i < lineFields.Length; i++)
            {
                StringBuilder field = new StringBuilder(lineFields[i].Trim());
                // Removes at most one enclosing quote at each end, then turns doubled quotes back
                // into single ones.
                if (field.ToString().StartsWith("\"", StringComparison.OrdinalIgnoreCase))
                {
                    field.Remove(0, 1);
                }

                if (field.ToString().EndsWith("\"", StringComparison.OrdinalIgnoreCase))
                {
                    field.Remove(field.Length - 1, 1);
                }

                lineFields[i] = field.Replace("\"\"", "\"").ToString().Trim();
            }

            return lineFields.ToList();
        }

        /// <summary>
        /// Parses the specified string as a nullable uint.
        /// </summary>
        /// <param name="value">The string representation of the unsigned number to parse.</param>
        /// <returns>A nullable uint number.</returns>
        /// <exception cref="System.InvalidOperationException">Event Number has invalid format.</exception>
        protected static uint? ParseNullableUInt(string value)
        {
            uint? result = null;
            uint uintValue = 0;

            // Blank or whitespace input gives null, not 0; only text that is not a uint throws.
            if (String.IsNullOrWhiteSpace(value))
            {
                result = null;
            }
            else if (UInt32.TryParse(value, out uintValue))
            {
                result = uintValue;
            }
            else
            {
                // The message names Event Number whatever column is being parsed.
                throw new InvalidOperationException("Event Number has invalid format.");
            }

            return result;
        }

        /// <summary>
        /// Parses the specified string as a nullable int.
        /// </summary>
        /// <param name="value">The string representation of the number to parse.</param>
        /// <returns>A nullable int number.</returns>
        /// <exception cref="System.InvalidOperationException">Confidence has invalid format.</exception>
        protected static int? ParseNullableInt(string value)
        {
            int? result = null;
            int intValue = 0;

            // Same rule as ParseNullableUInt: blank gives null, and only bad text throws.
            if (String.IsNullOrWhiteSpace(value))
            {
                result = null;
            }
            else if (Int32.TryParse(value, out intValue))
            {
                result = intValue;
            }
            else
            {
                // The message names Confidence whatever column is being parsed.
                throw new InvalidOperationException("Confidence has invalid format.");
            }

            return result;
        }

        /// <summary>
        /// Determines whether [is line empty] [the specified line content].
        /// </summary>
        /// <param name="lineContent">Content of the line.</param>
        /// <param name="result">The validation result.</param>
        /// <returns>
        ///   <c>true</c> if [is line empty] [the specified line content]; otherwise, <c>false</c>.
        /// </returns>
        protected static bool TryValidateLineIsEmpty(string lineContent, out CsvValidationResult result)
        {
            // Only a line made entirely of commas counts; an empty string does not match "^,+$".
            if (BaseCsvReader<T>.NoneEmptyCommaRegex.IsMatch(lineContent))
            {
                result = new CsvValidationResult();
                result.Error = "Record with empty values.";
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Determines whether [is header line] [the specified line content].
        /// </summary>
        /// <param name="lineContent">Content of the line.</param>
        /// <param name="headerList">The header list.</param>
        /// <returns>
        ///   <c>true</c> if [is header line] [the specified line content]; otherwise, <c>false</c>.
        /// </returns>
        protected static bool IsHeaderLine(string lineContent, List<string>headerList)
        {
            var lineFields = BaseCsvReader<T>.SplitRowContent(lineContent);
            // Extra trailing columns are allowed; only the leading columns must match the header
            // list.
            if (lineFields.Count < headerList.Count)
            {
                return false;
            }

            for (int i = 0; i < headerList.Count; i++)
            {
                // Case-sensitive ordinal comparison after the fields have been trimmed and
                // unquoted.
                if (!String.Equals(headerList[i], lineFields[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
