/*
 * Public operations of the configurator that edit derived-influence rules, descriptive events,
 * pattern definitions, generic manipulations and organisation transformations at global, language
 * or country level. Mutating methods check their arguments, validate any incoming object, load the
 * target configuration and change it in memory. They then save it inside a provider transaction
 * that is committed, or rolled back with the exception rethrown. At language and country level a
 * null container means there is no local copy yet; the methods then call a Localize method before
 * applying the change. Read methods wrap a freshly loaded configuration in EffectiveConfiguration
 * and return one of its containers, and the add, update and swap paths for manipulations and
 * transformations reuse those effective views.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Synonor.Drademex.Standardize.Dal;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Model.Validator.ModelValidator;

namespace Synonor.Drademex.Standardize.Configuration
{
	internal partial class Configurator
	{
		/// <summary>
		/// Global level has no null-container branch: the rule set is removed straight from the
		/// loaded global TokenContextRuleContainer. Only the save and commit sit inside the
		/// transaction, so the in-memory removal has already happened if saving fails.
		/// </summary>
		public void RemoveDerivedInfluenceRuleForGlobal(string guid)
		{
			if (string.IsNullOrEmpty(guid))
			{
				throw new ArgumentException("GUID is null or empty.", "guid");
			}
			GlobalConfiguration globalConfiguration = LoadGlobalConfiguration();
			globalConfiguration.TokenContextRuleContainer.RemoveDerivedInfluenceRuleSet(guid);
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveGlobalConfiguration(globalConfiguration);
				transaction.Commit();
			}
			catch
			{
				// Rollback runs only when the save or the commit throws. The using declaration
				// disposes the transaction on both paths, and the original exception propagates
				// unchanged to the caller.
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// The guid is checked before the language name, so when both are empty the caller gets the
		/// guid error.
		/// </summary>
		public void RemoveDerivedInfluenceRuleForLanguage(string languageName, string guid)
		{
			if (string.IsNullOrEmpty(guid))
			{
				throw new ArgumentException("GUID is null or empty.", "guid");
			}
			if (string.IsNullOrEmpty(languageName))
			{
				throw new ArgumentException("Language name is null or empty.", "languageName");
			}
			LanguageConfiguration languageConfiguration = LoadLanguageConfiguration(languageName);
			// A null container means the language has no local token context rules. Instead of
			// calling RemoveDerivedInfluenceRuleSet, the guid is passed as the second argument to
			// LocalizeTokenContextRuleContainer, with null as the first.
			if (languageConfiguration.TokenContextRuleContainer == null)
			{
				languageConfiguration.LocalizeTokenContextRuleContainer(null, new string[1] { guid });
			}
			else
			{
				languageConfiguration.TokenContextRuleContainer.RemoveDerivedInfluenceRuleSet(guid);
			}
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveLanguageConfiguration(languageConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Mirrors the language variant on a country configuration: same argument order of checks,
		/// the same null-container branch, and the same save-then-commit sequence.
		/// </summary>
		public void RemoveDerivedInfluenceRuleForCountry(string countryName, string guid)
		{
			if (string.IsNullOrEmpty(guid))
			{
				throw new ArgumentException("GUID is null or empty.", "guid");
			}
			if (string.IsNullOrEmpty(countryName))
			{
				throw new ArgumentException("Country name is null or empty.", "countryName");
			}
			CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);
			// With no local container the guid goes to LocalizeTokenContextRuleContainer;
			// otherwise the existing local container removes the rule set directly.
			if (countryConfiguration.TokenContextRuleContainer == null)
			{
				countryConfiguration.LocalizeTokenContextRuleContainer(null, new string[1] { guid });
			}
			else
			{
				countryConfiguration.TokenContextRuleContainer.RemoveDerivedInfluenceRuleSet(guid);
			}
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveCountryConfiguration(countryConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Each call loads the language configuration anew and builds a new EffectiveConfiguration
		/// around it. The name is not checked here, so null or empty values reach
		/// LoadLanguageConfiguration as given.
		/// </summary>
		public TokenContextRuleContainer GetEffectiveTokenContextRuleContainerForLanguage(string languageName)
		{
			return new EffectiveConfiguration(LoadLanguageConfiguration(languageName)).TokenContextRuleContainer;
		}

		/// <summary>
		/// Country counterpart of the method above, with the same fresh load on every call and no
		/// name check.
		/// </summary>
		public TokenContextRuleContainer GetEffectiveTokenContextRuleContainerForCountry(string countryName)
		{
			return new EffectiveConfiguration(LoadCountryConfiguration(countryName)).TokenContextRuleContainer;
		}

		/// <summary>
		/// Appends a descriptive event to the shared _context.DescriptiveEventGroup and persists
		/// the whole group.
		/// </summary>
		public void AddDescriptiveEvent(DescriptiveEvent descriptiveEvent)
		{
			if (descriptiveEvent == null)
			{
				throw new ArgumentNullException("descriptiveEvent");
			}
			// Numbers are assigned as current count plus one and overwrite whatever the caller
			// set; with 3 events already in the group, the new event gets Number 4.
			descriptiveEvent.Number = (uint)(_context.DescriptiveEventGroup.DescriptiveEvents.Count + 1);
			// Validation runs after numbering, so the validator sees the final number. It also
			// runs before AddEvent, so a rejected event never enters the group.
			new DescriptiveEventValidator(_context).Validate(descriptiveEvent);
			_context.DescriptiveEventGroup.AddEvent(descriptiveEvent);
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				// The entire group is saved, not just the new event. If this save throws, the
				// event added above is not removed from _context by this method.
				_provider.SaveDescriptiveEventGroup(_context.DescriptiveEventGroup);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Updates an existing event in place, matched by Number, and persists the whole group.
		/// </summary>
		public void UpdateDescriptiveEvent(DescriptiveEvent descriptiveEvent)
		{
			if (descriptiveEvent == null)
			{
				throw new ArgumentNullException("descriptiveEvent");
			}
			// The existence check by Number comes before validation, so an unknown number throws
			// DalException without running the validator.
			if (!_context.DescriptiveEventGroup.DescriptiveEvents.ContainsKey(descriptiveEvent.Number))
			{
				throw new DalException("Description Event number {0} does not exists: " + descriptiveEvent.Number);
			}
			new DescriptiveEventValidator(_context).Validate(descriptiveEvent);
			// Only Description and Severity are copied onto the stored instance. Any other field
			// on the argument is ignored, and the stored object keeps its identity inside the
			// group.
			DescriptiveEvent descriptiveEvent2 = _context.DescriptiveEventGroup.DescriptiveEvents[descriptiveEvent.Number];
			descriptiveEvent2.Description = descriptiveEvent.Description;
			descriptiveEvent2.Severity = descriptiveEvent.Severity;
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveDescriptiveEventGroup(_context.DescriptiveEventGroup);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Validation runs before the configuration is loaded, so an invalid definition throws
		/// without any load or save.
		/// </summary>
		public void UpdatePatternDefinitionForGlobal(PatternDefinition patternDefinition)
		{
			if (patternDefinition == null)
			{
				throw new ArgumentNullException("patternDefinition");
			}
			new PatternDefinitionValidator(_context).Validate(patternDefinition);
			GlobalConfiguration globalConfiguration = LoadGlobalConfiguration();
			globalConfiguration.UpdatePatternDefinition(patternDefinition);
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveGlobalConfiguration(globalConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Country pattern updates work on the country's own container, creating it first when the
		/// country does not yet hold one.
		/// </summary>
		public void UpdatePatternDefinitionForCountry(PatternDefinition patternDefinition, string countryName)
		{
			if (patternDefinition == null)
			{
				throw new ArgumentNullException("patternDefinition");
			}
			if (string.IsNullOrEmpty(countryName))
			{
				throw new ArgumentException("Country name is null or empty.", "countryName");
			}
			new PatternDefinitionValidator(_context).Validate(patternDefinition);
			CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);
			// Both branches call UpdatePatternDefinition. The null branch first calls
			// LocalizePatternDefinitionContainer so there is a local container for the update to
			// act on.
			if (countryConfiguration.PatternDefinitionContainer == null)
			{
				countryConfiguration.LocalizePatternDefinitionContainer();
				countryConfiguration.UpdatePatternDefinition(patternDefinition);
			}
			else
			{
				countryConfiguration.UpdatePatternDefinition(patternDefinition);
			}
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveCountryConfiguration(countryConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Language counterpart of the country update, with the same validate, load,
		/// localize-if-needed and save order.
		/// </summary>
		public void UpdatePatternDefinitionForLanguage(PatternDefinition patternDefinition, string languageName)
		{
			if (patternDefinition == null)
			{
				throw new ArgumentNullException("patternDefinition");
			}
			if (string.IsNullOrEmpty(languageName))
			{
				throw new ArgumentException("Language name is null or empty.", "languageName");
			}
			new PatternDefinitionValidator(_context).Validate(patternDefinition);
			LanguageConfiguration languageConfiguration = LoadLanguageConfiguration(languageName);
			// Same null-container handling as the country case: localize, then update the local
			// copy.
			if (languageConfiguration.PatternDefinitionContainer == null)
			{
				languageConfiguration.LocalizePatternDefinitionContainer();
				languageConfiguration.UpdatePatternDefinition(patternDefinition);
			}
			else
			{
				languageConfiguration.UpdatePatternDefinition(patternDefinition);
			}
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveLanguageConfiguration(languageConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Loads the country, calls RevertPatternDefinitionContainer and saves the result. There is
		/// no null check on the container before the revert call.
		/// </summary>
		public void RevertPatternDefinitionForCountry(string countryName)
		{
			if (string.IsNullOrEmpty(countryName))
			{
				throw new ArgumentException("Country name is null or empty.", "countryName");
			}
			CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);
			countryConfiguration.RevertPatternDefinitionContainer();
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveCountryConfiguration(countryConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Language counterpart of the country revert, using the same load, revert and save steps.
		/// </summary>
		public void RevertPatternDefinitionForLanguage(string languageName)
		{
			if (string.IsNullOrEmpty(languageName))
			{
				throw new ArgumentException("Language name is null or empty.", "languageName");
			}
			LanguageConfiguration languageConfiguration = LoadLanguageConfiguration(languageName);
			languageConfiguration.RevertPatternDefinitionContainer();
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveLanguageConfiguration(languageConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// The result is the effective pattern container. The organisation transformation methods
		/// below read the Organisation pattern from this effective view rather than from a local
		/// container.
		/// </summary>
		public PatternDefinitionContainer GetEffectivePatternDefinitionContainerForLanguage(string languageName)
		{
			return new EffectiveConfiguration(LoadLanguageConfiguration(languageName)).PatternDefinitionContainer;
		}

		public PatternDefinitionContainer GetEffectivePatternDefinitionContainerForCountry(string countryName)
		{
			return new EffectiveConfiguration(LoadCountryConfiguration(countryName)).PatternDefinitionContainer;
		}

		/// <summary>
		/// Its Manipulations count is used by the country swap guard as the upper bound of
		/// execution orders.
		/// </summary>
		public ManipulationContainer GetEffectiveGenericManipulationContainerForCountry(string countryName)
		{
			return new EffectiveConfiguration(LoadCountryConfiguration(countryName)).GenericManipulationContainer;
		}

		/// <summary>
		/// Used by the language swap guard to get the number of effective manipulations.
		/// </summary>
		public ManipulationContainer GetEffectiveGenericManipulationContainerForLanguage(string languageName)
		{
			return new EffectiveConfiguration(LoadLanguageConfiguration(languageName)).GenericManipulationContainer;
		}

		/// <summary>
		/// Unlike the global update, this method mutates and saves the GlobalConfiguration property
		/// rather than a freshly loaded instance.
		/// </summary>
		public void AddGenericManipulationForGlobal(Manipulation lineManipulation)
		{
			if (lineManipulation == null)
			{
				throw new ArgumentNullException("lineManipulation");
			}
			// Contributors come from GlobalEffectiveLineClassification. The contributor check runs
			// before ManipulationValidator, so a contributor mismatch is reported first.
			List<string> probabilityContributors = GetProbabilityContributors(GlobalEffectiveLineClassification);
			ValidateAgainstContributors(lineManipulation, probabilityContributors);
			new ManipulationValidator(_context).Validate(lineManipulation);
			GlobalConfiguration.AddGenericManipulationRule(lineManipulation);
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveGlobalConfiguration(GlobalConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Country add checks against the country's effective line classification, localizes the
		/// manipulation container under the new key, then adds the rule.
		/// </summary>
		public void AddGenericManipulationForCountry(Manipulation lineManipulation, string countryName)
		{
			if (lineManipulation == null)
			{
				throw new ArgumentNullException("lineManipulation");
			}
			if (string.IsNullOrEmpty(countryName))
			{
				throw new ArgumentException("Country name is null or empty.", "countryName");
			}
			// The effective classification is used, so contributors the country inherits count as
			// well as its local ones.
			ReadOnlyDictionary<string, LineClassification> effectiveLineClassificationForCountry = GetEffectiveLineClassificationForCountry(countryName);
			List<string> probabilityContributors = GetProbabilityContributors(effectiveLineClassificationForCountry);
			ValidateAgainstContributors(lineManipulation, probabilityContributors);
			new ManipulationValidator(_context).Validate(lineManipulation);
			CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);
			// Localization runs on every add, with the new manipulation's key as the only array
			// element, whether or not the country already has a local container.
			countryConfiguration.LocalizeGenericManipulationContainer(new string[1] { lineManipulation.Key });
			countryConfiguration.AddGenericManipulationRule(lineManipulation);
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveCountryConfiguration(countryConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Language counterpart of the country add, with the same contributor check, validation,
		/// localization and add sequence.
		/// </summary>
		public void AddGenericManipulationForLanguage(Manipulation lineManipulation, string languageName)
		{
			if (lineManipulation == null)
			{
				throw new ArgumentNullException("lineManipulation");
			}
			if (string.IsNullOrEmpty(languageName))
			{
				throw new ArgumentException("Language name is null or empty.", "languageName");
			}
			ReadOnlyDictionary<string, LineClassification> effectiveLineClassificationForLanguage = GetEffectiveLineClassificationForLanguage(languageName);
			List<string> probabilityContributors = GetProbabilityContributors(effectiveLineClassificationForLanguage);
			ValidateAgainstContributors(lineManipulation, probabilityContributors);
			new ManipulationValidator(_context).Validate(lineManipulation);
			LanguageConfiguration languageConfiguration = LoadLanguageConfiguration(languageName);
			// As for countries, the key is handed to LocalizeGenericManipulationContainer before
			// AddGenericManipulationRule is called.
			languageConfiguration.LocalizeGenericManipulationContainer(new string[1] { lineManipulation.Key });
			languageConfiguration.AddGenericManipulationRule(lineManipulation);
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveLanguageConfiguration(languageConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Validates against global contributors, then updates a freshly loaded global
		/// configuration, not the GlobalConfiguration property used by add and remove.
		/// </summary>
		public void UpdateGenericManipulationForGlobal(Manipulation lineManipulation)
		{
			if (lineManipulation == null)
			{
				throw new ArgumentNullException("lineManipulation");
			}
			List<string> probabilityContributors = GetProbabilityContributors(GlobalEffectiveLineClassification);
			ValidateAgainstContributors(lineManipulation, probabilityContributors);
			new ManipulationValidator(_context).Validate(lineManipulation);
			GlobalConfiguration globalConfiguration = LoadGlobalConfiguration();
			globalConfiguration.UpdateGenericManipulationRule(lineManipulation);
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveGlobalConfiguration(globalConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Country update that may first create a local container and re-key the incoming
		/// manipulation to match it.
		/// </summary>
		public void UpdateGenericManipulationForCountry(Manipulation lineManipulation, string countryName)
		{
			if (lineManipulation == null)
			{
				throw new ArgumentNullException("lineManipulation");
			}
			// Uses IsNullOrWhiteSpace and throws ArgumentNullException, so a whitespace-only name
			// is rejected here. The add methods use IsNullOrEmpty and ArgumentException.
			if (string.IsNullOrWhiteSpace(countryName))
			{
				throw new ArgumentNullException("countryName");
			}
			ReadOnlyDictionary<string, LineClassification> effectiveLineClassificationForCountry = GetEffectiveLineClassificationForCountry(countryName);
			List<string> probabilityContributors = GetProbabilityContributors(effectiveLineClassificationForCountry);
			ValidateAgainstContributors(lineManipulation, probabilityContributors);
			new ManipulationValidator(_context).Validate(lineManipulation);
			CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);
			// When the country has no local container, LocalizeGenericManipulationContainer is
			// called with null. The incoming Key is then replaced with the key of the local entry
			// that has the same ExecutionOrder.
			if (countryConfiguration.GenericManipulationContainer == null)
			{
				countryConfiguration.LocalizeGenericManipulationContainer(null);
				// For example, with ExecutionOrder 3 the key becomes that of the localized entry
				// whose ExecutionOrder is 3. If no entry matches, FirstOrDefault sets the Key to
				// null. The caller's object is modified.
				lineManipulation.Key = (from e in countryConfiguration.GenericManipulationContainer.Manipulations.Values
					where e.ExecutionOrder == lineManipulation.ExecutionOrder
					select e).Select((Manipulation e) => e.Key).FirstOrDefault();
			}
			// Runs on both paths: with the original key when a local container existed, or with
			// the re-derived key after localization.
			countryConfiguration.UpdateGenericManipulationRule(lineManipulation);
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveCountryConfiguration(countryConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Language counterpart of the country update, using the same whitespace check, validation
		/// order and re-keying step.
		/// </summary>
		public void UpdateGenericManipulationForLanguage(Manipulation lineManipulation, string languageName)
		{
			if (lineManipulation == null)
			{
				throw new ArgumentNullException("lineManipulation");
			}
			if (string.IsNullOrWhiteSpace(languageName))
			{
				throw new ArgumentNullException("languageName");
			}
			ReadOnlyDictionary<string, LineClassification> effectiveLineClassificationForLanguage = GetEffectiveLineClassificationForLanguage(languageName);
			List<string> probabilityContributors = GetProbabilityContributors(effectiveLineClassificationForLanguage);
			ValidateAgainstContributors(lineManipulation, probabilityContributors);
			new ManipulationValidator(_context).Validate(lineManipulation);
			LanguageConfiguration languageConfiguration = LoadLanguageConfiguration(languageName);
			if (languageConfiguration.GenericManipulationContainer == null)
			{
				languageConfiguration.LocalizeGenericManipulationContainer(null);
				// Same re-keying by ExecutionOrder as for countries; a missing match leaves Key
				// null.
				lineManipulation.Key = (from e in languageConfiguration.GenericManipulationContainer.Manipulations.Values
					where e.ExecutionOrder == lineManipulation.ExecutionOrder
					select e).Select((Manipulation e) => e.Key).FirstOrDefault();
			}
			languageConfiguration.UpdateGenericManipulationRule(lineManipulation);
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveLanguageConfiguration(languageConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Removes the rule from the GlobalConfiguration property and saves that same instance,
		/// without reloading.
		/// </summary>
		public void RemoveGenericManipulationForGlobal(string guid)
		{
			if (string.IsNullOrEmpty(guid))
			{
				throw new ArgumentException("GUID is null or empty.", "guid");
			}
			GlobalConfiguration.RemoveGenericManipulationRule(guid);
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveGlobalConfiguration(GlobalConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		public void RemoveGenericManipulationForCountry(string guid, string countryName)
		{
			if (string.IsNullOrEmpty(guid))
			{
				throw new ArgumentException("GUID is null or empty.", "guid");
			}
			if (string.IsNullOrEmpty(countryName))
			{
				throw new ArgumentException("Country name is null or empty.", "countryName");
			}
			CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);
			// With no local container, the guid is passed to LocalizeGenericManipulationContainer
			// instead of calling RemoveGenericManipulationRule.
			if (countryConfiguration.GenericManipulationContainer == null)
			{
				countryConfiguration.LocalizeGenericManipulationContainer(new string[1] { guid });
			}
			else
			{
				countryConfiguration.RemoveGenericManipulationRule(guid);
			}
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveCountryConfiguration(countryConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Language counterpart of the country remove, with the same null-container branch.
		/// </summary>
		public void RemoveGenericManipulationForLanguage(string guid, string languageName)
		{
			if (string.IsNullOrEmpty(guid))
			{
				throw new ArgumentException("GUID is null or empty.", "guid");
			}
			if (string.IsNullOrEmpty(languageName))
			{
				throw new ArgumentException("Language name is null or empty.", "languageName");
			}
			LanguageConfiguration languageConfiguration = LoadLanguageConfiguration(languageName);
			if (languageConfiguration.GenericManipulationContainer == null)
			{
				languageConfiguration.LocalizeGenericManipulationContainer(new string[1] { guid });
			}
			else
			{
				languageConfiguration.RemoveGenericManipulationRule(guid);
			}
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveLanguageConfiguration(languageConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Calls RevertGenericManipulationContainer on the loaded country and saves the result.
		/// </summary>
		public void RevertGenericManipulationForCountry(string countryName)
		{
			if (string.IsNullOrEmpty(countryName))
			{
				throw new ArgumentException("Country name is null or empty.", "countryName");
			}
			CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);
			countryConfiguration.RevertGenericManipulationContainer();
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveCountryConfiguration(countryConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Language counterpart of the country revert.
		/// </summary>
		public void RevertGenericManipulationForLanguage(string languageName)
		{
			if (string.IsNullOrEmpty(languageName))
			{
				throw new ArgumentException("Language name is null or empty.", "languageName");
			}
			LanguageConfiguration languageConfiguration = LoadLanguageConfiguration(languageName);
			languageConfiguration.RevertGenericManipulationContainer();
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveLanguageConfiguration(languageConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// The global swap has no range guard. The manipulation and direction go straight to
		/// SwapGenericManipulationRule on a freshly loaded global configuration.
		/// </summary>
		public void SwapGenericManipulationForGlobal(Manipulation lineManipulation, bool withPrevious)
		{
			if (lineManipulation == null)
			{
				throw new ArgumentNullException("lineManipulation");
			}
			GlobalConfiguration globalConfiguration = LoadGlobalConfiguration();
			globalConfiguration.SwapGenericManipulationRule(lineManipulation, withPrevious);
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveGlobalConfiguration(globalConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Swap returns silently, without saving, when the move would leave the range of execution
		/// orders.
		/// </summary>
		public void SwapGenericManipulationForLanguage(Manipulation lineManipulation, bool withPrevious, string languageName)
		{
			if (lineManipulation == null)
			{
				throw new ArgumentNullException("lineManipulation");
			}
			if (string.IsNullOrWhiteSpace(languageName))
			{
				throw new ArgumentNullException("languageName");
			}
			// Orders are treated as running from 1 to the effective count. Moving up with
			// ExecutionOrder 1 returns early, and moving down with ExecutionOrder 5 out of 5
			// effective manipulations returns early. The down check loads the configuration once
			// for the effective view.
			if (withPrevious)
			{
				if (lineManipulation.ExecutionOrder <= 1)
				{
					return;
				}
			}
			else if (lineManipulation.ExecutionOrder >= GetEffectiveGenericManipulationContainerForLanguage(languageName).Manipulations.Count)
			{
				return;
			}
			// The configuration is loaded a second time here, separately from the effective lookup
			// used by the guard.
			LanguageConfiguration languageConfiguration = LoadLanguageConfiguration(languageName);
			if (languageConfiguration.GenericManipulationContainer == null)
			{
				languageConfiguration.LocalizeGenericManipulationContainer(null);
				// When the language had no local container, the key is re-derived from the freshly
				// localized entry with the same ExecutionOrder, so the swap targets the local
				// copy.
				lineManipulation.Key = (from e in languageConfiguration.GenericManipulationContainer.Manipulations.Values
					where e.ExecutionOrder == lineManipulation.ExecutionOrder
					select e).Select((Manipulation e) => e.Key).FirstOrDefault();
			}
			languageConfiguration.SwapGenericManipulationRule(lineManipulation, withPrevious);
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveLanguageConfiguration(languageConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Country counterpart of the language swap, with the same bounds guard and re-keying.
		/// </summary>
		public void SwapGenericManipulationForCountry(Manipulation lineManipulation, bool withPrevious, string countryName)
		{
			if (lineManipulation == null)
			{
				throw new ArgumentNullException("lineManipulation");
			}
			if (string.IsNullOrWhiteSpace(countryName))
			{
				throw new ArgumentNullException("countryName");
			}
			// Same bounds as for languages: ExecutionOrder 1 cannot move up, and an order equal to
			// or above the effective count cannot move down.
			if (withPrevious)
			{
				if (lineManipulation.ExecutionOrder <= 1)
				{
					return;
				}
			}
			else if (lineManipulation.ExecutionOrder >= GetEffectiveGenericManipulationContainerForCountry(countryName).Manipulations.Count)
			{
				return;
			}
			CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);
			if (countryConfiguration.GenericManipulationContainer == null)
			{
				countryConfiguration.LocalizeGenericManipulationContainer(null);
				// The re-keyed manipulation is then swapped in the country's local container.
				lineManipulation.Key = (from e in countryConfiguration.GenericManipulationContainer.Manipulations.Values
					where e.ExecutionOrder == lineManipulation.ExecutionOrder
					select e).Select((Manipulation e) => e.Key).FirstOrDefault();
			}
			countryConfiguration.SwapGenericManipulationRule(lineManipulation, withPrevious);
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveCountryConfiguration(countryConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Returns the organisation transformation container from a freshly built effective view of
		/// the country.
		/// </summary>
		public TransformationContainer GetEffectiveOrganisationTransformationContainerForCountry(string countryName)
		{
			return new EffectiveConfiguration(LoadCountryConfiguration(countryName)).OrganisationTransformationContainer;
		}

		public TransformationContainer GetEffectiveOrganisationTransformationContainerForLanguage(string languageName)
		{
			return new EffectiveConfiguration(LoadLanguageConfiguration(languageName)).OrganisationTransformationContainer;
		}

		/// <summary>
		/// Adds a organisation transformation rule to the organisation transformation container in the global configuration.
		/// </summary>
		/// <param name="transformationRule">The organisation transformation rule to add.</param>
		/// <exception cref="T:System.ArgumentNullException">Thrown when <paramref name="transformationRule"/> is <see langword="null"/>.</exception>
		public void AddOrganisationTransformationForGlobal(Transformation transformationRule)
		{
			if (transformationRule == null)
			{
				throw new ArgumentNullException("transformationRule");
			}
			// The transformation is checked against the contributors of the Organisation pattern
			// in the global effective pattern container, copied to a list for
			// ValidateAgainstContributors.
			PatternDefinition patternDefinition = GlobalEffectivePatternDefinitionContainer.PatternDefinitions[Organisation];
			ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList());
			new OrganisationTransformationValidator(_context).Validate(transformationRule);
			// Adds to and saves the GlobalConfiguration property rather than a newly loaded
			// instance.
			GlobalConfiguration.AddOrganisationTransformationRule(transformationRule);
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveGlobalConfiguration(GlobalConfiguration);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Adds a organisation transformation rule to the specified country configuration.
		/// </summary>
		/// <param name="transformationRule">The organisation transformation rule to add.</param>
		/// <param name="countryName">The name of the country to add the transformation rule to.</param>
		/// <exception cref="T:System.ArgumentNullException">Thrown when <paramref name="transformationRule"/> is <see langword="null"/>.</exception>
		/// <exception cref="T:System.ArgumentException">Thrown when <paramref name="countryName"/> is null or empty.</exception>
		public void AddOrganisationTransformationForCountry(Transformation transformationRule, string countryName)
		{
			if (transformationRule == null)
			{
				throw new ArgumentNullException("transformationRule");
			}
			if (string.IsNullOrEmpty(countryName))
			{
				throw new ArgumentException("Country name is null or empty.", "countryName");
			}
			// Contributors come from the country's effective pattern container, so an Organisation
			// pattern the country inherits is used when it has no local one.
			PatternDefinition patternDefinition = GetEffectivePatternDefinitionContainerForCountry(countryName).PatternDefinitions[Organisation];
			ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList());
			new OrganisationTransformationValidator(_context).Validate(transformationRule);
			CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);
			// The country's transformation container is localized with the new rule's key before
			// the rule is added, on every call.
			countryConfiguration.LocalizedOrganisationTransformationContainer(new string[1] { transformationRule.Key });
			countryConfiguration.AddOrganisationTransformationRule(transformationRule);
			using ITransaction transaction = _provider.BeginTransaction();
			try
			{
				_provider.SaveCountryConfiguration(countryConfiguration);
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
