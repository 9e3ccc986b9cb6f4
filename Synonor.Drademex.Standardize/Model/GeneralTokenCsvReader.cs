/*
 * Loads token lookup tables from CSV files into a dictionary keyed by token name. Problems with a
 * file or a row are collected as validation results, and reading carries on. ReadAll walks the
 * file mappings and hands each existing file to ReadTokenLookup. That method detects the header,
 * splits and cleans each row, builds a TokenLookup, runs the inherited validators and rejects
 * duplicate values. After every file is read, CreateAdditionalTokenLookup extends each table with
 * copies whose Value is the standard spelling, abbreviation or primary language, and
 * _tokenLookupCollection carries the tables between these two steps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Synonor.Drademex.Standardize.Model.Validator;
using Synonor.Drademex.Standardize.Properties;

namespace Synonor.Drademex.Standardize.Model
{
    internal class GeneralTokenCsvReader : BaseCsvReader<TokenLookup>
    {
        /// <summary>
        /// Positions of the standard fields within a split row; the writer emits its standard
        /// columns in this same order, so written files read back into the same fields.
        /// </summary>
        private const int ValueIndex = 0;
        private const int ConfidenceIndex = 1;
        private const int EventNumberIndex = 2;
        private const int StandardSpellingIndex = 3;
        private const int StandardAbbreviationIndex = 4;
        private const int PrimaryLanguageIndex = 5;
        /// <summary>
        /// Minimum field count of a row; ReadTokenLookup adds one more for each additional header
        /// column.
        /// </summary>
        private const int TotalColumns = 6;
        /// <summary>
        /// Matches a run of commas squeezed between two words that contain no space or comma, as in
        /// "St,Mary" or "a,,b"; RemoveContentComma uses it.
        /// </summary>
        private static Regex _regex = new Regex(@"(?<firstWord>[^,\s]+)(?<comma>,)+(?<secondWord>[^,\s]+)", RegexOptions.Compiled);

        /// <summary>
        /// Filled by ReadAll and then extended in place by CreateAdditionalTokenLookup; each value
        /// is the List&lt;TokenLookup&gt; returned by ReadTokenLookup.
        /// </summary>
        private Dictionary<string, IEnumerable<TokenLookup>> _tokenLookupCollection;

        public override Dictionary<string, IEnumerable<TokenLookup>> ReadAll(ImportOptions importOptions, out List<CsvValidationResult> results)
        {
            if (importOptions == null)
            {
                throw new ArgumentNullException(nameof(importOptions));
            }

            var csvImportOptions = importOptions as CsvImportOptions;

            if (!Directory.Exists(csvImportOptions.FileDirectory))
            {
                throw new DirectoryNotFoundException("Directory not found.");
            }

            // A new dictionary on each call, so tables from an earlier ReadAll are not carried
            // over.
            _tokenLookupCollection = new Dictionary<string, IEnumerable<TokenLookup>>();

            List<CsvValidationResult> csvValidationResults = new List<CsvValidationResult>();
            // Each mapping pairs a file name (Key) with the token name (Value) that its table is
            // stored under; a missing file yields a result with no row number, and the loop moves
            // on to the next mapping.
            foreach (KeyValuePair<string, string> filePair in csvImportOptions.FileMappings)
            {
                var filePath = Path.Combine(csvImportOptions.FileDirectory, filePair.Key);
                if (!File.Exists(filePath))
                {
                    csvValidationResults.Add(new CsvValidationResult()
                    {
                        TokenName = filePair.Value,
                        RowNumber = null,
                        Error = string.Format(CultureInfo.InvariantCulture, Resources.ImportFileNotFoundErrorMessage, filePair.Key)
                    });

                    continue;
                }

                List<CsvValidationResult> validationResults = null;
                bool hasHeader = csvImportOptions.HasHeader;
                // The header flag passed out is detected from the file content, not taken from the
                // options.
                var importTokenLookup = ReadTokenLookup(filePath, filePair.Value, out validationResults, out hasHeader);

                // The "HasHeader" setting is overwritten for each file, so after the loop it
                // reflects the last file read.
                importOptions.AddSetting("HasHeader", hasHeader);
                csvValidationResults.AddRange(validationResults);
                // Dictionary.Add throws ArgumentException if two mappings name the same token.
                _tokenLookupCollection.Add(filePair.Value, importTokenLookup);
            }

            // Runs only after every file is read, because it derives extra entries from the
            // finished tables.
            CreateAdditionalTokenLookup();

            results = csvValidationResults;

            return _tokenLookupCollection;
        }

        /// <summary>
        /// Maps each header column that is not a TokenLookup property name to its column index,
        /// stopping at the first empty header cell. Example:
        /// "Value,Confidence,EventNumber,StandardSpelling,StandardAbbreviation,PrimaryLanguage,Region"
        /// yields { Region: 6 }. Matching is case-sensitive, so a header "value" would count as an
        /// additional property.
        /// </summary>
        private static Dictionary<string, int> MapAdditionalPropertyHeaderWithIndex(List<string> lookupMainProperty, List<string> fileContents)
        {
            var mapping = new Dictionary<string, int>();
            List<string> headers = BaseCsvReader<TokenLookup>.SplitRowContent(fileContents[0]);

            for (int i = 0; i < headers.Count; i++)
            {
                if (string.IsNullOrEmpty(headers[i]))
                {
                    break;
                }

                if (!lookupMainProperty.Contains(headers[i]))
                {
                    mapping.Add(headers[i], i);
                }
            }

            return mapping;
        }

        /// <summary>
        /// Throws InvalidOperationException when a row's Value equals, ignoring case, one already
        /// accepted from the same file, such as "STREET" after "Street"; ReadTokenLookup records it
        /// as a row error.
        /// </summary>
        private static void CheckDuplicateValue(TokenLookup tokenLookup, List<TokenLookup> tokenLookupList)
        {
            if (tokenLookupList.Any(e => string.Equals(e.Value, tokenLookup.Value, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidOperationException("Duplicate values are found.");
            }
        }

        /// <summary>
        /// Builds a TokenLookup from a cleaned row whose length the caller has already checked. For
        /// the Events token, spelling, abbreviation and primary language become empty, Confidence
        /// becomes null and additional properties are skipped. Otherwise every standard column and
        /// each mapped additional column is copied, with nulls turned into empty strings.
        /// </summary>
        private static TokenLookup CreateTokenLookup(List<string> values, Dictionary<string, int> additionalPropertyValueIndexMapping, bool shouldOnlyImportEvent)
        {
            var tokenLookup = new TokenLookup();

            if (shouldOnlyImportEvent)
            {
                tokenLookup.StandardSpelling = string.Empty;
                tokenLookup.StandardAbbreviation = string.Empty;
                tokenLookup.PrimaryLanguage = string.Empty;
                tokenLookup.Confidence = null;
            }
            else
            {
                tokenLookup.StandardSpelling = values[StandardSpellingIndex] ?? string.Empty;
                tokenLookup.StandardAbbreviation = values[StandardAbbreviationIndex] ?? string.Empty;
                tokenLookup.PrimaryLanguage = values[PrimaryLanguageIndex] ?? string.Empty;
                tokenLookup.Confidence = BaseCsvReader<TokenLookup>.ParseNullableInt(values[ConfidenceIndex]);

                foreach (var mapping in additionalPropertyValueIndexMapping)
                {
                    string value = values[mapping.Value] ?? string.Empty;
                    tokenLookup.AddAdditionalProperty(mapping.Key, value);
                }
            }

            // Value and EventNumber are read for every token, Events included.
            tokenLookup.Value = values[ValueIndex] ?? string.Empty;
            tokenLookup.EventNumber = BaseCsvReader<TokenLookup>.ParseNullableUInt(values[EventNumberIndex]);

            return tokenLookup;
        }

        /// <summary>
        /// True only for a non-empty value not yet present as a Value or as an already derived
        /// entry; both dictionaries compare ignoring case, so "st" blocks "ST".
        /// </summary>
        private static bool ValidateValueShouldAdd(string value, Dictionary<string, TokenLookup> valueTokenLookups, Dictionary<string, TokenLookup> additionalTokenLookups)
        {
            return !string.IsNullOrEmpty(value) &&
                   !valueTokenLookups.ContainsKey(value) && !additionalTokenLookups.ContainsKey(value);
        }

        /// <summary>
        /// Copies every standard field and each additional property onto a new TokenLookup,
        /// replacing only Value.
        /// </summary>
        private static TokenLookup CloneTokenLookupForValue(TokenLookup tokenLookup, string value)
        {
            var returnToken = new TokenLookup();

            returnToken.Value = value;
            returnToken.Confidence = tokenLookup.Confidence;
            returnToken.EventNumber = tokenLookup.EventNumber;
            returnToken.StandardSpelling = tokenLookup.StandardSpelling;
            returnToken.StandardAbbreviation = tokenLookup.StandardAbbreviation;
            returnToken.PrimaryLanguage = tokenLookup.PrimaryLanguage;

            foreach (string addiPropertyName in tokenLookup.AdditionalPropertyNames())
            {
                string addiPropertyValue = tokenLookup.GetAdditionalProperty(addiPropertyName);
                returnToken.AddAdditionalProperty(addiPropertyName, addiPropertyValue);
            }

            return returnToken;
        }

        /// <summary>
        /// Turns commas inside each field into word separators: each "word,word" pair becomes "word
        /// word", with a run of commas counted as one, then leftover commas are dropped and the
        /// field is trimmed. Example: "St,Mary" gives "St Mary", "a,,b" gives "a b", and "x, y"
        /// does not match the pattern and gives "x y". The loop ends because each replacement
        /// removes at least one comma.
        /// </summary>
        private static List<string> RemoveContentComma(List<string> values)
        {
            var newContents = new List<string>();

            for (int i = 0; i < values.Count; i++)
            {
                string content = values[i];

                var match = _regex.Match(content);

                while (match.Success)
                {
                    string firstWord = match.Groups["firstWord"].Value;
                    string secondWord = match.Groups["secondWord"].Value;

                    string before = match.Value;
                    string after = firstWord + " " + secondWord;
                    // Replace changes every occurrence of the matched text in the field, not only
                    // the one just found.
                    content = content.Replace(before, after);

                    match = _regex.Match(content);
                }

                newContents.Add(content.Replace(",", string.Empty).Trim());
            }

            return newContents;
        }

        /// <summary>
        /// Lists TokenLookup's public instance property names except "Type". These serve as the
        /// standard header names, used both to detect a header line and to keep standard columns
        /// out of the additional mapping.
        /// </summary>
        private static List<string> GetHeadersFromTokenProperties()
        {
            var headers = typeof(TokenLookup).GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(e => e.Name).ToList();
            headers.Remove("Type");

            return headers;
        }

        /// <summary>
        /// Reads one file into a list of lookups plus row results. Row numbers are zero-based
        /// indexes into the file lines, so with a header the first data row is 1. A row that fails
        /// any check is left out, and reading continues with the next line.
        /// </summary>
        private IEnumerable<TokenLookup> ReadTokenLookup(string filePath, string tokenName, out List<CsvValidationResult> results, out bool hasHeader)
        {
            var tokenLookups = new List<TokenLookup>();
            results = new List<CsvValidationResult>();
            string fileName = Path.GetFileName(filePath);
            // The comparison ignores case, so "events" also switches to the event-only import.
            bool shouldOnlyImportEvent = tokenName.Equals("Events", StringComparison.OrdinalIgnoreCase);

            List<string> fileContents = BaseCsvReader<TokenLookup>.ReadFile(filePath);
            List<string> defaultHeaders = GetHeadersFromTokenProperties();
            hasHeader = fileContents.Any() && BaseCsvReader<TokenLookup>.IsHeaderLine(fileContents[0], defaultHeaders);

            // By precedence this is (a header with no data lines) or (no lines at all); both are
            // reported as an empty file with no row number.
            if (hasHeader && fileContents.Count == 1 || !fileContents.Any())
            {
                if (results.Where(x => !x.RowNumber.HasValue && string.Equals(x.TokenName, tokenName)).FirstOrDefault() == null)
                {
                    results.Add(new CsvValidationResult
                    {
                        Error = string.Format(CultureInfo.InvariantCulture, Resources.ImportFileEmptyErrorMessage, fileName),
                        TokenName = tokenName,
                        RowNumber = null
                    });
                }
            }

            if (!hasHeader && fileContents.Any())
            {
                results.Add(new CsvValidationResult
                {
                    Error = Resources.ImportFileWithoutHeaderMessage,
                    TokenName = tokenName,
                    RowNumber = 0
                });
            }

            var additionalPropertyValueIndexMapping = new Dictionary<string, int>();
            if (hasHeader)
            {
                additionalPropertyValueIndexMapping = MapAdditionalPropertyHeaderWithIndex(defaultHeaders, fileContents);
            }

            int startContent = (hasHeader) ? 1 : 0;
            for (int i = startContent; i < fileContents.Count; i++)
            {
                string line = fileContents[i];

                // Lines starting with a semicolon are comment lines and are skipped without a
                // result.
                if (line.StartsWith(";", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                CsvValidationResult lineValidationResult;
                // The base check builds the result for a blank line; its row index and token name
                // are filled in here.
                if (BaseCsvReader<TokenLookup>.TryValidateLineIsEmpty(line, out lineValidationResult))
                {
                    lineValidationResult.RowNumber = i;
                    lineValidationResult.TokenName = tokenName;
                    results.Add(lineValidationResult);
                    continue;
                }

                List<string> values = RemoveContentComma(BaseCsvReader<TokenLookup>.SplitRowContent(line));

                // Example: with one additional column a row needs at least 7 fields after
                // splitting, and fewer is reported as a corrupted record.
                if (values.Count < TotalColumns + additionalPropertyValueIndexMapping.Count)
                {
                    lineValidationResult = new CsvValidationResult();
                    lineValidationResult.RowNumber = i;
                    lineValidationResult.TokenName = tokenName;
                    lineValidationResult.Error = Resources.ImportFileCorruptedRecordMessage;
                    results.Add(lineValidationResult);

                    continue;
                }

                try
                {
                    var tokenLookup = CreateTokenLookup(values, additionalPropertyValueIndexMapping, shouldOnlyImportEvent);

                    // Validators come from the base reader; a TokenLookupValidator also receives
                    // the token name, while the others see only the lookup.
                    foreach (var validator in Validators)
                    {
                        var tokenLookupValidator = validator as TokenLookupValidator;
                        if (tokenLookupValidator != null)
                        {
                            tokenLookupValidator.Validate(tokenName, tokenLookup);
                        }
                        else
                        {
                            validator.Validate(tokenLookup);
                        }
                    }

                    // Runs after validation, so a row that fails validation is reported for that
                    // failure rather than as a duplicate.
                    CheckDuplicateValue(tokenLookup, tokenLookups);

                    tokenLookups.Add(tokenLookup);
                }
                catch (InvalidOperationException invalidException)
                {
                    lineValidationResult = new CsvValidationResult();
                    lineValidationResult.TokenName = tokenName;
                    lineValidationResult.RowNumber = i;
                    lineValidationResult.Error = invalidException.Message;

                    results.Add(lineValidationResult);
                }
                catch (ValidationException validationException)
                {
                    // Prefers the first property error over the first general error; if both are
                    // empty, Error is left unset.
                    lineValidationResult = new CsvValidationResult();
                    lineValidationResult.TokenName = tokenName;
                    lineValidationResult.RowNumber = i;
                    string firstError = validationException.ValidationResult.GeneralErrors.FirstOrDefault();
                    var firstPropertyError = validationException.ValidationResult.PropertyErrors.FirstOrDefault();

                    if (!string.IsNullOrEmpty(firstPropertyError.Key))
                    {
                        lineValidationResult.Error = firstPropertyError.Value;
                    }
                    else if (!string.IsNullOrEmpty(firstError))
                    {
                        lineValidationResult.Error = firstError;
                    }

                    results.Add(lineValidationResult);
                }
                catch (Exception ex)
                {
                    lineValidationResult = new CsvValidationResult();
                    lineValidationResult.TokenName = tokenName;
                    lineValidationResult.RowNumber = i;
                    // Any other exception is recorded with an "Unknown error : " prefix instead of
                    // ending the import.
                    lineValidationResult.Error = "Unknown error : " + ex.Message;

                    results.Add(lineValidationResult);
                }
            }

            return tokenLookups;
        }

        /// <summary>
        /// For each token table, adds derived entries whose Value is a row's StandardSpelling,
        /// StandardAbbreviation or PrimaryLanguage, with the row's other fields copied over.
        /// Example: a row with Value "Str", StandardSpelling "Street" and StandardAbbreviation "St"
        /// adds entries "Street" and "St", unless a row or an earlier derived entry already has
        /// that value, ignoring case. Event tables gain nothing, because those three fields are
        /// empty.
        /// </summary>
        private void CreateAdditionalTokenLookup()
        {
            var duplicateAdditionalTokenLookups = new Dictionary<string, List<TokenLookup>>();
            foreach (KeyValuePair<string, IEnumerable<TokenLookup>> lookup in _tokenLookupCollection)
            {
                string tokenName = lookup.Key;
                var tokenLookups = lookup.Value;

                var valueTokenLookupCollection = new Dictionary<string, TokenLookup>(StringComparer.OrdinalIgnoreCase);
                var additionalValueTokenLookupCollection = new Dictionary<string, TokenLookup>(StringComparer.OrdinalIgnoreCase);
                foreach (TokenLookup tokenLookup in tokenLookups)
                {
                    // Keeps only the first row for each value, compared ignoring case.
                    if (!valueTokenLookupCollection.ContainsKey(tokenLookup.Value))
                    {
                        valueTokenLookupCollection.Add(tokenLookup.Value, tokenLookup);
                    }
                }

                // When several rows would derive the same value, the first row wins, and within a
                // row spelling is checked before abbreviation and primary language.
                foreach (TokenLookup tokenLookup in valueTokenLookupCollection.Values)
                {
                    if (ValidateValueShouldAdd(tokenLookup.StandardSpelling, valueTokenLookupCollection, additionalValueTokenLookupCollection))
                    {
                        TokenLookup additionalTokenLooup = CloneTokenLookupForValue(tokenLookup, tokenLookup.StandardSpelling);
                        additionalValueTokenLookupCollection.Add(additionalTokenLooup.Value, additionalTokenLooup);
                    }

                    if (ValidateValueShouldAdd(tokenLookup.StandardAbbreviation, valueTokenLookupCollection, additionalValueTokenLookupCollection))
                    {
                        TokenLookup additionalTokenLooup = CloneTokenLookupForValue(tokenLookup, tokenLookup.StandardAbbreviation);
                        additionalValueTokenLookupCollection.Add(additionalTokenLooup.Value, additionalTokenLooup);
                    }

                    if (ValidateValueShouldAdd(tokenLookup.PrimaryLanguage, valueTokenLookupCollection, additionalValueTokenLookupCollection))
                    {
                        TokenLookup additionalTokenLooup = CloneTokenLookupForValue(tokenLookup, tokenLookup.PrimaryLanguage);
                        additionalValueTokenLookupCollection.Add(additionalTokenLooup.Value, additionalTokenLooup);
                    }
                }

                // Derived entries are collected per token here and appended in a second pass.
                duplicateAdditionalTokenLookups.Add(tokenName, additionalValueTokenLookupCollection.Values.ToList());
            }

            foreach (KeyValuePair<string, List<TokenLookup>> lookup in duplicateAdditionalTokenLookups)
            {
                // The cast succeeds because ReadTokenLookup returns a List<TokenLookup>; derived
                // entries go after the original rows.
                var lookupCollection = _tokenLookupCollection[lookup.Key] as List<TokenLookup>;
                foreach (TokenLookup tokenLookup in lookup.Value)
                {
                    lookupCollection.Add(tokenLookup);
                }
            }
        }
    }
}
