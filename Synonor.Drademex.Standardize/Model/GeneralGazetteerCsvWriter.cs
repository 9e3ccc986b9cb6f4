namespace Synonor.Drademex.Standardize.Model
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Represents a writer to write general gazetteer file.
    /// </summary>
    internal class GeneralGazetteerCsvWriter : BaseCsvWriter<LinkedGazetteerLookup>
    {
        #region Fields

        /// <summary>
        /// The column order must match the reader's indexes so a written file can be read back in.
        /// StandardAbbreviation is always written, which makes the header the extended one.
        /// </summary>
        private List<string> _standardColumns = new List<string>()
        {
            "Province",
            "Locality",
            "DependentLocality",
            "DoubleDependentLocality",
            "Postcodes",
            "Aliases",
            "StandardAbbreviation",
        };

        #endregion Fields

        #region Methods

        #region Public

        /// <summary>
        /// Writes all the gazetteers to the specified directory. Also includes the header and the property names.
        /// </summary>
        /// <param name="importOptions">The import options.</param>
        /// <param name="values">The list of gazetteers grouped by type, where type is the key.</param>
        public override void WriteAll(ImportOptions importOptions, IDictionary<string, IEnumerable<LinkedGazetteerLookup>> values)
        {
            if (values == null)
            {
                return;
            }

            var csvImportOptions = importOptions as CsvImportOptions;

            if (!Directory.Exists(csvImportOptions.FileDirectory))
            {
                // Unlike the reader, a missing directory is created instead of treated as an
                // error.
                Directory.CreateDirectory(csvImportOptions.FileDirectory);
            }

            foreach (var filemapping in csvImportOptions.FileMappings)
            {
                var fileName = filemapping.Key;
                var path = Path.Combine(csvImportOptions.FileDirectory, fileName);

                if (values.TryGetValue(filemapping.Value, out var lookups))
                {
                    WriteToFile(path, csvImportOptions.HasHeader, lookups);
                }
            }
        }

        #endregion Public

        #region Private

        /// <summary>
        /// Appends the message.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="message">The message.</param>
        private static void AppendMessage(string filePath, string message)
        {
            // Opened in append mode; WriteToFile deletes an existing file at the path first, so
            // the export starts a fresh file. Written as UTF-8.
            using (StreamWriter writer = new StreamWriter(filePath, true, Encoding.UTF8))
            {
                writer.Write(message);
            }
        }

        /// <summary>
        /// Converts the lookup into a CSV string.
        /// </summary>
        /// <param name="lookup">The <see cref="LinkedGazetteerLookup"/> instance to be converted.</param>
        /// <param name="ancestors">The ancestors.</param>
        /// <returns>
        /// The converted CSV string.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">Number of ancestors is greater than 3</exception>
        private static string ConvertLookup(LinkedGazetteerLookup lookup, params string[] ancestors)
        {
            const int Capacity = 3;

            // Pads the row to four place columns. For example, with one ancestor: "root,name,,,"
            // then postcodes, aliases, abbreviation.
            var valueCount = Capacity;
            var builder = new StringBuilder();
            if (ancestors != null)
            {
                if (ancestors.Length > Capacity)
                {
                    throw new ArgumentOutOfRangeException("ancestors", "Number of ancestors is greater than 3");
                }

                for (int i = 0; i < ancestors.Length; i++)
                {
                    builder.Append(Escape(ancestors[i])).Append(",");
                }

                valueCount -= ancestors.Length;
            }

            builder.Append(Escape(lookup.Name)).Append(",");
            for (int i = 0; i < valueCount; i++)
            {
                builder.Append(",");
            }

            // Lists are joined with commas and then escaped, so the whole list stays one CSV
            // field.
            builder.Append(Escape(string.Join(",", lookup.ConsolidatedPostcode))).Append(",");
            builder.Append(Escape(string.Join(",", lookup.Aliases))).Append(",");
            builder.Append(Escape(lookup.StandardAbbreviation));

            return builder.ToString();
        }

        /// <summary>
        /// Writes to file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="hasHeader">if set to <c>true</c> [has header].</param>
        /// <param name="lookups">The lookups.</param>
        private void WriteToFile(string filePath, bool hasHeader, IEnumerable<LinkedGazetteerLookup> lookups)
        {
            File.Delete(filePath);
            var builder = new StringBuilder();

            if (hasHeader)
            {
                builder.AppendLine(string.Join(",", _standardColumns));
            }

            foreach (var current in lookups)
            {
                var rootName = current.Name;
                // Orphan roots are not written as a row of their own. Their children are written
                // with an empty first column, which makes the reader put them back under the same
                // synthetic root.
                if (current.IsOrphanage)
                {
                    rootName = string.Empty;
                }
                else
                {
                    builder.AppendLine(ConvertLookup(current, null));
                }

                foreach (var province in current.Childrens.Values)
                {
                    builder.AppendLine(ConvertLookup(province, new string[] { rootName }));

                    foreach (var locality in province.Childrens.Values)
                    {
                        builder.AppendLine(ConvertLookup(locality, new string[] { rootName, province.Name }));

                        foreach (var dependent in locality.Childrens.Values)
                        {
                            builder.AppendLine(ConvertLookup(dependent, new string[] { rootName, province.Name, locality.Name }));
                        }
                    }
                }

                // Each root is written to disk before the next one, so the whole file is never
                // held in memory at once.
                AppendMessage(filePath, builder.ToString());
                builder.Clear();
            }
        }
        #endregion Private

        #endregion Methods
    }
}
