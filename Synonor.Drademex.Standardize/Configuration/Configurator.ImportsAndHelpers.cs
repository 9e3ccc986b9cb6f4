using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Synonor.Drademex.Standardize.Dal;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Model.Validator;
using log4net;
using System.Globalization;

namespace Synonor.Drademex.Standardize.Configuration
{
	/// <summary>
	/// Central class for managing standardizer configurations. The configurator is able to
	/// load, modify and save all configuration parts contained in the standardizer model.
	/// The configurator can also be used to manage where binding as well as manage the
	/// context which is held by the standardizer.
	/// </summary>
	internal partial class Configurator
	{
		/// <summary>
		/// Shared by all Configurator instances. Skipped removals are logged at debug level rather
		/// than raised.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(Configurator));
		/// <summary>
		/// Static, so one list serves every instance.
		/// </summary>
		private static List<String> _tokenAttributes = null;

		/// <summary>
		/// Remove country specific token.
		/// </summary>
		/// <param name="countryName">
		/// Name of the country for which the token is to be removed.
		/// </param>     
		/// <param name="tokenName">
		/// Name of the token for which is to be removed.
		/// </param>
		public void RemoveTokenResourceForCountry(string countryName, string tokenName)
		{
			// Check that specified token name and specified country name are both non-null and non-empty
			if (String.IsNullOrEmpty(countryName))
			{
				// An empty string is rejected the same way as null, with ArgumentNullException.
				throw new ArgumentNullException("countryName");
			}

			if (String.IsNullOrEmpty(tokenName))
			{
				throw new ArgumentNullException("tokenName");
			}

			// Load country token resource tokens
			IDictionary<string, IEnumerable<TokenLookup>> tokenLookups;
			try
			{
				// An IOException here means the country has no token resource file. The method
				// then returns silently instead of throwing.
				tokenLookups = _provider.LoadTokenLookupsForCountry(countryName);
			}
			catch (IOException)
			{
				Log.Debug(String.Format(CultureInfo.InvariantCulture, "Resource not cleared: Token resource file for country \"{0}\" does not exist.", countryName));
				return;
			}

			// Check that the specified token exists in the token collection
			if (!tokenLookups.ContainsKey(tokenName))
			{
				Log.Debug(String.Format(CultureInfo.InvariantCulture, "Resource not cleared: Token name \"{0}\" not found in resource file for country \"{1}\".", tokenName, countryName));
				return;
			}

			// Replace token with an empty collection on token collection for the token key
			tokenLookups[tokenName] = new TokenLookup[0];

			// Open the database transaction to remove the token from the binary file (country)
			using (ITransaction transaction = _provider.BeginTransaction())
			{
				try
				{
					// Save and commit must both succeed before the in-memory context is changed.
					// If either fails, the runtime lookups still match what is on disk.
					_provider.SaveTokenLookupsForCountry(countryName, tokenLookups);
					transaction.Commit();
					Log.Debug(String.Format(CultureInfo.InvariantCulture, "Token resource \"{0}\" for country \"{1}\" is successfully cleared from the binary file.", tokenName, countryName));

					// Runs after the commit. If this call throws, the catch calls Rollback on a
					// transaction that is already committed.
					_context.RemoveSpecializedCountryLookups(countryName, tokenName);
				}
				catch
				{
					transaction.Rollback();
					throw;
				}
			}
		}


		/// <summary>
		/// Remove language specific token.
		/// </summary>
		/// <param name="languageName">
		/// Name of the language for which the token is to be removed.
		/// </param>     
		/// <param name="tokenName">
		/// Name of the token for which is to be removed.
		/// </param>
		public void RemoveTokenResourceForLanguage(string languageName, string tokenName)
		{
			// Check that specified token name and specified country name are both non-null and non-empty
			if (String.IsNullOrEmpty(languageName))
			{
				throw new ArgumentNullException("languageName");
			}

			if (String.IsNullOrEmpty(tokenName))
			{
				throw new ArgumentNullException("tokenName");
			}

			// Load language token resource tokens
			IDictionary<string, IEnumerable<TokenLookup>> tokenLookups;
			try
			{
				// An IOException means the language has no token resource file. The method returns
				// without error.
				tokenLookups = _provider.LoadTokenLookupsForLanguage(languageName);
			}
			catch (IOException)
			{
				Log.Debug(String.Format(CultureInfo.InvariantCulture, "Resource not cleared: Token resource file for language \"{0}\" does not exist.", languageName));
				return;
			}

			// Check that the specified token exists in the token collection
			if (!tokenLookups.ContainsKey(tokenName))
			{
				Log.Debug(String.Format(CultureInfo.InvariantCulture, "Resource not cleared: Token name \"{0}\" not found in resource file for language \"{1}\".", tokenName, languageName));
				return;
			}

			// Replace token with an empty collection on token collection for the token key
			tokenLookups[tokenName] = new TokenLookup[0];

			// Open the database transaction to remove the token from the binary file (language)
			using (ITransaction transaction = _provider.BeginTransaction())
			{
				try
				{
					_provider.SaveTokenLookupsForLanguage(languageName, tokenLookups);
					transaction.Commit();
					Log.Debug(String.Format(CultureInfo.InvariantCulture, "Token resource \"{0}\" for language \"{1}\" is successfully cleared from the binary file.", tokenName, languageName));

					// The context is updated only after a successful commit, so runtime state
					// never runs ahead of the saved file.
					_context.RemoveSpecializedLanguageLookups(languageName, tokenName);
				}
				catch
				{
					transaction.Rollback();
					throw;
				}
			}
		}

