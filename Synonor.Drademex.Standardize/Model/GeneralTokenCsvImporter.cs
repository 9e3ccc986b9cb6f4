/*
 * Imports general token CSV files into a token store through DalProvider, at the Global, Language
 * or Country level named in the options. The constructor hands every validator to a
 * GeneralTokenCsvReader. Validate must be called before Import, because it reads the files and
 * stores both the token lookups and the validation results in fields that Import and
 * OverwriteExistingTokenLookup then use. Import loads the stored collections and saves the CSV
 * lookups directly when none were loaded; otherwise it first merges them in append or overwrite
 * mode. Lookups are grouped by category, which is the dictionary key.
 */
namespace Synonor.Drademex.Standardize.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Synonor.Drademex.Standardize.Dal;
    using Synonor.Drademex.Standardize.Model.Validator;

    /// <summary>
    /// Represents an importer for general tokens via CSV format.
    /// </summary>
    internal class GeneralTokenCsvImporter : IImporter
    {
        #region Fields

        /// <summary>
        /// The reader.
        /// </summary>
        private GeneralTokenCsvReader _reader;

        /// <summary>
        /// The validation results.
        /// </summary>
        private List<CsvValidationResult> _validationResults;

        /// <summary>
        /// The provider.
        /// </summary>
        private DalProvider _provider;

        /// <summary>
        /// The CSV token lookup collections.
        /// </summary>
        private Dictionary<string, IEnumerable<TokenLookup>> _csvTokenLookupCollections;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralTokenCsvImporter"/> class.
        /// </summary>
        /// <param name="validators">The validators.</param>
        /// <param name="provider">The provider.</param>
        /// <exception cref="ArgumentException">Validators are null.</exception>
        public GeneralTokenCsvImporter(IEnumerable<BaseValidator<TokenLookup>> validators, DalProvider provider)
        {
            // Only validators are checked for null; the provider is stored as passed.
            if (validators == null)
            {
                throw new ArgumentException("Validators are null.", "validators");
            }

            this._reader = new GeneralTokenCsvReader();
            this._validationResults = new List<CsvValidationResult>();
            this._provider = provider;

            foreach (var validator in validators)
            {
                // Validators are registered once, on the single reader this instance reuses for
                // each Validate call.
                this._reader.AddValidator(validator);
            }
        }

        #region Methods

        #region Public

        /// <summary>
        /// Validates the csv files.
        /// </summary>
        /// <param name="importOptions">The import options.</param>
        /// <returns>
        /// A list of <see cref="CsvValidationResult"/> instances.
        /// </returns>
        public IEnumerable<CsvValidationResult> Validate(ImportOptions importOptions)
        {
            // The out argument replaces _validationResults with the reader's list, so the list
            // created in the constructor is dropped; OverwriteExistingTokenLookup later reads this
            // list.
            this._csvTokenLookupCollections = this._reader.ReadAll(importOptions, out this._validationResults);
            return this._validationResults;
        }

        /// <summary>
        /// Imports the csv files.
        /// </summary>
        /// <param name="importOptions">The import options.</param>
        public void Import(ImportOptions importOptions)
        {
            var csvImportOptions = importOptions as CsvImportOptions;
            // ConfigurationContext selects the level ("Global", "Language" or "Country") and
            // ConfigurationName the language or country; LoadToken returns null for an unknown
            // level or on an IOException.
            var currentCollections = this.LoadToken(csvImportOptions.ConfigurationContext, csvImportOptions.ConfigurationName);

            // With nothing loaded, the CSV lookups are saved whole, regardless of WriteMode.
            if (currentCollections == null)
            {
                this.SaveTokenCollection(
                    csvImportOptions.ConfigurationContext,
                    csvImportOptions.ConfigurationName,
                    this._csvTokenLookupCollections);
            }
            else
            {
                // When stored collections exist, any WriteMode other than Append or Overwrite
                // saves nothing.
                if (csvImportOptions.WriteMode == CsvImportMode.Append)
                {
                    // Append merges into currentCollections in place, and that whole collection is
                    // then saved.
                    AppendToExistingTokenLookup(this._csvTokenLookupCollections, currentCollections, csvImportOptions.HasHeader);
                    this.SaveTokenCollection(
                        csvImportOptions.ConfigurationContext,
                        csvImportOptions.ConfigurationName,
                        currentCollections);
                }
                else if (csvImportOptions.WriteMode == CsvImportMode.Overwrite)
                {
                    // Overwrite replaces whole categories in currentCollections and keeps any
                    // category the CSV did not supply.
                    this.OverwriteExistingTokenLookup(
                        this._csvTokenLookupCollections,
                        currentCollections);

                    this.SaveTokenCollection(
                        csvImportOptions.ConfigurationContext,
                        csvImportOptions.ConfigurationName,
                        currentCollections);
                }
            }
        }

        #endregion Public

        #region Private

        /// <summary>
        /// Appends to existing token lookup.
        /// </summary>
        /// <param name="newTokens">The new tokens.</param>
        /// <param name="existingTokens">The existing tokens.</param>
        /// <param name="hasHeader">if set to <c>true</c> [has header].</param>
        private static void AppendToExistingTokenLookup(IDictionary<string, IEnumerable<TokenLookup>> newTokens, IDictionary<string, IEnumerable<TokenLookup>> existingTokens, bool hasHeader)
        {
            foreach (var token in newTokens)
            {
                var category = token.Key;
                // The new category list is cast to List<TokenLookup>; when stored below, it is
                // this same list object, not a copy.
                var list = token.Value as List<TokenLookup>;

                // A stored category with at least one token is merged token by token; a missing or
                // empty category is replaced by the new list.
                if (existingTokens.TryGetValue(category, out var latestList) && latestList.Count() > 0)
                {
                    var existingList = latestList as List<TokenLookup>;
                    foreach (var newTokenLookup in list)
                    {
                        // Values match ignoring case. A value new to the category is appended, so
                        // a later token in the same batch with the same value will find and
                        // replace it.
                        var existingAny = existingList.Any(t => t.Value.Equals(newTokenLookup.Value, StringComparison.OrdinalIgnoreCase));
                        if (existingAny)
                        {
                            // Every stored entry with a matching value is updated, not just the
                            // first. Example: stored "Rd" and new "RD" match, and the stored entry
                            // ends up with the value "RD".
                            for (int i = 0; i < existingList.Count; i++)
                            {
                                if (existingList[i].Value.Equals(newTokenLookup.Value, StringComparison.OrdinalIgnoreCase))
                                {
                                    // Without a header, and when the stored token has additional
                                    // property names, the stored object is updated field by field,
                                    // so it keeps whatever else it holds, such as those additional
                                    // properties; otherwise the new token replaces it outright.
                                    if (!hasHeader && existingList[i].AdditionalPropertyNames().Any())
                                    {
                                        UpdateTokenWhenAppend(newTokenLookup, existingList[i]);
                                    }
                                    else
                                    {
                                        existingList[i] = newTokenLookup;
                                    }
                                }
                            }
                        }
                        else
                        {
                            existingList.Add(newTokenLookup);
                        }
                    }
                }
                else
                {
                    // Reached for a missing category or one whose stored sequence is empty; the
                    // empty entry is removed first because Add throws on an existing key.
                    if (existingTokens.ContainsKey(category))
                    {
                        existingTokens.Remove(category);
                    }

                    existingTokens.Add(category, list);
                }
            }
        }

        /// <summary>
        /// Copies six fields from the new token onto the stored one, including Value, so its casing
        /// follows the new row; the stored object itself and its other state remain.
        /// </summary>
        private static void UpdateTokenWhenAppend(TokenLookup newTokenLookup, TokenLookup existingTokenLookup)
        {
            existingTokenLookup.Value = newTokenLookup.Value;
            existingTokenLookup.EventNumber = newTokenLookup.EventNumber;
            existingTokenLookup.Confidence = newTokenLookup.Confidence;
            existingTokenLookup.StandardAbbreviation = newTokenLookup.StandardAbbreviation;
            existingTokenLookup.StandardSpelling = newTokenLookup.StandardSpelling;
            existingTokenLookup.PrimaryLanguage = newTokenLookup.PrimaryLanguage;
        }

        /// <summary>
        /// Loads the token.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="configurationName">Name of the configuration.</param>
        /// <returns>The token lookup dictionary.</returns>
        private IDictionary<string, IEnumerable<TokenLookup>> LoadToken(string level, string configurationName)
        {
            // Only an IOException is turned into null, which Import treats as no stored data;
            // other exceptions reach the caller.
            try
            {
                switch (level)
                {
                    case "Global":
                        return this._provider.LoadTokenLookupsForGlobal();
                    case "Language":
                        return this._provider.LoadTokenLookupsForLanguage(configurationName);
                    case "Country":
                        return this._provider.LoadTokenLookupsForCountry(configurationName);
                    default:
                        // An unknown level yields null, so Import takes its direct-save path,
                        // where SaveTokenCollection ignores that level as well.
                        return null;
                }
            }
            catch (System.IO.IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Saves the token collection.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="configurationName">Name of the configuration.</param>
        /// <param name="newTokenCollections">The new token collections.</param>
        private void SaveTokenCollection(string level, string configurationName, IDictionary<string, IEnumerable<TokenLookup>> newTokenCollections)
        {
            // Mirrors the levels of LoadToken; any other level saves nothing and raises no error.
            switch (level)
            {
                case "Global":
                    this._provider.SaveTokenLookupsForGlobal(newTokenCollections);
                    break;
                case "Language":
                    this._provider.SaveTokenLookupsForLanguage(configurationName, newTokenCollections);
                    break;
                case "Country":
                    this._provider.SaveTokenLookupsForCountry(configurationName, newTokenCollections);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Overwrites the existing token lookup.
        /// </summary>
        /// <param name="newTokens">The new tokens.</param>
        /// <param name="currentCollections">The current collections.</param>
        private void OverwriteExistingTokenLookup(IDictionary<string, IEnumerable<TokenLookup>> newTokens, IDictionary<string, IEnumerable<TokenLookup>> currentCollections)
        {
            // Results without a row number mark problems with a whole file; their TokenName is
            // matched against the category keys below.
            var invalidFiles = this._validationResults.Where(x => !x.RowNumber.HasValue).Select(x => x.TokenName);
            foreach (var newTokenLookupCollection in newTokens)
            {
                var category = newTokenLookupCollection.Key;
                // A category with such a result keeps its stored tokens, while every other
                // category read from the CSV replaces the stored one entirely. Append mode does
                // not apply this filter.
                if (!invalidFiles.Contains(category))
                {
                    // Remove comes before Add because Add would throw if the category were already
                    // stored; Remove on a missing key just returns false.
                    currentCollections.Remove(category);
                    currentCollections.Add(category, newTokenLookupCollection.Value);
                }
            }
        }
        #endregion Private

        #endregion Methods
    }
}
