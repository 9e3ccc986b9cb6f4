using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Synonor.Drademex.Standardize.Dal;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Model.Validator;
using Synonor.Drademex.Standardize.Model.Validator.ModelValidator;

using log4net;

namespace Synonor.Drademex.Standardize.Configuration
{
        /// <summary>
        /// Represents the configurator functionalities.
        /// </summary>
        internal partial class Configurator
        {
            /// <summary>
            /// Adds a premise and street manipulation rule for a country.
            /// </summary>
            /// <param name="manipulation">The premise and street manipulation that is to be added.</param>
            /// <param name="countryName">Name of the country.</param>
            /// <exception cref="System.ArgumentNullException">manipulation</exception>
            /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
            public void AddPremiseAndStreetManipulationForCountry(Synonor.Drademex.Standardize.Model.Manipulation manipulation, string countryName)
            {
                if (manipulation == null)
                {
                    throw new ArgumentNullException("manipulation");
                }

                if (string.IsNullOrEmpty(countryName))
                {
                    throw new ArgumentException("Country name is null or empty.", "countryName");
                }

                // The effective container merges global, country and language settings, so the
                // rule is checked against the pattern contributors that will actually apply, not
                // just the country's local copy.
                var patternDefinition = GetEffectivePatternDefinitionContainerForCountry(countryName).PatternDefinitions[PremiseAndStreet];
                ValidateAgainstContributors(manipulation, patternDefinition.PatternContributors.ToList());
                new Synonor.Drademex.Standardize.Model.Validator.ModelValidator.ManipulationValidator(_context).Validate(manipulation);

                var configuration = LoadCountryConfiguration(countryName);
                // Localizing first gives the country its own copy of the effective rules, passing
                // the new key, before the rule is added; adding straight to a missing container
                // would have nothing to add to.
                configuration.LocalizePremiseAndStreetManipulationContainer(new[] { manipulation.Key });
                // The transformation container is localized alongside the manipulation container
                // so the two are never split between local and inherited.
                configuration.LocalizePremiseAndStreetTransformationContainer(null);
                configuration.AddPremiseAndStreetManipulationRule(manipulation);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Adds premise and street manipulation rule for a language.
            /// </summary>
            /// <param name="manipulation">The premise and street manipulation that is to be added.</param>
            /// <param name="languageName">Name of the language.</param>
            /// <exception cref="System.ArgumentNullException">manipulation</exception>
            /// <exception cref="System.ArgumentException">Language name is null or empty. - languageName</exception>
            public void AddPremiseAndStreetManipulationForLanguage(Synonor.Drademex.Standardize.Model.Manipulation manipulation, string languageName)
            {
                if (manipulation == null)
                {
                    throw new ArgumentNullException("manipulation");
                }

                if (string.IsNullOrEmpty(languageName))
                {
                    throw new ArgumentException("Language name is null or empty.", "languageName");
                }

                var patternDefinition = GetEffectivePatternDefinitionContainerForLanguage(languageName).PatternDefinitions[PremiseAndStreet];
                ValidateAgainstContributors(manipulation, patternDefinition.PatternContributors.ToList());
                new Synonor.Drademex.Standardize.Model.Validator.ModelValidator.ManipulationValidator(_context).Validate(manipulation);

                var configuration = LoadLanguageConfiguration(languageName);
                // Same order as for a country: localize with the new key, localize the
                // transformations, then add the rule.
                configuration.LocalizePremiseAndStreetManipulationContainer(new[] { manipulation.Key });
                configuration.LocalizePremiseAndStreetTransformationContainer(null);
                configuration.AddPremiseAndStreetManipulationRule(manipulation);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Updates a specified premise and street manipulation for global.
            /// </summary>
            /// <param name="manipulation">The manipulation.</param>
            /// <exception cref="System.ArgumentNullException">manipulation</exception>
            public void UpdatePremiseAndStreetManipulationForGlobal(Synonor.Drademex.Standardize.Model.Manipulation manipulation)
            {
                if (manipulation == null)
                {
                    throw new ArgumentNullException("manipulation");
                }

                var patternDefinition = GlobalEffectivePatternDefinitionContainer.PatternDefinitions[PremiseAndStreet];
                ValidateAgainstContributors(manipulation, patternDefinition.PatternContributors.ToList());
                new Synonor.Drademex.Standardize.Model.Validator.ModelValidator.ManipulationValidator(_context).Validate(manipulation);

                var configuration = LoadGlobalConfiguration();
                configuration.UpdatePremiseAndStreetManipulationRule(manipulation);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Updates the specified premise and street manipulation for specified country.
            /// </summary>
            /// <param name="manipulation">The manipulation.</param>
            /// <param name="countryName">Name of the country.</param>
            /// <exception cref="System.ArgumentNullException">
            /// manipulation
            /// or
            /// countryName
            /// </exception>
            public void UpdatePremiseAndStreetManipulationForCountry(Synonor.Drademex.Standardize.Model.Manipulation manipulation, string countryName)
            {
                if (manipulation == null)
                {
                    throw new ArgumentNullException("manipulation");
                }

                if (string.IsNullOrWhiteSpace(countryName))
                {
                    throw new ArgumentNullException("countryName");
                }

                var patternDefinition = GetEffectivePatternDefinitionContainerForCountry(countryName).PatternDefinitions[PremiseAndStreet];
                ValidateAgainstContributors(manipulation, patternDefinition.PatternContributors.ToList());
                new Synonor.Drademex.Standardize.Model.Validator.ModelValidator.ManipulationValidator(_context).Validate(manipulation);

                var configuration = LoadCountryConfiguration(countryName);
                if (configuration.PremiseAndStreetManipulationContainer == null)
                {
                    // Both containers are localized together so the manipulation and
                    // transformation rules of this country stay one consistent local set.
                    configuration.LocalizePremiseAndStreetManipulationContainer(null);
                    configuration.LocalizePremiseAndStreetTransformationContainer(null);
                    // A country without its own container has just copied the effective rules,
                    // whose keys differ from the caller's, so the caller's rule is matched to its
                    // local copy by execution order. If no rule has that order the key becomes
                    // null and the update receives that null key.
                    manipulation.Key = configuration.PremiseAndStreetManipulationContainer.Manipulations.Values
                        .Where(existing => existing.ExecutionOrder == manipulation.ExecutionOrder)
                        .Select(existing => existing.Key)
                        .FirstOrDefault();
                }

                configuration.UpdatePremiseAndStreetManipulationRule(manipulation);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Updates the specified premise and street manipulation for specified language.
            /// </summary>
            /// <param name="manipulation">The manipulation.</param>
            /// <param name="languageName">Name of the language.</param>
            /// <exception cref="System.ArgumentNullException">
            /// manipulation
            /// or
            /// languageName
            /// </exception>
            public void UpdatePremiseAndStreetManipulationForLanguage(Synonor.Drademex.Standardize.Model.Manipulation manipulation, string languageName)
            {
                if (manipulation == null)
                {
                    throw new ArgumentNullException("manipulation");
                }

                if (string.IsNullOrWhiteSpace(languageName))
                {
                    throw new ArgumentNullException("languageName");
                }

                var patternDefinition = GetEffectivePatternDefinitionContainerForLanguage(languageName).PatternDefinitions[PremiseAndStreet];
                ValidateAgainstContributors(manipulation, patternDefinition.PatternContributors.ToList());
                new Synonor.Drademex.Standardize.Model.Validator.ModelValidator.ManipulationValidator(_context).Validate(manipulation);

                var configuration = LoadLanguageConfiguration(languageName);
                if (configuration.PremiseAndStreetManipulationContainer == null)
                {
                    configuration.LocalizePremiseAndStreetManipulationContainer(null);
                    configuration.LocalizePremiseAndStreetTransformationContainer(null);
                    // A language without its own container has just copied the effective rules
                    // under new keys, so the caller's rule is found again by execution order; with
                    // no match the key is null.
                    manipulation.Key = configuration.PremiseAndStreetManipulationContainer.Manipulations.Values
                        .Where(existing => existing.ExecutionOrder == manipulation.ExecutionOrder)
                        .Select(existing => existing.Key)
                        .FirstOrDefault();
                }

                configuration.UpdatePremiseAndStreetManipulationRule(manipulation);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Removes the premise and street manipulation for global.
            /// </summary>
            /// <param name="guid">The GUID.</param>
            /// <exception cref="System.ArgumentException">GUID is null or empty. - guid</exception>
            public void RemovePremiseAndStreetManipulationForGlobal(string guid)
            {
                if (string.IsNullOrEmpty(guid))
                {
                    throw new ArgumentException("GUID is null or empty.", "guid");
                }

                // Unlike the other global methods, this works on the cached global configuration
                // rather than a freshly loaded one, and persists that same instance.
                GlobalConfiguration.RemovePremiseAndStreetManipulationRule(guid);
                PersistConfiguration(GlobalConfiguration);
            }

            /// <summary>
            /// Removes a premise and street manipualtion for a specfied country.
            /// </summary>
            /// <param name="guid">The manipulation's unique identifier.</param>
            /// <param name="countryName">Name of the country.</param>
            /// <exception cref="System.ArgumentNullException">
            /// guid
            /// or
            /// countryName
            /// </exception>
            public void RemovePremiseAndStreetManipulationForCountry(string guid, string countryName)
            {
                if (string.IsNullOrEmpty(guid))
                {
                    throw new ArgumentNullException("guid");
                }

                if (string.IsNullOrEmpty(countryName))
                {
                    throw new ArgumentNullException("countryName");
                }

                var configuration = LoadCountryConfiguration(countryName);
                if (configuration.PremiseAndStreetManipulationContainer == null)
                {
                    // With no local container, removal is done by localizing the effective rules
                    // while leaving out this key, so the removed rule is never copied in;
                    // otherwise it is removed from the existing local container.
                    configuration.LocalizePremiseAndStreetManipulationContainer(new[] { guid });
                    configuration.LocalizePremiseAndStreetTransformationContainer(null);
                }
                else
                {
                    configuration.RemovePremiseAndStreetManipulationRule(guid);
                }

                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Removes the premise and street manipulation for a specfied language.
            /// </summary>
            /// <param name="guid">The manipulation's unique identifier.</param>
            /// <param name="languageName">Name of the language name.</param>
            /// <exception cref="System.ArgumentNullException">
            /// guid
            /// or
            /// languageName
            /// </exception>
            public void RemovePremiseAndStreetManipulationForLanguage(string guid, string languageName)
            {
                if (string.IsNullOrEmpty(guid))
                {
                    throw new ArgumentNullException("guid");
                }

                if (string.IsNullOrEmpty(languageName))
                {
                    throw new ArgumentNullException("languageName");
                }

                var configuration = LoadLanguageConfiguration(languageName);
                if (configuration.PremiseAndStreetManipulationContainer == null)
                {
                    // With no local container, the rule is dropped by localizing every effective
                    // rule except this key.
                    configuration.LocalizePremiseAndStreetManipulationContainer(new[] { guid });
                    configuration.LocalizePremiseAndStreetTransformationContainer(null);
                }
                else
                {
                    configuration.RemovePremiseAndStreetManipulationRule(guid);
                }

                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Reverts all premise and street manipulations to their original state.
            /// </summary>
            /// <param name="countryName">Name of the country.</param>
            /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
            public void RevertPremiseAndStreetManipulationForCountry(string countryName)
            {
                if (string.IsNullOrEmpty(countryName))
                {
                    throw new ArgumentException("Country name is null or empty.", "countryName");
                }

                var configuration = LoadCountryConfiguration(countryName);
                configuration.RevertPremiseAndStreetManipulationContainer();
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Reverts all premise and street manipulations to their original state.
            /// </summary>
            /// <param name="languageName">Name of the language.</param>
            /// <exception cref="System.ArgumentException">Language name is null or empty. - languageName</exception>
            public void RevertPremiseAndStreetManipulationForLanguage(string languageName)
            {
                if (string.IsNullOrEmpty(languageName))
                {
                    throw new ArgumentException("Language name is null or empty.", "languageName");
                }

                var configuration = LoadLanguageConfiguration(languageName);
                configuration.RevertPremiseAndStreetManipulationContainer();
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Swaps the premise and street manipulation rule for global.
            /// </summary>
            /// <param name="manipulation">The premise and street manipulation.</param>
            /// <param name="withPrevious">if set to <c>true</c> [with previous].</param>
            /// <exception cref="System.ArgumentNullException">manipulation</exception>
            public void SwapPremiseAndStreetManipulationForGlobal(Synonor.Drademex.Standardize.Model.Manipulation manipulation, bool withPrevious)
            {
                if (manipulation == null)
                {
                    throw new ArgumentNullException("manipulation");
                }

                var configuration = LoadGlobalConfiguration();
                configuration.SwapPremiseAndStreetManipulationRule(manipulation, withPrevious);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Swaps the premise and street manipulation for language.
            /// </summary>
            /// <param name="manipulation">The premise and street manipulation.</param>
            /// <param name="withPrevious">if set to <c>true</c> [with previous].</param>
            /// <param name="languageName">Name of the language.</param>
            /// <exception cref="System.ArgumentNullException">
            /// manipulation
            /// or
            /// languageName
            /// </exception>
            public void SwapPremiseAndStreetManipulationForLanguage(Synonor.Drademex.Standardize.Model.Manipulation manipulation, bool withPrevious, string languageName)
            {
                if (manipulation == null)
                {
                    throw new ArgumentNullException("manipulation");
                }

                if (string.IsNullOrWhiteSpace(languageName))
                {
                    throw new ArgumentNullException("languageName");
                }

                // The swap is checked against the effective rules first, so a swap that would
                // change nothing returns before anything is localized or saved.
                var effectiveContainer = GetEffectivePremiseAndStreetManipulationContainerForLanguage(languageName);
                if (!CheckIsSwapRequired(manipulation, withPrevious, effectiveContainer))
                {
                    return;
                }

                var configuration = LoadLanguageConfiguration(languageName);
                if (configuration.PremiseAndStreetManipulationContainer == null)
                {
                    configuration.LocalizePremiseAndStreetManipulationContainer(null);
                    configuration.LocalizePremiseAndStreetTransformationContainer(null);
                    // After localizing, the caller's rule is re-keyed to its local copy by
                    // execution order so the swap finds it in the new container.
                    manipulation.Key = configuration.PremiseAndStreetManipulationContainer.Manipulations.Values
                        .Where(existing => existing.ExecutionOrder == manipulation.ExecutionOrder)
                        .Select(existing => existing.Key)
                        .FirstOrDefault();
                }

                configuration.SwapPremiseAndStreetManipulationRule(manipulation, withPrevious);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Swaps the premise and street manipulation for country.
            /// </summary>
            /// <param name="manipulation">The premise and street manipulation.</param>
            /// <param name="withPrevious">if set to <c>true</c> [with previous].</param>
            /// <param name="countryName">Name of the country.</param>
            /// <exception cref="System.ArgumentNullException">
            /// manipulation
            /// or
            /// countryName
            /// </exception>
            public void SwapPremiseAndStreetManipulationForCountry(Synonor.Drademex.Standardize.Model.Manipulation manipulation, bool withPrevious, string countryName)
            {
                if (manipulation == null)
                {
                    throw new ArgumentNullException("manipulation");
                }

                if (string.IsNullOrWhiteSpace(countryName))
                {
                    throw new ArgumentNullException("countryName");
                }

                // A swap that changes nothing returns early, so a country is not localized merely
                // by asking to swap.
                var effectiveContainer = GetEffectivePremiseAndStreetManipulationContainerForCountry(countryName);
                if (!CheckIsSwapRequired(manipulation, withPrevious, effectiveContainer))
                {
                    return;
                }

                var configuration = LoadCountryConfiguration(countryName);
                if (configuration.PremiseAndStreetManipulationContainer == null)
                {
                    configuration.LocalizePremiseAndStreetManipulationContainer(null);
                    configuration.LocalizePremiseAndStreetTransformationContainer(null);
                    // Re-keys the caller's rule to its freshly localized copy by execution order
                    // before swapping.
                    manipulation.Key = configuration.PremiseAndStreetManipulationContainer.Manipulations.Values
                        .Where(existing => existing.ExecutionOrder == manipulation.ExecutionOrder)
                        .Select(existing => existing.Key)
                        .FirstOrDefault();
                }

                configuration.SwapPremiseAndStreetManipulationRule(manipulation, withPrevious);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Reverts the manipulation and transformation containers to 
            /// their original configuration for country.
            /// </summary>
            /// <param name="countryName">Name of the country.</param>
            /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
            public void RevertPremiseAndStreetContainersForCountry(string countryName)
            {
                if (string.IsNullOrEmpty(countryName))
                {
                    throw new ArgumentException("Country name is null or empty.", "countryName");
                }

                var configuration = LoadCountryConfiguration(countryName);
                // This restores both the manipulation and transformation containers at once; the
                // save is wrapped in its own transaction so a failed save is rolled back before
                // the exception is rethrown.
                configuration.RevertPremiseAndStreetContainers();

                using (var transaction = _provider.BeginTransaction())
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

            /// <summary>
            /// Reverts the manipulation and transformation containers to 
            /// their original configuration for language.
            /// </summary>
            /// <param name="languageName">Name of the language.</param>
            /// <exception cref="System.ArgumentException">Language name is null or empty. - languageName</exception>
            public void RevertPremiseAndStreetContainersForLanguage(string languageName)
            {
                if (string.IsNullOrEmpty(languageName))
                {
                    throw new ArgumentException("Language name is null or empty.", "languageName");
                }

                var configuration = LoadLanguageConfiguration(languageName);
                // Both containers are reverted together and saved in one transaction that is
                // rolled back on any failure.
                configuration.RevertPremiseAndStreetContainers();

                using (var transaction = _provider.BeginTransaction())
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

            /// <summary>
            /// Gets the gazetteer settings for a specified country.
            /// </summary>
            /// <param name="countryName">Name of the country.</param>
            /// <returns>
            /// GazetteerSettings
            /// </returns>
            /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
            public Synonor.Drademex.Standardize.Model.GazetteerSettings GetEffectiveGazetteerSettingsForCountry(string countryName)
            {
                if (string.IsNullOrEmpty(countryName))
                {
                    throw new ArgumentException("Country name is null or empty.", "countryName");
                }

                // The effective view is built from the country's configuration, so the settings
                // returned may come from a higher level when the country has none of its own.
                var effectiveConfiguration = new Synonor.Drademex.Standardize.Model.EffectiveConfiguration(LoadCountryConfiguration(countryName));
                return effectiveConfiguration.GazetteerSettings;
            }

            /// <summary>
            /// Updates the gazetteer settings for a specified country.
            /// </summary>
            /// <param name="gazetteerSettings">The gazetteer settings.</param>
            /// <param name="countryName">Name of the country.</param>
            /// <exception cref="System.ArgumentNullException">gazetteerSettings</exception>
            /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
            public void UpdateGazetteerSettingsForCountry(Synonor.Drademex.Standardize.Model.GazetteerSettings gazetteerSettings, string countryName)
            {
                if (gazetteerSettings == null)
                {
                    throw new ArgumentNullException("gazetteerSettings");
                }

                if (string.IsNullOrEmpty(countryName))
                {
                    throw new ArgumentException("Country name is null or empty.", "countryName");
                }

                // Validation runs before the configuration is loaded, so invalid settings never
                // touch the stored configuration.
                new Synonor.Drademex.Standardize.Model.Validator.GazetteerSettingsValidator(_context).Validate(gazetteerSettings);

                var configuration = LoadCountryConfiguration(countryName);
                configuration.UpdateGazetteerSettings(gazetteerSettings);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Gets the layout formats for the specified country.
            /// </summary>
            public System.Collections.ObjectModel.ReadOnlyDictionary<string, Synonor.Drademex.Standardize.Model.LayoutFormat> GetEffectiveLayoutFormatForCountry(string countryName)
            {
                // The country name is not checked here; null or empty input goes straight to
                // loading.
                var effectiveConfiguration = new Synonor.Drademex.Standardize.Model.EffectiveConfiguration(LoadCountryConfiguration(countryName));
                return effectiveConfiguration.LayoutFormats;
            }

            /// <summary>
            /// Gets the effective layout format for the specified language.
            /// </summary>
            /// <param name="languageName">Name of the language.</param>
            /// <returns></returns>
            public System.Collections.ObjectModel.ReadOnlyDictionary<string, Synonor.Drademex.Standardize.Model.LayoutFormat> GetEffectiveLayoutFormatForLanguage(string languageName)
            {
                // The language name is not checked here; null or empty input goes straight to
                // loading.
                var effectiveConfiguration = new Synonor.Drademex.Standardize.Model.EffectiveConfiguration(LoadLanguageConfiguration(languageName));
                return effectiveConfiguration.LayoutFormats;
            }

            /// <summary>
            /// Adds a layout format.
            /// </summary>
            /// <param name="layoutFormat">A layout format.</param>
            /// <exception cref="System.ArgumentNullException">layoutFormat</exception>
            public void AddLayoutFormatForGlobal(Synonor.Drademex.Standardize.Model.LayoutFormat layoutFormat)
            {
                if (layoutFormat == null)
                {
                    throw new ArgumentNullException("layoutFormat");
                }

                new Synonor.Drademex.Standardize.Model.Validators.LayoutFormatValidator(_context).Validate(layoutFormat);

                var configuration = LoadGlobalConfiguration();
                configuration.AddLayoutFormat(layoutFormat);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Adds a layout format for a specified country.
            /// </summary>
            /// <param name="countryName">The name of the country.</param>
            /// <param name="layoutFormat">A layout format.</param>
            /// <exception cref="System.ArgumentNullException">layoutFormat</exception>
            /// <exception cref="System.ArgumentException">Country name is null or empty - countryName</exception>
            public void AddLayoutFormatForCountry(string countryName, Synonor.Drademex.Standardize.Model.LayoutFormat layoutFormat)
            {
                if (layoutFormat == null)
                {
                    throw new ArgumentNullException("layoutFormat");
                }

                if (string.IsNullOrEmpty(countryName))
                {
                    throw new ArgumentException("Country name is null or empty", "countryName");
                }

                new Synonor.Drademex.Standardize.Model.Validators.LayoutFormatValidator(_context).Validate(layoutFormat);

                // The country must already exist; the format is validated first, so a bad format
                // fails before the country lookup.
                var countryValidator = new Synonor.Drademex.Standardize.Model.Validator.CountryValidator(_context);
                countryValidator.ValidateCountryExists(countryName);

                var configuration = LoadCountryConfiguration(countryName);
                configuration.AddLayoutFormat(layoutFormat);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Adds a layout format for the specified language.
            /// </summary>
            /// <param name="languageName">The name of the language.</param>
            /// <param name="layoutFormat">A layout format.</param>
            /// <exception cref="System.ArgumentNullException">layoutFormat</exception>
            /// <exception cref="System.ArgumentException">Language name is null or empty - languageName</exception>
            public void AddLayoutFormatForLanguage(string languageName, Synonor.Drademex.Standardize.Model.LayoutFormat layoutFormat)
            {
                if (layoutFormat == null)
                {
                    throw new ArgumentNullException("layoutFormat");
                }

                if (string.IsNullOrEmpty(languageName))
                {
                    throw new ArgumentException("Language name is null or empty", "languageName");
                }

                new Synonor.Drademex.Standardize.Model.Validators.LayoutFormatValidator(_context).Validate(layoutFormat);

                // The language must already exist before a format is added to it.
                var languageValidator = new Synonor.Drademex.Standardize.Model.Validator.LanguageValidator(_context);
                languageValidator.ValidateLanguageExists(languageName);

                var configuration = LoadLanguageConfiguration(languageName);
                configuration.AddLayoutFormat(layoutFormat);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Updates a specified layout format.
            /// </summary>
            /// <param name="layoutFormat">A layout format.</param>
            /// <exception cref="System.ArgumentNullException">layoutFormat</exception>
            public void UpdateLayoutFormatForGlobal(Synonor.Drademex.Standardize.Model.LayoutFormat layoutFormat)
            {
                if (layoutFormat == null)
                {
                    throw new ArgumentNullException("layoutFormat");
                }

                new Synonor.Drademex.Standardize.Model.Validators.LayoutFormatValidator(_context).Validate(layoutFormat);

                var configuration = LoadGlobalConfiguration();
                configuration.UpdateLayoutFormat(layoutFormat);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Updates the specified layout format for a specified country.
            /// </summary>
            /// <param name="countryName">The name of the country.</param>
            /// <param name="layoutFormat">A layout format.</param>
            /// <exception cref="System.ArgumentNullException">layoutFormat</exception>
            /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
            public void UpdateLayoutFormatForCountry(string countryName, Synonor.Drademex.Standardize.Model.LayoutFormat layoutFormat)
            {
                if (layoutFormat == null)
                {
                    throw new ArgumentNullException("layoutFormat");
                }

                if (string.IsNullOrEmpty(countryName))
                {
                    throw new ArgumentException("Country name is null or empty.", "countryName");
                }

                new Synonor.Drademex.Standardize.Model.Validators.LayoutFormatValidator(_context).Validate(layoutFormat);

                var countryValidator = new Synonor.Drademex.Standardize.Model.Validator.CountryValidator(_context);
                countryValidator.ValidateCountryExists(countryName);

                var configuration = LoadCountryConfiguration(countryName);
                configuration.UpdateLayoutFormat(layoutFormat);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Updates the specified layout format for the specified language.
            /// </summary>
            /// <param name="languageName">
            /// The name of the language.
            /// </param>
            /// <param name="layoutFormat">A layout format.</param>
            /// <exception cref="System.ArgumentNullException">layoutFormat</exception>
            /// <exception cref="System.ArgumentException">Language name is null or empty. - languageName</exception>
            public void UpdateLayoutFormatForLanguage(string languageName, Synonor.Drademex.Standardize.Model.LayoutFormat layoutFormat)
            {
                if (layoutFormat == null)
                {
                    throw new ArgumentNullException("layoutFormat");
                }

                if (string.IsNullOrEmpty(languageName))
                {
                    throw new ArgumentException("Language name is null or empty.", "languageName");
                }

                new Synonor.Drademex.Standardize.Model.Validators.LayoutFormatValidator(_context).Validate(layoutFormat);

                var languageValidator = new Synonor.Drademex.Standardize.Model.Validator.LanguageValidator(_context);
                languageValidator.ValidateLanguageExists(languageName);

                var configuration = LoadLanguageConfiguration(languageName);
                configuration.UpdateLayoutFormat(layoutFormat);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Removes the specified layout format.
            /// </summary>
            /// <param name="layoutName">Name of the layout.</param>
            /// <exception cref="System.ArgumentException">Layout name is null or empty. - layoutName</exception>
            public void RemoveLayoutFormatForGlobal(string layoutName)
            {
                if (string.IsNullOrEmpty(layoutName))
                {
                    throw new ArgumentException("Layout name is null or empty.", "layoutName");
                }

                var configuration = LoadGlobalConfiguration();
                configuration.RemoveLayoutFormat(layoutName);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Removes the layout format from the specified country.
            /// </summary>
            /// <param name="countryName">Name of the country.</param>
            /// <param name="layoutName">Name of the layout format.</param>
            /// <exception cref="System.ArgumentException">
            /// Country name is null or empty. - countryName
            /// or
            /// Layout name is null or empty. - layoutName
            /// </exception>
            public void RemoveLayoutFormatForCountry(string countryName, string layoutName)
            {
                if (string.IsNullOrEmpty(countryName))
                {
                    throw new ArgumentException("Country name is null or empty.", "countryName");
                }

                if (string.IsNullOrEmpty(layoutName))
                {
                    throw new ArgumentException("Layout name is null or empty.", "layoutName");
                }

                var countryValidator = new Synonor.Drademex.Standardize.Model.Validator.CountryValidator(_context);
                countryValidator.ValidateCountryExists(countryName);

                var configuration = LoadCountryConfiguration(countryName);
                configuration.RemoveLayoutFormat(layoutName);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Removes the layout format from the specified language.
            /// </summary>
            /// <param name="languageName">Name of the language.</param>
            /// <param name="layoutName">Name of the layout format.</param>
            /// <exception cref="System.ArgumentException">
            /// Language name is null or empty. - languageName
            /// or
            /// Layout name is null or empty. - layoutName
            /// </exception>
            public void RemoveLayoutFormatForLanguage(string languageName, string layoutName)
            {
                if (string.IsNullOrEmpty(languageName))
                {
                    throw new ArgumentException("Language name is null or empty.", "languageName");
                }

                if (string.IsNullOrEmpty(layoutName))
                {
                    throw new ArgumentException("Layout name is null or empty.", "layoutName");
                }

                var languageValidator = new Synonor.Drademex.Standardize.Model.Validator.LanguageValidator(_context);
                languageValidator.ValidateLanguageExists(languageName);

                var configuration = LoadLanguageConfiguration(languageName);
                configuration.RemoveLayoutFormat(layoutName);
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Gets the default layout format for a specified country.
            /// </summary>
            /// <param name="countryName">Name of the country.</param>
            /// <returns>
            /// LayoutFormat
            /// </returns>
            /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
            public Synonor.Drademex.Standardize.Model.LayoutFormat GetDefaultLayoutFormatForCountry(string countryName)
            {
                if (string.IsNullOrEmpty(countryName))
                {
                    throw new ArgumentException("Country name is null or empty.", "countryName");
                }

                var countryValidator = new Synonor.Drademex.Standardize.Model.Validator.CountryValidator(_context);
                countryValidator.ValidateCountryExists(countryName);

                // The default name comes from the country's own configuration, while the formats
                // come from the effective view, so a default naming an inherited format is still
                // found.
                string defaultLayoutName = LoadCountryConfiguration(countryName).DefaultLayoutName;
                var layoutFormats = GetEffectiveLayoutFormatForCountry(countryName);

                // Returns null both when no default is set and when the default names a format
                // that no longer exists, for example after it was removed.
                if (string.IsNullOrEmpty(defaultLayoutName) || !layoutFormats.ContainsKey(defaultLayoutName))
                {
                    return null;
                }

                return layoutFormats[defaultLayoutName];
            }

            /// <summary>
            /// Gets the default layout format for a specified language.
            /// </summary>
            /// <param name="languageName">Name of the language.</param>
            /// <returns>
            /// LayoutFormat
            /// </returns>
            /// <exception cref="System.ArgumentException">Language name is null or empty. - languageName</exception>
            public Synonor.Drademex.Standardize.Model.LayoutFormat GetDefaultLayoutFormatForLanguage(string languageName)
            {
                if (string.IsNullOrEmpty(languageName))
                {
                    throw new ArgumentException("Language name is null or empty.", "languageName");
                }

                var languageValidator = new Synonor.Drademex.Standardize.Model.Validator.LanguageValidator(_context);
                languageValidator.ValidateLanguageExists(languageName);

                // The default name is the language's own, looked up among its effective formats; a
                // missing or stale name yields null.
                string defaultLayoutName = LoadLanguageConfiguration(languageName).DefaultLayoutName;
                var layoutFormats = GetEffectiveLayoutFormatForLanguage(languageName);

                if (string.IsNullOrEmpty(defaultLayoutName) || !layoutFormats.ContainsKey(defaultLayoutName))
                {
                    return null;
                }

                return layoutFormats[defaultLayoutName];
            }

            /// <summary>
            /// Sets the default layout format for global.
            /// </summary>
            /// <param name="layoutName">Name of the layout.</param>
            public void SetDefaultLayoutFormatForGlobal(string layoutName)
            {
                var configuration = LoadGlobalConfiguration();
                // The name is stored without checking that such a format exists or is non-empty;
                // GetDefaultLayoutFormat later returns null for an unknown name.
                configuration.DefaultLayoutName = layoutName;
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Sets the default layout format for a specified country.
            /// </summary>
            /// <param name="countryName">Name of the country.</param>
            /// <param name="layoutName">Name of the layout format.</param>
            /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
            public void SetDefaultLayoutFormatForCountry(string countryName, string layoutName)
            {
                if (string.IsNullOrEmpty(countryName))
                {
                    throw new ArgumentException("Country name is null or empty.", "countryName");
                }

                var countryValidator = new Synonor.Drademex.Standardize.Model.Validator.CountryValidator(_context);
                countryValidator.ValidateCountryExists(countryName);

                var configuration = LoadCountryConfiguration(countryName);
                // Stored without checking that the format exists; an unknown name makes the
                // default lookup return null.
                configuration.DefaultLayoutName = layoutName;
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Sets the default layout format for a specified language.
            /// </summary>
            /// <param name="languageName">Name of the language.</param>
            /// <param name="layoutName">Name of the layout format.</param>
            /// <exception cref="System.ArgumentException">Language name is null or empty. - languageName</exception>
            public void SetDefaultLayoutFormatForLanguage(string languageName, string layoutName)
            {
                if (string.IsNullOrEmpty(languageName))
                {
                    throw new ArgumentException("Language name is null or empty.", "languageName");
                }

                var languageValidator = new Synonor.Drademex.Standardize.Model.Validator.LanguageValidator(_context);
                languageValidator.ValidateLanguageExists(languageName);

                var configuration = LoadLanguageConfiguration(languageName);
                // Stored as given; the format is not checked to exist.
                configuration.DefaultLayoutName = layoutName;
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Gets the effective event raising level for language.
            /// </summary>
            /// <param name="languageName">Name of the language.</param>
            /// <returns
            /// >
            /// Type
            /// </returns
            /// >
            /// <exception cref="System.ArgumentNullException">languageName</exception>
            public System.Type GetEffectiveEventRaisingLevelForLanguage(string languageName)
            {
                if (string.IsNullOrEmpty(languageName))
                {
                    throw new ArgumentNullException("languageName");
                }

                // Reads through GetLanguageConfiguration rather than LoadLanguageConfiguration,
                // and returns the type of the level whose event lookup is localized last.
                return FindLastLocalizeEventLookup(GetLanguageConfiguration(languageName));
            }

            /// <summary>
            /// Gets the effective event raising level for country.
            /// </summary>
            /// <param name="countryName">Name of the country.</param>
            /// <returns
            /// >
            /// Type
            /// </returns
            /// >
            /// <exception cref="System.ArgumentNullException">countryName</exception>
            public System.Type GetEffectiveEventRaisingLevelForCountry(string countryName)
            {
                if (string.IsNullOrEmpty(countryName))
                {
                    throw new ArgumentNullException("countryName");
                }

                // Returns the type of the last level whose event lookup is localized, starting
                // from the country's configuration.
                return FindLastLocalizeEventLookup(GetCountryConfiguration(countryName));
            }

            /// <summary>
            /// Sets the event raising definition for a specified language.
            /// </summary>
            /// <param name="languageName">Name of the language.</param>
            /// <param name="shouldLocalize">if set to <c>true</c> [should localize].</param>
            /// <exception cref="System.ArgumentException">Language name is null or empty. - languageName</exception>
            public void SetEventRaisingDefinitionForLanguage(string languageName, bool shouldLocalize)
            {
                if (string.IsNullOrEmpty(languageName))
                {
                    throw new ArgumentException("Language name is null or empty.", "languageName");
                }

                var languageValidator = new Synonor.Drademex.Standardize.Model.Validator.LanguageValidator(_context);
                languageValidator.ValidateLanguageExists(languageName);

                var configuration = LoadLanguageConfiguration(languageName);
                // Only the flag is changed; which level's lookups take effect is then resolved by
                // GetEffectiveEventRaisingLevel.
                configuration.IsEventLookupResourceLocalized = shouldLocalize;
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Sets the event raising definition for specifed country.
            /// </summary>
            /// <param name="countryName">Name of the country.</param>
            /// <param name="shouldLocalize">if set to <c>true</c> [should localize].</param>
            /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
            public void SetEventRaisingDefinitionForCountry(string countryName, bool shouldLocalize)
            {
                if (string.IsNullOrEmpty(countryName))
                {
                    throw new ArgumentException("Country name is null or empty.", "countryName");
                }

                var countryValidator = new Synonor.Drademex.Standardize.Model.Validator.CountryValidator(_context);
                countryValidator.ValidateCountryExists(countryName);

                var configuration = LoadCountryConfiguration(countryName);
                configuration.IsEventLookupResourceLocalized = shouldLocalize;
                PersistConfiguration(configuration);
            }

            /// <summary>
            /// Determines whether specified token resource exist for global.
            /// </summary>
            /// <param name="tokenName">Name of the token.</param>
            /// <returns>
            ///   <c>true</c> if token resource exist for global; otherwise, <c>false</c>.
            /// </returns>
            /// <exception cref="System.ArgumentNullException">tokenName</exception>
            public bool IsTokenResourceExistForGlobal(string tokenName)
            {
                if (string.IsNullOrEmpty(tokenName))
                {
                    throw new ArgumentNullException("tokenName");
                }

                return _context.IsSpecializedGlobalLookupsExist(tokenName);
            }

            /// <summary>
            /// Determines whether specified token resource exist for country.
            /// </summary>
            /// <param name="countryName">The name of the country.</param>
            /// <param name="tokenName">Name of the token.</param>
            /// <returns>
            ///   <c>true</c> if token resource exist for country; otherwise, <c>false</c>.
            /// </returns>
            /// <exception cref="System.ArgumentNullException">
            /// countryName
            /// or
            /// tokenName
            /// </exception>
            public bool IsTokenResourceExistForCountry(string countryName, string tokenName)
            {
                if (string.IsNullOrEmpty(countryName))
                {
                    throw new ArgumentNullException("countryName");
                }

                if (string.IsNullOrEmpty(tokenName))
                {
                    throw new ArgumentNullException("tokenName");
                }

                return _context.IsSpecializedCountrylLookupsExist(countryName, tokenName);
            }

            /// <summary>
            /// Determines whether specified token resource exist for language.
            /// </summary>
            /// <param name="languageName">Name of the language.</param>
            /// <param name="tokenName">Name of the token.</param>
            /// <returns>
            ///   <c>true</c> if token resource exist for language; otherwise, <c>false</c>.
            /// </returns>
            /// <exception cref="System.ArgumentNullException">
            /// languageName
            /// or
            /// tokenName
            /// </exception>
            public bool IsTokenResourceExistForLanguage(string languageName, string tokenName)
            {
                if (string.IsNullOrEmpty(languageName))
                {
                    throw new ArgumentNullException("languageName");
                }

                if (string.IsNullOrEmpty(tokenName))
                {
                    throw new ArgumentNullException("tokenName");
                }

                return _context.IsSpecializedLanguageLookupsExist(languageName, tokenName);
            }

            /// <summary>
            /// Removes the token resource for global.
            /// </summary>
            /// <param name="tokenName">Name of the token.</param>
            /// <exception cref="System.ArgumentNullException">tokenName</exception>
            public void RemoveTokenResourceForGlobal(string tokenName)
            {
                if (string.IsNullOrEmpty(tokenName))
                {
                    throw new ArgumentNullException("tokenName");
                }

                IDictionary<string, IEnumerable<Synonor.Drademex.Standardize.Model.TokenLookup>> tokenLookups;
                try
                {
                    // A missing global token resource file surfaces as IOException; it is treated
                    // as nothing to clear and only logged.
                    tokenLookups = _provider.LoadTokenLookupsForGlobal();
                }
                catch (IOException)
                {
                    Log.Debug("Resource not cleared: Token resource file for global does not exist.");
                    return;
                }

                // An unknown token name is likewise logged and ignored rather than raised.
                if (!tokenLookups.ContainsKey(tokenName))
                {
                    Log.Debug(string.Format(CultureInfo.InvariantCulture, "Resource not cleared: Token name \"{0}\" not found in global token resource file.", tokenName));
                    return;
                }

                // The token is cleared to an empty lookup list, not removed, so its name stays in
                // the resource file.
                tokenLookups[tokenName] = new Synonor.Drademex.Standardize.Model.TokenLookup[0];

                using (var transaction = _provider.BeginTransaction())
                {
                    try
                    {
                        // The file is saved and committed first; the in-memory lookups are dropped
                        // only after the commit, so a failed save leaves memory matching the
                        // stored file.
                        _provider.SaveTokenLookupsForGlobal(tokenLookups);
                        transaction.Commit();
                        Log.Debug(string.Format(CultureInfo.InvariantCulture, "Token resource \"{0}\" for global is successfully cleared from the binary file.", tokenName));
                        // If this throws after the commit, the rollback runs on an already
                        // committed transaction and the exception is rethrown.
                        _context.RemoveSpecializedGlobalLookups(tokenName);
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