		/// <summary>
		/// Import Token with Comma Separated Value
		/// </summary>
		/// <param name="importType">Type of Binary file.</param>
		/// <param name="importOptions">Import Options.Mode of operation.</param>
		public void TokenCsvBulkImportForGlobal(ImportType importType, ImportOptions importOptions)
		{
			// Only CSV imports are acted on. The global lookups are refreshed whatever the import
			// type is.
			if (importType == ImportType.CommaSeparated)
			{
				// Uses the importer created by the last Validate call, so
				// ValidateTokenCsvBulkImportForGlobal must run first. Otherwise _tokenCsvImporter
				// may be unset, or may still be set up for a different level.
				_tokenCsvImporter.Import(importOptions);
			}
			_context.RefreshTokenLookupsForGlobal();
		}

		/// <summary>
		/// Validate Import of Token with comma separated value
		/// </summary>
		/// <param name="importOptions">Import option included file path, output path and import mode</param>
		/// <returns>List of Validation Result.</returns>
		public IEnumerable<CsvValidationResult> ValidateTokenCsvBulkImportForGlobal(ImportOptions importOptions)
		{
			var internalValidator = new TokenLookupValidator(this.Context, this.GlobalConfiguration);
			var validators = new BaseValidator<TokenLookup>[] { internalValidator };

			// Replaces the shared importer. The next import call reuses this instance and its
			// validators.
			this._tokenCsvImporter = new GeneralTokenCsvImporter(validators, this._provider);
			IEnumerable<CsvValidationResult> results = _tokenCsvImporter.Validate(importOptions);
			// Either the results found, or a new empty list, which callers can tell apart from a
			// shared instance.
			if (results.Any())
			{
				return results;
			}
			return new List<CsvValidationResult>();
		}

		/// <summary>
		/// Import Token with Comma Separated Value
		/// </summary>
		/// <param name="importType">Type of Binary file.</param>
		/// <param name="importOptions">Import Options.Mode of operation.</param>
		public void TokenCsvBulkImportForCountry(ImportType importType, ImportOptions importOptions)
		{
			if (importType == ImportType.CommaSeparated)
			{
				// Needs a prior ValidateTokenCsvBulkImportForCountry, which builds the importer
				// against this country's effective configuration.
				_tokenCsvImporter.Import(importOptions);
			}
			// importOptions must be CsvImportOptions. Any other type gives null, and reading
			// ConfigurationName then throws a NullReferenceException.
			var csvOption = importOptions as CsvImportOptions;
			_context.RefreshTokenLookupsForCountry(csvOption.ConfigurationName);
		}

		/// <summary>
		/// Validate Import of Token with comma separated value
		/// </summary>
		/// <param name="importOptions">Import option included file path, output path and import mode</param>
		/// <returns>List of Validation Result.</returns>
		public IEnumerable<CsvValidationResult> ValidateTokenCsvBulkImportForCountry(ImportOptions importOptions)
		{
			// The options must be CsvImportOptions. The country is looked up by its
			// ConfigurationName and throws a StandardizeException if it is unknown.
			var csvOption = importOptions as CsvImportOptions;
			var configuration = csvOption.ConfigurationName;

			// Validates against the effective country configuration, meaning the country merged
			// with its parents. Tokens defined at language or global level therefore count as
			// known.
			var configForValidator = new EffectiveConfiguration(this.LoadCountryConfiguration(configuration));

			var internalValidator = new TokenLookupValidator(this.Context, configForValidator);
			var validators = new BaseValidator<TokenLookup>[] { internalValidator };

			this._tokenCsvImporter = new GeneralTokenCsvImporter(validators, this._provider);

			IEnumerable<CsvValidationResult> results = _tokenCsvImporter.Validate(importOptions);
			if (results.Any())
			{
				return results;
			}
			return new List<CsvValidationResult>();
		}

