namespace Synonor.Drademex.Standardize.Model
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// The class contains functionalities that can be reused for other CSV writer implementations.
    /// </summary>
    /// <typeparam name="T">The type of the tokens to write with the writer.</typeparam>
    internal abstract class BaseCsvWriter<T> : ITokenWriter<T>
    {
        /// <summary>
        /// Used both to separate fields and, in Escape, to decide whether a value needs quoting.
        /// </summary>
        public const string Delimiter = ",";

        /// <summary>
        /// Write all token to filter out files.
        /// </summary>
        /// <param name="importOptions">Import options.</param>
        /// <param name="values">Tokens to write to filter out file.</param>
        public abstract void WriteAll(ImportOptions importOptions, IDictionary<string, IEnumerable<T>> values);

        /// <summary>
        /// Escape the specified value
        /// </summary>
        /// <param name="value">The value to escape</param>
        /// <returns>The escaped value</returns>
        protected static string Escape(object value)
        {
            // Null is written as an empty field, the same as an empty string.
            if (value == null)
            {
                return string.Empty;
            }

            string val = value.ToString();
            StringBuilder sb = new StringBuilder(val);

            // Only Environment.NewLine is checked, so on Windows a lone '\n' does not trigger
            // quoting.
            if (val.Contains("\"") || val.Contains(Environment.NewLine) || val.Contains(BaseCsvWriter<T>.Delimiter))
            {
                // Quotes are doubled before the value is wrapped, which matches how
                // SplitRowContent reads them back.
                sb.Replace("\"", "\"\"");
                sb.Insert(0, "\"");
                sb.Insert(sb.Length, "\"");
            }

            return sb.ToString();
        }
    }
}
