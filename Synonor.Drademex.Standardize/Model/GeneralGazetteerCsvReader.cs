/*
 * Reads general gazetteer CSV files into trees of LinkedGazetteerLookup nodes and collects file
 * and row problems as CsvValidationResult entries. ReadAll walks the file mappings and passes each
 * existing file to ReadFromFile. ReadFromFile detects the standard or extended header, splits each
 * data row and runs it through TryValidateValues. Only a row that passes every check is merged,
 * via AddOrUpdateGazetteerLookup and AppendGazetteer, into a dictionary keyed by the first
 * (Province) column, and rows with an empty first column go under one of two orphanage roots. One
 * validation list is passed by reference through all these calls and only grows: a failing row
 * adds its error and is not imported, while the remaining rows still are.
 */
namespace Synonor.Drademex.Standardize.Model
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Synonor.Drademex.Standardize.Properties;

    /// <summary>
    /// Represents a reader to read in general gazetteer file.
    /// </summary>
    internal class GeneralGazetteerCsvReader : BaseCsvReader<LinkedGazetteerLookup>
    {
        #region Constants

        /// <summary>
        /// Name of the root that collects rows whose Province column is empty but whose Postcodes
        /// column is filled; AddOrUpdateGazetteerLookup marks it IsOrphanage.
        /// </summary>
        private const string OrphanName = "Orphanage_Lookups";

        /// <summary>
        /// Root for rows with an empty Province and an empty Postcodes column;
        /// TryValidatePostcodeAndAliases lets such rows through only when Aliases is filled, so
        /// they carry aliases alone.
        /// </summary>
        private const string OrphanWithoutPostcodeName = "Orphanage_Without_Postcodes_Lookups";

        /// <summary>
        /// Positions in the list SplitRowContent returns for a row, in the order of
        /// StandardHeaderList followed by ExtendedHeaderList; several checks loop over the
        /// hierarchy columns 0 to 3 by index, so those must stay contiguous and in this order.
        /// </summary>
        private const int ProvinceIndex = 0;

        private const int LocalityIndex = 1;

        private const int DependentLocalityIndex = 2;

        private const int DoubleDependentLocalityIndex = 3;

        private const int PostcodesIndex = 4;

        private const int AliasesIndex = 5;

        /// <summary>
        /// Present only when the header was accepted as extended; every read of this index is
        /// guarded by hasValidExtendedHeader, because TryValidateValues then guarantees a seventh
        /// value.
        /// </summary>
        private const int StandardAbbreviationIndex = 6;

        /// <summary>
        /// Minimum number of values a row needs without the extended header, covering indexes 0 to
        /// 5; TryValidateValues adds ExtendedHeaderList.Count to it, giving 7 when the extended
        /// header is valid.
        /// </summary>
        private const int TotalColumns = 6;

        #endregion Constants

        #region Fields

        /// <summary>
        /// The standard header
        /// </summary>
        private static readonly List<string> StandardHeaderList = new List<string>
        {
            "Province",
            "Locality",
            "DependentLocality",
            "DoubleDependentLocality",
            "Postcodes",
            "Aliases",
        };

        /// <summary>
        /// The expanded header
        /// </summary>
        private static readonly List<string> ExtendedHeaderList = new List<string>
        {
           "StandardAbbreviation",
        };
        #endregion Fields

        #region Methods

        #region Public

        /// <summary>
        /// Reads all the general gazetteer files from the specified directory.
        /// </summary>
        /// <param name="importOptions">The import options.</param>
        /// <param name="results">The results.</param>
        /// <returns>
        /// A collection of general gazetteer contents.
        /// </returns>
        /// <exception cref="DirectoryNotFoundException">Directory not found.</exception>
        public override Dictionary<string, IEnumerable<LinkedGazetteerLookup>> ReadAll(ImportOptions importOptions, out List<CsvValidationResult> results)
        {
            // The options are expected to be CsvImportOptions, which supply the directory and map
            // each file name (key) to a gazetteer name (value).
            var csvImportOptions = importOptions as CsvImportOptions;

            // A missing directory aborts the whole read with an exception, whereas a single
            // missing file below only adds a validation result and the loop moves on.
            if (!Directory.Exists(csvImportOptions.FileDirectory))
            {
                throw new DirectoryNotFoundException("Directory not found.");
            }

            var gazetteerLookups = new Dictionary<string, IEnumerable<LinkedGazetteerLookup>>();
            var validationResults = new List<CsvValidationResult>();

            foreach (var filemapping in csvImportOptions.FileMappings)
            {
                var filePath = Path.Combine(csvImportOptions.FileDirectory, filemapping.Key);

                if (!File.Exists(filePath))
                {
                    // RowNumber stays null to mark a problem with the whole file; ReadFromFile
                    // looks for such null-row results with the same gazetteer name before adding
                    // an empty-file message.
                    var result = new CsvValidationResult
                    {
                        TokenName = filemapping.Value,
                        RowNumber = null,
                        Error = string.Format(CultureInfo.InvariantCulture, Resources.ImportFileNotFoundErrorMessage, filemapping.Key),
                    };

                    validationResults.Add(result);
                    continue;
                }

                // ReadFromFile appends its own errors to validationResults and returns the roots
                // keyed by Province, ignoring case.
                var lookups = ReadFromFile(filePath, filemapping.Value, validationResults);
                // Mappings that give the same gazetteer name have their lookups merged.
                IEnumerable<LinkedGazetteerLookup> existingLookups;
                if (gazetteerLookups.TryGetValue(filemapping.Value, out existingLookups))
                {
                    // Roots are not merged by name across files: two files with the same Province
                    // value give two separate roots under one gazetteer name. ToList materialises
                    // the concatenation.
                    gazetteerLookups[filemapping.Value] = existingLookups.Concat(lookups.Values).ToList();
                }
                else
                {
                    gazetteerLookups.Add(filemapping.Value, lookups.Values.ToList());
                }
            }

            // The out parameter is assigned only on this normal return; when the directory check
            // throws, the caller gets no results list.
            results = validationResults;
            return gazetteerLookups;
        }

        #endregion Public

        #region Private

        /// <summary>
        /// Splits the specified value into list and remove empty entries.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// The list of split the value.
        /// </returns>
        private static List<string> SplitAndRemoveEmpty(string value)
        {
            // SplitRowContent comes from the base reader; the list it returns is changed in place
            // and returned.
            var valueList = SplitRowContent(value);
            for (var i = 0; i < valueList.Count; i++)
            {
                if (string.IsNullOrEmpty(valueList[i]))
                {
                    // After RemoveAt, the next entry shifts into index i, so i is stepped back to
                    // test that slot again. Example: ["A", "", "", "B"] removes index 1 twice and
                    // leaves ["A", "B"].
                    valueList.RemoveAt(i);
                    i--;
                }
            }

            return valueList;
        }

        /// <summary>
        /// Validate whether the values can be appended into the entity without conflict.
        /// </summary>
        /// <param name="rowIndex">The current line number.</param>
        /// <param name="gazetteerName">The gazetteer name.</param>
        /// <param name="values">The gazetteer values.</param>
        /// <param name="result">The result.</param>
        /// <returns>
        /// True if the values could be appended into the entity; otherwise false.
        /// </returns>
        private static bool TryValidateRelationship(int rowIndex, string gazetteerName, List<string> values, out CsvValidationResult result)
        {
            // Indexes of the non-empty hierarchy columns, kept ascending so the gap check below
            // walks them in column order.
            var validIndexes = new SortedSet<int>();
            var missingProperties = new List<string>();
            var valid = false;
            // Covers only the four hierarchy columns; TryValidateValues has already ensured values
            // holds at least six entries.
            for (var i = ProvinceIndex; i <= DoubleDependentLocalityIndex; i++)
            {
                // Every empty hierarchy column is named, including those after the last filled
                // one, so the error text lists all blanks rather than only the gap.
                if (string.IsNullOrEmpty(values[i]))
                {
                    switch (i)
                    {
                        case ProvinceIndex:
                            missingProperties.Add("Province");
                            break;
                        case LocalityIndex:
                            missingProperties.Add("Locality");
                            break;
                        case DependentLocalityIndex:
                            missingProperties.Add("DependentLocality");
                            break;
                        case DoubleDependentLocalityIndex:
                            missingProperties.Add("DoubleDependentLocality");
                            break;
                    }

                    continue;
                }

                validIndexes.Add(i);
            }

            // Here valid set to true marks a broken hierarchy and makes the method return false. A
            // row fails at once when no hierarchy column is filled, or when both Province and
            // Locality are empty (smallest filled index above 1). Example: only DependentLocality
            // filled gives a minimum of 2 and fails; only Locality filled gives 1 and goes on to
            // the gap check.
            if (validIndexes.Count < 1 || validIndexes.Min > LocalityIndex)
            {
                valid = true;
            }
            else
            {
                // Walks the filled indexes in order and fails on the first jump larger than one,
                // which means a level is skipped. Example: {0, 2} (Province and DependentLocality)
                // fails; {1, 2, 3} passes, because the hierarchy may start at Locality.
                var lastValidValueIndex = -1;
                foreach (var index in validIndexes)
                {
                    if (lastValidValueIndex == -1)
                    {
                        lastValidValueIndex = index;
                    }
                    else
                    {
                        if (index - lastValidValueIndex > 1)
                        {
                            valid = true;
                            break;
                        }
                        else
                        {
                            lastValidValueIndex = index;
                        }
                    }
                }
            }

            if (valid)
            {
                var message = string.Empty;
                // Plural wording when more than one column is blank. Example for indexes {0, 2}:
                // "Invalid relationship defined (Locality, DoubleDependentLocality values are
                // empty)."
                if (missingProperties.Count > 1)
                {
                    message = string.Format(CultureInfo.InvariantCulture, "Invalid relationship defined ({0} values are empty).", string.Join(", ", missingProperties));
                }
                else
                {
                    message = string.Format(CultureInfo.InvariantCulture, "Invalid relationship defined ({0} value is empty).", string.Join(", ", missingProperties));
                }

                result = new CsvValidationResult
                {
                    TokenName = gazetteerName,
                    RowNumber = rowIndex,
                    Error = message,
                };

                return false;
            }

            result = null;
            return true;
        }

        /// <summary>
        /// Validates the postcode and aliases. Postcodes/Alias must be defined if current row needs to have children.
        /// </summary>
        /// <param name="rowIndex">Index of the row.</param>
        /// <param name="gazetteerName">Name of the gazetteer.</param>
        /// <param name="values">The values.</param>
        /// <param name="result">The result.</param>
        /// <returns>
        /// True if the values could be appended into the entity; otherwise false./>.
        /// </returns>
        private static bool TryValidatePostcodeAndAliases(int rowIndex, string gazetteerName, List<string> values, out CsvValidationResult result)
        {
            // Runs after TryValidateRelationship, which guarantees that Province or Locality is
            // filled, so one of the two branches below always applies.
            var missingProperties = new List<string>();

            // If province value is not empty, postcodes must not be empty.
            if (!string.IsNullOrEmpty(values[ProvinceIndex]))
            {
                if (string.IsNullOrEmpty(values[PostcodesIndex]))
                {
                    missingProperties.Add("Postcodes");
                }
            }
            else if (!string.IsNullOrEmpty(values[LocalityIndex]))
            {
                // If province value is empty, but locality value is not empty, postcodes/aliases must be provided.
                if (string.IsNullOrEmpty(values[PostcodesIndex]) && string.IsNullOrEmpty(values[AliasesIndex]))
                {
                    // Both names are reported because either one would satisfy the rule; the
                    // message reads "Postcodes and Aliases are empty."
                    missingProperties.Add("Postcodes");
                    missingProperties.Add("Aliases");
                }
            }

            // Entries are joined with " and ", giving for example "Postcodes are empty." for a
            // province row without postcodes.
            if (missingProperties.Count > 0)
            {
                result = new CsvValidationResult
                {
                    TokenName = gazetteerName,
                    RowNumber = rowIndex,
                    Error = string.Format(CultureInfo.InvariantCulture, "{0} are empty.", string.Join(" and ", missingProperties)),
                };

                return false;
            }

            result = null;
            return true;
        }

        /// <summary>
        /// Validates the length of the items. The length of items cannot exceed 105 characters.
        /// </summary>
        /// <param name="rowIndex">The current line number.</param>
        /// <param name="gazetteerName">The gazetteer name.</param>
        /// <param name="values">The values.</param>
        /// <param name="hasValidExtendedHeader">if set to <c>true</c> [has valid extended header].</param>
        /// <param name="result">The result.</param>
        /// <returns>
        /// True if the values could be appended into the entity; otherwise false./>.
        /// </returns>
        private static bool TryValidateLengthLimit(int rowIndex, string gazetteerName, List<string> values, bool hasValidExtendedHeader, out CsvValidationResult result)
        {
            // Only the hierarchy columns and, with a valid extended header, the extended columns
            // are limited to 105 characters; Postcodes and Aliases are not length-checked here.
            var invalidProperties = new List<string>();
            for (int i = ProvinceIndex; i <= DoubleDependentLocalityIndex; i++)
            {
                if (!string.IsNullOrEmpty(values[i]) && values[i].Length > 105)
                {
                    switch (i)
                    {
                        case ProvinceIndex:
                            invalidProperties.Add("Province");
                            break;
                        case LocalityIndex:
                            invalidProperties.Add("Locality");
                            break;
                        case DependentLocalityIndex:
                            invalidProperties.Add("DependentLocality");
                            break;
                        case DoubleDependentLocalityIndex:
                            invalidProperties.Add("DoubleDependentLocality");
                            break;
                    }
                }
            }

            if (hasValidExtendedHeader)
            {
                // Walks indexes from 6 to 6 + ExtendedHeaderList.Count - 1 and maps each back to
                // its header name by subtracting StandardAbbreviationIndex; with the single
                // extended column, only index 6 is checked.
                for (int i = StandardAbbreviationIndex; i <= StandardAbbreviationIndex + ExtendedHeaderList.Count - 1; i++)
                {
                    if (!string.IsNullOrEmpty(values[i]) && values[i].Length > 105)
                    {
                        invalidProperties.Add(ExtendedHeaderList[i - StandardAbbreviationIndex]);
                    }
                }
            }

            // All over-long columns are collected into one message, e.g. "Province, Locality
            // exceeded 105 characters limit."
            if (invalidProperties.Count > 0)
            {
                result = new CsvValidationResult
                {
                    TokenName = gazetteerName,
                    RowNumber = rowIndex,
                    Error = string.Format(CultureInfo.InvariantCulture, "{0} exceeded 105 characters limit.", string.Join(", ", invalidProperties)),
                };

                return false;
            }

            result = null;
            return true;
        }

        /// <summary>
        /// Validates the standard spelling should not be same with aliases and/or abbreviation.
        /// </summary>
        /// <param name="rowIndex">The current line number.</param>
        /// <param name="gazetteerName">The gazetteer name.</param>
        /// <param name="values">The values.</param>
        /// <param name="hasValidExtendedHeader">if set to <c>true</c> [has valid extended header].</param>
        /// <param name="result">The result.</param>
        /// <returns>
        /// True if the values could be appended into the entity; otherwise false./>.
        /// </returns>
        private static bool TryValidateStandardSpellingIsDuplicateWithAliasAndAbbreviation(int rowIndex, string gazetteerName, List<string> values, bool hasValidExtendedHeader, out CsvValidationResult result)
        {
            // Without a valid extended header the abbreviation is empty, and because only
            // non-empty column values are compared, the abbreviation test then never matches.
            var standardAbbreviation = hasValidExtendedHeader ? values[StandardAbbreviationIndex] : string.Empty;
            // Aliases are split, but empty entries are kept; they cannot equal the non-empty value
            // being compared.
            var aliases = string.IsNullOrEmpty(values[AliasesIndex]) ? new List<string>() : SplitRowContent(values[AliasesIndex]);

            var messages = new List<string>();
            var header = string.Empty;
            var value = string.Empty;
            // Scans from the deepest level upward and stops at the first filled column, so only
            // the deepest named level is compared; AppendGazetteer attaches aliases and the
            // abbreviation to that same level. Example: Locality "Northfield" with
            // DependentLocality empty and an alias "NORTHFIELD" fails, while a Province equal to
            // an alias passes when Locality is filled.
            for (int i = DoubleDependentLocalityIndex; i >= ProvinceIndex; i--)
            {
                value = values[i];
                if (!string.IsNullOrEmpty(value))
                {
                    switch (i)
                    {
                        case ProvinceIndex:
                            header = "Province";
                            break;
                        case LocalityIndex:
                            header = "Locality";
                            break;
                        case DependentLocalityIndex:
                            header = "DependentLocality";
                            break;
                        case DoubleDependentLocalityIndex:
                            header = "DoubleDependentLocality";
                            break;
                    }

                    // The comparison ignores case, so an alias that differs only in letter case
                    // still counts as a duplicate.
                    if (aliases.Where(a => a.Equals(value, StringComparison.OrdinalIgnoreCase)).Any())
                    {
                        messages.Add("Aliases");
                    }

                    if (value.Equals(standardAbbreviation, StringComparison.OrdinalIgnoreCase))
                    {
                        messages.Add("StandardAbbreviation");
                    }

                    // After the break, header and value still hold the deepest level's column name
                    // and text, which the error message uses.
                    break;
                }
            }

            // Example message when both match: "Locality has same value [Northfield] as Aliases,
            // StandardAbbreviation."
            if (messages.Count > 0)
            {
                result = new CsvValidationResult
                {
                    TokenName = gazetteerName,
                    RowNumber = rowIndex,
                    Error = string.Format(CultureInfo.InvariantCulture, "{0} has same value [{1}] as {2}.", header, value, string.Join(", ", messages)),
                };

                return false;
            }

            result = null;
            return true;
        }

        /// <summary>
        /// Validates the aliases should not be same as abbreviation.
        /// </summary>
        /// <param name="rowIndex">The current line number.</param>
        /// <param name="gazetteerName">The gazetteer name.</param>
        /// <param name="values">The values.</param>
        /// <param name="hasValidExtendedHeader">if set to <c>true</c> [has valid extended header].</param>
        /// <param name="result">The result.</param>
        /// <returns>
        /// True if the values could be appended into the entity; otherwise false./>.
        /// </returns>
        private static bool TryValidateAliasAndAbbreviationHasSameValue(int rowIndex, string gazetteerName, List<string> values, bool hasValidExtendedHeader, out CsvValidationResult result)
        {
            var aliases = string.IsNullOrEmpty(values[AliasesIndex]) ? new List<string>() : SplitRowContent(values[AliasesIndex]);
            // Without the extended column or without any aliases there is nothing to compare, so
            // the check passes.
            if (!hasValidExtendedHeader || aliases.Count < 1)
            {
                result = null;
                return true;
            }

            var standardAbbreviation = values[StandardAbbreviationIndex];
            // Case-insensitive like the other duplicate checks; the message quotes the
            // abbreviation as written in the row.
            if (aliases.Where(a => a.Equals(standardAbbreviation, StringComparison.OrdinalIgnoreCase)).Any())
            {
                result = new CsvValidationResult
                {
                    TokenName = gazetteerName,
                    RowNumber = rowIndex,
                    Error = string.Format(CultureInfo.InvariantCulture, "Aliases contains value [{0}] same as StandardAbbreviation.", standardAbbreviation),
                };

                return false;
            }

            result = null;
            return true;
        }

        /// <summary>
        /// Validates the values.
        /// </summary>
        /// <param name="rowIndex">The current line number.</param>
        /// <param name="gazetteerName">The gazetteer name.</param>
        /// <param name="values">The gazetteer values.</param>
        /// <param name="hasValidExtendedHeader">if set to <c>true</c> [has valid extended header].</param>
        /// <param name="result">The result.</param>
        /// <returns>
        /// True if the validation passed; otherwise false.
        /// </returns>
        private static bool TryValidateValues(int rowIndex, string gazetteerName, List<string> values, bool hasValidExtendedHeader, out CsvValidationResult result)
        {
            // Column count is checked first because every later check indexes values directly, up
            // to AliasesIndex, or StandardAbbreviationIndex when the extended header is valid.
            // Example: with the extended header a row must split into at least 7 values, and 6
            // values give the corrupted-record message. Values beyond the required count are not
            // read.
            if (values.Count < TotalColumns + (hasValidExtendedHeader ? ExtendedHeaderList.Count : 0))
            {
                result = new CsvValidationResult
                {
                    RowNumber = rowIndex,
                    TokenName = gazetteerName,
                    Error = Resources.ImportFileCorruptedRecordMessage,
                };

                return false;
            }

            // The checks run in a fixed order and stop at the first failure, so a row reports at
            // most one error; the postcode check relies on the relationship check having passed.
            if (!TryValidateRelationship(rowIndex, gazetteerName, values, out result))
            {
                return false;
            }

            if (!TryValidatePostcodeAndAliases(rowIndex, gazetteerName, values, out result))
            {
                return false;
            }

            if (!TryValidateStandardSpellingIsDuplicateWithAliasAndAbbreviation(rowIndex, gazetteerName, values, hasValidExtendedHeader, out result))
            {
                return false;
            }

            if (!TryValidateAliasAndAbbreviationHasSameValue(rowIndex, gazetteerName, values, hasValidExtendedHeader, out result))
            {
                return false;
            }

            // The length check runs last, so an over-long value that also duplicates an alias is
            // reported as the duplicate.
            return TryValidateLengthLimit(rowIndex, gazetteerName, values, hasValidExtendedHeader, out result);
        }

        /// <summary>
        /// Appends the values into the parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="values">The values.</param>
        /// <param name="hasValidExtendedHeader">if set to <c>true</c> [has valid extended header].</param>
        private static void AppendGazetteer(LinkedGazetteerLookup parent, List<string> values, bool hasValidExtendedHeader)
        {
            // Nodes for the three levels below the root; each is reused via TryGetChildren when an
            // earlier row created it, so rows sharing a path merge into one branch.
            LinkedGazetteerLookup localityLookup = null,
                                  dependentLookup = null,
                                  doubleDependentLookup = null;

            var localityVal = values[LocalityIndex];
            var dependentVal = values[DependentLocalityIndex];
            var doubleDependentVal = values[DoubleDependentLocalityIndex];
            var rootAbbr = hasValidExtendedHeader ? values[StandardAbbreviationIndex] : string.Empty;
            // Empty entries are dropped, so blank pieces in the Aliases or Postcodes cell add
            // nothing to a node.
            var aliases = SplitAndRemoveEmpty(values[AliasesIndex]);
            var postcodes = SplitAndRemoveEmpty(values[PostcodesIndex]);

            // Postcodes are added at every level along the row's path, so each ancestor gathers
            // the postcodes of all rows beneath it. Example: two rows for different localities
            // under one province, with postcodes P1 and P2, give the province both and each
            // locality one.
            parent.AddPostcode(postcodes);

            if (!string.IsNullOrEmpty(localityVal))
            {
                if (!parent.TryGetChildren(localityVal, out localityLookup))
                {
                    localityLookup = parent.AddChildren(localityVal);
                }

                localityLookup.AddPostcode(postcodes);

                if (!string.IsNullOrEmpty(dependentVal))
                {
                    if (!localityLookup.TryGetChildren(dependentVal, out dependentLookup))
                    {
                        dependentLookup = localityLookup.AddChildren(dependentVal);
                    }

                    dependentLookup.AddPostcode(postcodes);

                    if (!string.IsNullOrEmpty(doubleDependentVal))
                    {
                        if (!dependentLookup.TryGetChildren(doubleDependentVal, out doubleDependentLookup))
                        {
                            doubleDependentLookup = dependentLookup.AddChildren(doubleDependentVal);
                        }

                        doubleDependentLookup.AddPostcode(postcodes);
                        // Aliases and the abbreviation go only to the deepest filled level, the
                        // same level
                        // TryValidateStandardSpellingIsDuplicateWithAliasAndAbbreviation compared.
                        doubleDependentLookup.AddAliases(aliases);

                        // An empty abbreviation never clears one set by an earlier row for the
                        // same node, while a later non-empty one replaces it.
                        if (!string.IsNullOrEmpty(rootAbbr))
                        {
                            doubleDependentLookup.StandardAbbreviation = rootAbbr;
                        }
                    }
                    else
                    {
                        dependentLookup.AddAliases(aliases);
                        if (!string.IsNullOrEmpty(rootAbbr))
                        {
                            dependentLookup.StandardAbbreviation = rootAbbr;
                        }
                    }
                }
                else
                {
                    localityLookup.AddAliases(aliases);

                    if (!string.IsNullOrEmpty(rootAbbr))
                    {
                        localityLookup.StandardAbbreviation = rootAbbr;
                    }
                }
            }
            else
            {
                // Reached only for a row that names the root alone, i.e. a Province-only row,
                // because an orphan row always has Locality filled after validation.
                parent.AddAliases(aliases);

                if (!string.IsNullOrEmpty(rootAbbr))
                {
                    parent.StandardAbbreviation = rootAbbr;
                }
            }
        }

        /// <summary>
        /// Adds the or update gazetteer lookup.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="gazetteerLookups">The gazetteer lookups.</param>
        /// <param name="hasValidExtendedHeader">if set to <c>true</c> [has valid extended header].</param>
        private static void AddOrUpdateGazetteerLookup(List<string> values, Dictionary<string, LinkedGazetteerLookup> gazetteerLookups, bool hasValidExtendedHeader)
        {
            LinkedGazetteerLookup current;
            // values[0] is the Province column; the dictionary passed in ignores case, so "North"
            // and "NORTH" share one root.
            var key = values[0];

            if (!string.IsNullOrEmpty(key))
            {
                if (!gazetteerLookups.TryGetValue(key, out current))
                {
                    current = new LinkedGazetteerLookup(key, null);
                    gazetteerLookups.Add(current.Name, current);
                }

                AppendGazetteer(current, values, hasValidExtendedHeader);
            }
            else
            {
                // Rows without a Province are split into two orphanage roots by whether Postcodes
                // is filled; these fixed names share the dictionary with the Province keys.
                var token = string.IsNullOrEmpty(values[PostcodesIndex]) ? OrphanWithoutPostcodeName : OrphanName;

                if (!gazetteerLookups.TryGetValue(token, out current))
                {
                    // IsOrphanage makes GeneralGazetteerCsvWriter write the children of this root
                    // with an empty first column and no row for the root itself.
                    current = new LinkedGazetteerLookup(token, null)
                    {
                        IsOrphanage = true
                    };

                    gazetteerLookups.Add(current.Name, current);
                }

                // From here an orphan row is appended like any other, and its Locality becomes a
                // child of the orphanage root.
                AppendGazetteer(current, values, hasValidExtendedHeader);
            }
        }

        /// <summary>
        /// Reads from file.
        /// </summary>
        /// <param name="gazetteerName">Name of the gazetteer.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="validationResults">The validation results.</param>
        /// <returns>
        /// A collection of gazetteer contents.
        /// </returns>
        private static Dictionary<string, LinkedGazetteerLookup> ReadFromFile(string filePath, string gazetteerName, List<CsvValidationResult> validationResults)
        {
            // Keys ignore case, so rows with the same Province in different casing merge into one
            // root.
            var gazetteerDictionary = new Dictionary<string, LinkedGazetteerLookup>(StringComparer.OrdinalIgnoreCase);
            var fileName = Path.GetFileName(filePath);
            // ReadFile is the base reader's loader; the list index of each line is later reported
            // as its row number, with the header at 0.
            var lines = ReadFile(filePath);

            // Check for header and empty file.
            var withHeader = false;
            if (lines.Any())
            {
                // Only the first line can be the header, and it is checked against the six
                // standard column names.
                withHeader = IsHeaderLine(lines[0], StandardHeaderList);
            }

            // A file with no lines, or with a header line alone, counts as empty.
            if ((withHeader && lines.Count == 1) || !lines.Any())
            {
                // Any earlier null-row result for this gazetteer name, such as a missing-file or
                // empty-file result from another mapping to the same name, suppresses a second
                // empty-file message.
                var emptyResult = validationResults.Where(x => !x.RowNumber.HasValue && string.Equals(x.TokenName, gazetteerName)).FirstOrDefault();
                if (emptyResult == null)
                {
                    CsvValidationResult result = new CsvValidationResult
                    {
                        Error = string.Format(CultureInfo.InvariantCulture, Resources.ImportFileEmptyErrorMessage, fileName),
                        TokenName = gazetteerName,
                        RowNumber = null,
                    };
                    validationResults.Add(result);
                }
            }

            if (!withHeader && lines.Any())
            {
                var result = new CsvValidationResult
                {
                    Error = Resources.ImportFileWithoutHeaderMessage,
                    TokenName = gazetteerName,
                    RowNumber = 0,
                };

                validationResults.Add(result);
            }

            var hasValidExtendedHeader = false;
            // A header split into more than six cells must match the standard plus extended names.
            // Otherwise an error is reported, yet rows are still read, validated and imported as
            // six-column rows, so StandardAbbreviation is ignored.
            if (withHeader && SplitRowContent(lines[0]).Count > StandardHeaderList.Count)
            {
                var headerList = StandardHeaderList.Concat(ExtendedHeaderList).ToList();
                hasValidExtendedHeader = IsHeaderLine(lines[0], headerList);
                if (!hasValidExtendedHeader)
                {
                    var result = new CsvValidationResult
                    {
                        Error = Resources.ImportFileInvalidExtendedHeaderMessage,
                        TokenName = gazetteerName,
                        RowNumber = 0,
                    };

                    validationResults.Add(result);
                }
            }

            // i is the zero-based index into lines and is reported as the row number, so with a
            // header the first data row is row 1.
            for (int i = withHeader ? 1 : 0; i < lines.Count; i++)
            {
                var line = lines[i];

                // Blank lines and lines starting with ';' are skipped without adding any result.
                if (string.IsNullOrEmpty(line) || line.StartsWith(";", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                CsvValidationResult validationResult;

                // When TryValidateLineIsEmpty reports a problem, its result lacks the row and
                // gazetteer, which are filled in here before the result is added.
                if (TryValidateLineIsEmpty(line, out validationResult))
                {
                    validationResult.RowNumber = i;
                    validationResult.TokenName = gazetteerName;
                    validationResults.Add(validationResult);

                    continue;
                }

                var values = SplitRowContent(line);

                // Only rows that pass every check reach the dictionary; a failing row contributes
                // its single error and is left out, while later rows are still processed.
                if (TryValidateValues(i, gazetteerName, values, hasValidExtendedHeader, out validationResult))
                {
                    AddOrUpdateGazetteerLookup(values, gazetteerDictionary, hasValidExtendedHeader);
                }
                else
                {
                    validationResults.Add(validationResult);
                }
            }

            return gazetteerDictionary;
        }
        #endregion Private

        #endregion Methods
    }
}