		/// <summary>
		/// Import Token with Comma Separated Value
		/// </summary>
		/// <param name="importType">Type of Binary file.</param>
		/// <param name="importOptions">Import Options.Mode of operation.</param>
		public void TokenCsvBulkImportForLanguage(ImportType importType, ImportOptions importOptions)
		{
			if (importType == ImportType.CommaSeparated)
			{
				// Needs a prior ValidateTokenCsvBulkImportForLanguage to set up the importer.
				_tokenCsvImporter.Import(importOptions);
			}
			var csvOption = importOptions as CsvImportOptions;
			_context.RefreshTokenLookupsForLanguage(csvOption.ConfigurationName);
		}

		/// <summary>
		/// Validate Import of Token with comma separated value
		/// </summary>
		/// <param name="importOptions">Import option included file path, output path and import mode</param>
		/// <returns>List of Validation Result.</returns>
		public IEnumerable<CsvValidationResult> ValidateTokenCsvBulkImportForLanguage(ImportOptions importOptions)
		{
			var csvOption = importOptions as CsvImportOptions;
			var configuration = csvOption.ConfigurationName;

			// Validates against the effective language configuration, so tokens inherited from
			// global count as known.
			var configForValidator = new EffectiveConfiguration(this.LoadLanguageConfiguration(configuration));

			var internalValidator = new TokenLookupValidator(this.Context, configForValidator);
			var validators = new BaseValidator<TokenLookup>[] { internalValidator };

			this._tokenCsvImporter = new GeneralTokenCsvImporter(validators, this._provider);

			IEnumerable<CsvValidationResult> results = _tokenCsvImporter.Validate(importOptions);
			if (results.Any())
			{
				return results;
			}
			return new List<CsvValidationResult>();
		}
		/// <summary>
		/// Validate Import of Gazetteer with comma separated value
		/// </summary>
		/// <param name="importOptions">Import option included file path, output path and import mode</param>
		/// <returns>List of Validation Result.</returns>
		public IEnumerable<CsvValidationResult> ValidateGazetteerCsvBulkImport(ImportOptions importOptions)
		{
			// Replaces the shared gazetteer importer. GazetteerCsvBulkImport depends on this
			// instance.
			this._gazetteerCsvImporter = new GeneralGazetteerCsvImporter(this._provider, new GeneralGazetteerCsvReader());
			IEnumerable<CsvValidationResult> results = this._gazetteerCsvImporter.Validate(importOptions);
			if (results.Any())
			{
				return results;
			}
			return new CsvValidationResult[] { };
		}

		/// <summary>
		/// Import Gazetteer with Comma Separated Value
		/// </summary>
		/// <param name="importType">Type of Binary file.</param>
		/// <param name="importOptions">Import Options.Mode of operation.</param>
		public void GazetteerCsvBulkImport(ImportType importType, ImportOptions importOptions)
		{
			if (importType == ImportType.CommaSeparated)
			{
				// _gazetteerCsvImporter is only set by ValidateGazetteerCsvBulkImport, so
				// validation must come first. No context refresh follows this import.
				this._gazetteerCsvImporter.Import(importOptions);
			}
		}

		/// <summary>
		/// Removes every gazetteer lookup stored for the country. Null or empty names throw.
		/// </summary>
		public void RemoveGazetteerResourceForCountry(string countryName)
		{
			if (string.IsNullOrEmpty(countryName))
			{
				throw new ArgumentNullException("countryName");
			}

			this._provider.RemoveGazetteerLookupsForCountry(countryName);
		}

		public bool IsGazetteerResourceExistForCountry(string countryName)
		{
			if (string.IsNullOrEmpty(countryName))
			{
				throw new ArgumentNullException("countryName");
			}

			return this._provider.IsGazetteerLookupsForCountryExist(countryName);
		}

		/// <summary>
		/// Execution orders run from 1 to Count. Moving up from 1, or down from Count, is
		/// impossible. Example: with 3 manipulations, order 3 moving down gives false.
		/// </summary>
		private static bool CheckIsSwapRequired(Manipulation manipulation,
		                                 bool withPrevious,
		                                 ManipulationContainer manipulationContainer)
		{
			bool swapRequired = true;
			if (withPrevious)
			{
				if (manipulation.ExecutionOrder <= 1)
				{
					swapRequired = false;
				}
			}
			else
			{
				if (manipulation.ExecutionOrder >= manipulationContainer.Manipulations.Count)
				{
					swapRequired = false;
				}
			}
			return swapRequired;
		}

