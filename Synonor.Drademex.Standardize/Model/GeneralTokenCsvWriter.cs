/*
 * Writes token lookup tables back to CSV, one file per file mapping, in the same column layout the
 * reader expects. WriteAll looks up each mapped token name in the given dictionary. For a
 * non-empty table it overwrites the file with an optional header and one line per lookup. The
 * header is the six standard columns plus the first lookup's additional property names. Each row
 * holds standard values read by reflection and then that lookup's own additional values, every
 * value passed through the base Escape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Synonor.Drademex.Standardize.Model
{
    internal class GeneralTokenCsvWriter : BaseCsvWriter<TokenLookup>
    {
        public const string Extension = ".csv";

        private string StandardHeader => string.Join(",", _standardColumns);

        /// <summary>
        /// Same order as the reader's index constants.
        /// </summary>
        private List<string> _standardColumns = new List<string>()
        {
            "Value",
            "Confidence",
            "EventNumber",
            "StandardSpelling",
            "StandardAbbreviation",
            "PrimaryLanguage"
        };

        /// <summary>
        /// Writes the specified <see cref="T:TokenLookup"/> to a CSV file.
        /// </summary>
        /// <param name="values">The <see cref="T:TokenLookup"/> to write to a CSV file.</param>
        public override void WriteAll(ImportOptions importOptions, IDictionary<string, IEnumerable<TokenLookup>> values)
        {
            if (values == null)
            {
                throw new ArgumentException("Values to be written to file is null.", nameof(values));
            }

            var csvImportOptions = importOptions as CsvImportOptions;

            // A missing directory is created here, whereas the reader throws
            // DirectoryNotFoundException.
            if (!Directory.Exists(csvImportOptions.FileDirectory))
            {
                Directory.CreateDirectory(csvImportOptions.FileDirectory);
            }

            foreach (var fileMapping in csvImportOptions.FileMappings)
            {
                var fileName = fileMapping.Key;
                var tokenName = fileMapping.Value;
                IEnumerable<TokenLookup> tokenLookups;

                // Token names with no entry are skipped; an empty table writes nothing and leaves
                // any existing file untouched.
                if (values.TryGetValue(tokenName, out tokenLookups))
                {
                    if (tokenLookups == null)
                    {
                        throw new InvalidOperationException("Token contains key name but has null items.");
                    }

                    if (tokenLookups.Count() > 0)
                    {
                        // Passing false for append replaces any earlier content of the file; text
                        // is written as UTF-8.
                        using (StreamWriter streamWriter = new StreamWriter(Path.Combine(csvImportOptions.FileDirectory, fileName), false, Encoding.UTF8))
                        {
                            var stringBuilder = new StringBuilder();

                            if (csvImportOptions.HasHeader)
                            {
                                // The header comes from the first lookup only, so columns line up
                                // only when every lookup has the same additional property names in
                                // the same order.
                                stringBuilder.AppendLine(GetRowHeader(tokenLookups.ElementAt(0)));
                            }

                            foreach (var tokenLookup in tokenLookups)
                            {
                                stringBuilder.AppendLine(GetRowValue(tokenLookup));
                            }

                            // Each row already ends with a line break, so WriteLine leaves an
                            // empty last line in the file.
                            streamWriter.WriteLine(stringBuilder.ToString());
                        }
                    }
                }
            }
        }

        private string GetRowHeader(TokenLookup lookup)
        {
            var additionalProperties = new StringBuilder(StandardHeader);

            foreach (var propertyName in lookup.AdditionalPropertyNames())
            {
                additionalProperties.Append(",").Append(propertyName);
            }

            return additionalProperties.ToString();
        }

        private string GetRowValue(TokenLookup lookup)
        {
            var additionalValues = new StringBuilder(GetRowStandardValue(lookup));

            foreach (var propertyName in lookup.AdditionalPropertyNames())
            {
                var propertyValue = Escape(lookup.GetAdditionalProperty(propertyName));
                additionalValues.Append(",").Append(propertyValue);
            }

            return additionalValues.ToString();
        }

        private string GetRowStandardValue(TokenLookup lookup)
        {
            var values = new List<string>();

            foreach (string name in _standardColumns)
            {
                // A standard column with no matching property is written as the escaped null
                // value.
                PropertyInfo property = lookup.GetType().GetProperty(name);

                object value = null;
                if (property != null)
                {
                    value = property.GetValue(lookup, null);
                }

                values.Add(Escape(value));
            }

            return string.Join(",", values);
        }
    }
}