		/// <summary>
		/// Same rule as the manipulation overload, checked against the Transformations count.
		/// </summary>
		private static bool CheckIsSwapRequired(Transformation manipulation,
		                                 bool withPrevious,
		                                 TransformationContainer manipulationContainer)
		{
			bool swapRequired = true;
			if (withPrevious)
			{
				if (manipulation.ExecutionOrder <= 1)
				{
					swapRequired = false;
				}
			}
			else
			{
				if (manipulation.ExecutionOrder >= manipulationContainer.Transformations.Count)
				{
					swapRequired = false;
				}
			}
			return swapRequired;
		}

		/// <summary>
		/// Throws a ValidationException listing each pattern item name not found among the
		/// contributors. Other object types are only logged, not rejected.
		/// </summary>
		private void ValidateAgainstContributors(object component, List<string> contributors)
		{
			Type type = component.GetType();
			if (type == typeof(Manipulation) || type == typeof(Transformation))
			{
				List<string> unmatchedItems = new List<string>();
				PropertyDescriptorCollection compsDescriptors = TypeDescriptor.GetProperties(component);

				Type lcType = compsDescriptors["MatchLines"].PropertyType;
				if (lcType != typeof(ReadOnlyCollection<PatternLine>))
				{
					Log.Debug(String.Format(CultureInfo.InvariantCulture, "ValidateAgainsContributors : Type \"{0}\" does not support property Match Lines.", lcType.GetType()));
					return;
				}

				foreach (PatternLine pattern in compsDescriptors["MatchLines"].GetValue(component) as 
					ReadOnlyCollection<PatternLine>)
				{
					foreach (PatternItem item in pattern.Items)
					{
						// The names Unclassified, ANY and OR are pattern keywords, not contributor
						// names, so they are never reported.
						if (item.Name == "Unclassified" || item.Name == "ANY" || item.Name == "OR")
						{
							continue;
						}
						// Each unknown name is listed once, even if it appears in several lines.
						if (!contributors.Any(p => p == item.Name) && !unmatchedItems.Contains(item.Name))
						{
							unmatchedItems.Add(item.Name);
						}
					}
				}
				if (unmatchedItems.Count > 0)
				{
					ValidationResult results = new ValidationResult();
					results.AddError(String.Format(CultureInfo.CurrentCulture, "Invalid item(s) found in Match Pattern: {0}", String.Join(", ", unmatchedItems)));
					throw new ValidationException(results);
				}
			}
			else
			{
				Log.Debug(String.Format(CultureInfo.InvariantCulture, "ValidateAgainsContributors method does not support object : \"{0}\".", component.GetType()));
			}
		}

		/// <summary>
		/// Flattens contributors across all classifications. Duplicates are kept, which only
		/// affects membership checks, not results.
		/// </summary>
		private static List<string> GetProbabilityContributors(ReadOnlyDictionary<string, LineClassification> effectiveLineClassification)
		{
			List<string> contributors = new List<string>();
			foreach (var probCollection in effectiveLineClassification.Values.Select(x => x.ProbabilityContributors))
			{
				foreach (String conName in probCollection)
				{
					contributors.Add(conName);
				}
			}
			return contributors;
		}

		/// <summary>
		/// Walks up the parent chain to the first configuration with a localised event lookup. If
		/// none has one, it falls back to the global level.
		/// </summary>
		private static Type FindLastLocalizeEventLookup(Model.Configuration configuration)
		{
			Model.Configuration currentCfg = configuration;
			while (currentCfg != null)
			{
				if (currentCfg.IsEventLookupResourceLocalized)
				{
					return currentCfg.Level;
				}
				currentCfg = currentCfg.Parent;
			}
			return typeof(GlobalConfiguration);
		}

		private CountryBindingNode LoadCountryBindingNode(string countryName)
		{
			CountryBindingNode configurationNode = _context.CountryBinding.Find(ConfigurationKey.CreateKeyForCountry(countryName));
			if (configurationNode == null)
				throw new StandardizeException("Country does not exists.");

			return configurationNode;
		}

		private CountryBindingNode LoadLanguageBindingNode(string languageName)
		{
			CountryBindingNode languageBindingNode = _context.CountryBinding.Find(ConfigurationKey.CreateKeyForLanguage(languageName));
			if (languageBindingNode == null)
				throw new StandardizeException("Language does not exists.");

			return languageBindingNode;
		}

		private GlobalConfiguration LoadGlobalConfiguration()
		{
			GlobalConfiguration globalConfiguration = _context.GlobalConfiguration;
			if (globalConfiguration == null)
				throw new StandardizeException("Global does not exists.");

			return globalConfiguration;
		}

		private CountryConfiguration LoadCountryConfiguration(string countryName)
		{
			CountryBindingNode cbn = this.LoadCountryBindingNode(countryName);
			return this.LoadCountryConfiguration(cbn);
		}

		private CountryConfiguration LoadCountryConfiguration(CountryBindingNode bindingNode)
		{
			// A binding that loads as a different configuration type gives null and is reported as
			// a missing country.
			CountryConfiguration configuration = _context.LoadConfiguration(bindingNode.GetPath()) as CountryConfiguration;
			if (configuration == null)
				throw new StandardizeException("Country does not exists.");

			return configuration;
		}

		private LanguageConfiguration LoadLanguageConfiguration(string languageName)
		{
			CountryBindingNode cbn = this.LoadLanguageBindingNode(languageName);
			return this.LoadLanguageConfiguration(cbn);
		}

		private LanguageConfiguration LoadLanguageConfiguration(CountryBindingNode languageNode)
		{
			LanguageConfiguration configuration = _context.LoadConfiguration(languageNode.GetPath()) as LanguageConfiguration;
			if (configuration == null)
				throw new StandardizeException("Language does not exists.");

			return configuration;
		}

		/// <summary>
		/// Moves both the configuration object and the binding node. Only the country binding is
		/// saved, and not the configurations themselves.
		/// </summary>
		private void MoveCountryFromGlobalToLanguage(
			string countryName,
			CountryBindingNode toLanguageBindingNode)
		{
			CountryBindingNode c1 = this.LoadCountryBindingNode(countryName);
			CountryConfiguration cc1 = this.LoadCountryConfiguration(countryName);
			LanguageConfiguration lc2 = this.LoadLanguageConfiguration(toLanguageBindingNode);

			// The in-memory changes happen before the transaction. If the save fails, the context
			// stays changed, because nothing is rolled back here.
			this._context.GlobalConfiguration.RemoveConfiguration(cc1);
			lc2.AddConfiguration(cc1);

			this._context.CountryBinding.RemoveCountryBindingNode(c1);
			toLanguageBindingNode.AddCountryBindingNode(c1);

			using (ITransaction tran = this._provider.BeginTransaction())
			{
				this._provider.SaveCountryBinding(this._context.CountryBinding);
				tran.Commit();
			}
		}

		/// <summary>
		/// Same steps as a move from global, but the country is detached from its source language.
		/// </summary>
		private void MoveCountryFromLanguageToLanguage(
			string countryName,
			CountryBindingNode fromLanguageBindingNode,
			CountryBindingNode toLanguageBindingNode)
		{
			CountryBindingNode c1 = this.LoadCountryBindingNode(countryName);
			CountryConfiguration cc1 = this.LoadCountryConfiguration(countryName);
			LanguageConfiguration lc1 = this.LoadLanguageConfiguration(fromLanguageBindingNode);
			LanguageConfiguration lc2 = this.LoadLanguageConfiguration(toLanguageBindingNode);

			lc1.RemoveConfiguration(cc1);
			lc2.AddConfiguration(cc1);
			
			fromLanguageBindingNode.RemoveCountryBindingNode(c1);
			toLanguageBindingNode.AddCountryBindingNode(c1);

			using (ITransaction tran = this._provider.BeginTransaction())
			{
				this._provider.SaveCountryBinding(this._context.CountryBinding);
				tran.Commit();
			}
		}

		/// <summary>
		/// Rolls back on any failure and rethrows, so callers still see the original exception.
		/// </summary>
		private void PersistConfiguration(GlobalConfiguration configuration)
		{
			using (ITransaction transaction = _provider.BeginTransaction())
			{
				try
				{
					_provider.SaveGlobalConfiguration(configuration);
					transaction.Commit();
				}
				catch
				{
					transaction.Rollback();
					throw;
				}
			}
		}

		private void PersistConfiguration(LanguageConfiguration configuration)
		{
			using (ITransaction transaction = _provider.BeginTransaction())
			{
				try
				{
					_provider.SaveLanguageConfiguration(configuration);
					transaction.Commit();
				}
				catch
				{
					transaction.Rollback();
					throw;
				}
			}
		}

		private void PersistConfiguration(CountryConfiguration configuration)
		{
			using (ITransaction transaction = _provider.BeginTransaction())
			{
				try
				{
					_provider.SaveCountryConfiguration(configuration);
					transaction.Commit();
				}
				catch
				{
					transaction.Rollback();
					throw;
				}
			}
		}
	}
}
