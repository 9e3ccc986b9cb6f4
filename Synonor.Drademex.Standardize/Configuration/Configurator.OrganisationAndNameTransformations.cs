using System;
using System.Linq;
using Synonor.Drademex.Standardize.Dal;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Model.Validator.ModelValidator;

namespace Synonor.Drademex.Standardize.Configuration
{
    /// <summary>
    /// Configurator class for StandardizationConfig configuration.
    /// </summary>
    internal partial class Configurator
    {
        #region Name Property Methods

        /// <summary>
        /// Add Organisation Transformation Rule at Language Level.
        /// </summary>
        /// <param name="transformationRule">Transformation rule. Cannot be null.</param>
        /// <param name="languageName">Name of the language. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentNullException">When transformation rule is null.</exception>
        /// <exception cref="System.ArgumentException">When language name is null or empty.</exception>
        public void AddOrganisationTransformationForLanguage(Transformation transformationRule, string languageName)
        {
            // Argument checks run before any lookup, so a bad call fails without loading or
            // touching stored configuration.
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }
            if (String.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            // The rule is checked against the pattern contributors in effect for this language,
            // which can include ones inherited from country or global level, not just the ones
            // stored on the language itself.
            PatternDefinitionContainer patternDefinitionContainer = this.GetEffectivePatternDefinitionContainerForLanguage(languageName);
            PatternDefinition patternDefinition = patternDefinitionContainer.PatternDefinitions[Organisation];
            // Both validations run before the configuration is loaded and changed, so a rejected
            // rule never reaches the transaction below.
            this.ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList<String>());

            new OrganisationTransformationValidator(_context).Validate(transformationRule);

            // Everything from here changes the in-memory language configuration; the change lasts
            // only if the save below commits.
            LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);

            // The language is given its own organisation container first, with the new rule's key
            // handed in, so the add below goes to a container owned by this language and not to
            // the inherited one.
            languageConfiguration.LocalizedOrganisationTransformationContainer(new string[] { transformationRule.Key });

            languageConfiguration.AddOrganisationTransformationRule(transformationRule);

            // The save is the only step inside the transaction. On any failure the transaction is
            // rolled back and the original exception is rethrown with its stack trace, so callers
            // see the real error.
            using (var transaction = _provider.BeginTransaction())
            {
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
        }

        /// <summary>
        /// Update Organisation Transformation Rule at Global Level.
        /// </summary>
        /// <param name="transformationRule">Transformation rule. Cannot be null.</param>
        /// <exception cref="System.ArgumentNullException">When transformation rule is null.</exception>
        public void UpdateOrganisationTransformationForGlobal(Transformation transformationRule)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }

            // At global level the effective pattern definitions are the global ones, so no country
            // or language name is needed.
            PatternDefinitionContainer patternDefinitionContainer = this.GlobalEffectivePatternDefinitionContainer;
            PatternDefinition patternDefinition = patternDefinitionContainer.PatternDefinitions[Organisation];
            this.ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList<String>());
            new OrganisationTransformationValidator(_context).Validate(transformationRule);

            // A freshly loaded global configuration is changed and saved here, not the shared
            // GlobalConfiguration property that the remove methods use.
            GlobalConfiguration globalConfiguration = LoadGlobalConfiguration();

            globalConfiguration.UpdateOrganisationTransformationRule(transformationRule);

            using (var transaction = _provider.BeginTransaction())
            {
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
        }

        /// <summary>
        /// Update Organisation Transformation Rule at Country Level.
        /// </summary>
        /// <param name="transformationRule">Transformation rule. Cannot be null.</param>
        /// <param name="countryName">Name of the country. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentNullException">When transformation rule is null.</exception>
        /// <exception cref="System.ArgumentException">When country name is null or empty.</exception>
        /// <remarks>If the transformation rule do not exist under the country level then it will create a new rule at country level.</remarks>
        public void UpdateOrganisationTransformationForCountry(Transformation transformationRule, string countryName)
        {
           
            // Updating at country level can also create the rule there: when the country has no
            // container yet, the inherited rules are copied in first and the update is applied to
            // that copy.
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }
            if (String.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            PatternDefinitionContainer patternDefinitionContainer = this.GetEffectivePatternDefinitionContainerForCountry(countryName);
            PatternDefinition patternDefinition = patternDefinitionContainer.PatternDefinitions[Organisation];
            this.ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList<String>());

            new OrganisationTransformationValidator(_context).Validate(transformationRule);

            CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);

            // A null container means the country still inherits its organisation rules. It must be
            // localized before the update, or there is nothing local to update.
            if (countryConfiguration.OrganisationTransformationContainer == null)
            {
                // Passing null localizes the container with nothing handed in for special
                // treatment.
                countryConfiguration.LocalizedOrganisationTransformationContainer(null);

                // The caller's rule carries the key of the inherited rule it was built from. After
                // localizing, the local copy is found by execution order and transform type, and
                // its key is used instead. If no local rule matches both, the key becomes null.
                transformationRule.Key = countryConfiguration.OrganisationTransformationContainer.Transformations.Values
                    .Where(e => e.ExecutionOrder == transformationRule.ExecutionOrder
                    && e.TransformType == transformationRule.TransformType)
                    .Select(e => e.Key).FirstOrDefault();
            }

            // When the country already had its own container, the caller's key is used unchanged,
            // so it must be a key from that local container.
            countryConfiguration.UpdateOrganisationTransformationRule(transformationRule);

            using (ITransaction transaction = _provider.BeginTransaction())
            {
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

        /// <summary>
        /// Update Organisation Transformation Rule at Language Level.
        /// </summary>
        /// <param name="transformationRule">Transformation rule. Cannot be null.</param>
        /// <param name="languageName">Name of the language. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentNullException">When transformation rule is null.</exception>
        /// <exception cref="System.ArgumentException">When language name is null or empty.</exception>
        /// <remarks>If the transformation rule do not exist under the language level then it will create a new rule at language level.</remarks>
        public void UpdateOrganisationTransformationForLanguage(Transformation transformationRule, string languageName)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }
            if (String.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            PatternDefinitionContainer patternDefinitionContainer = this.GetEffectivePatternDefinitionContainerForLanguage(languageName);
            PatternDefinition patternDefinition = patternDefinitionContainer.PatternDefinitions[Organisation];
            this.ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList<String>());
            new OrganisationTransformationValidator(_context).Validate(transformationRule);

            LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);

            // The same localize-then-rekey step as at country level: only when the language has no
            // container of its own is the inherited set copied and the key remapped.
            if (languageConfiguration.OrganisationTransformationContainer == null)
            {
                languageConfiguration.LocalizedOrganisationTransformationContainer(null);

                // The match uses execution order plus transform type. With two local rules sharing
                // both, the first one enumerated wins.
                transformationRule.Key = languageConfiguration.OrganisationTransformationContainer.Transformations.Values
                    .Where(e => e.ExecutionOrder == transformationRule.ExecutionOrder
                    && e.TransformType == transformationRule.TransformType)
                    .Select(e => e.Key).FirstOrDefault();
            }

            languageConfiguration.UpdateOrganisationTransformationRule(transformationRule);

            using (var transaction = _provider.BeginTransaction())
            {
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
        }

        /// <summary>
        /// Removes Organisation Transformation Rule at Global Level.
        /// </summary>
        /// <param name="guid">The GUID. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentException">When GUID is null or empty.</exception>
        public void RemoveOrganisationTransformationForGlobal(string guid)
        {
          
            // This method has no validation step, because removing a rule cannot add a pattern
            // that breaks the contributor rules.
            if (String.IsNullOrEmpty(guid))
            {
                throw new ArgumentException("GUID is null or empty.", "guid");
            }

            // The shared GlobalConfiguration property is changed directly and then saved. If the
            // save fails, the rollback undoes the store but not this in-memory removal.
            GlobalConfiguration.RemoveOrganisationTransformationRule(guid);

            using (ITransaction transaction = _provider.BeginTransaction())
            {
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
        }

        /// <summary>
        /// Removes Organisation Transformation Rule at Country Level.
        /// </summary>
        /// <param name="guid">The GUID. Cannot be null nor empty.</param>
        /// <param name="countryName">Name of the country. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentException">When country name or GUID is null or empty.</exception>
        public void RemoveOrganisationTransformationForCountry(String countryName, string guid)
        {
           
            // The GUID is checked before the country name, so a call with both empty reports the
            // GUID.
            if (String.IsNullOrEmpty(guid))
            {
                throw new ArgumentException("GUID is null or empty.", "guid");
            }
            if (String.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);

            // If the country still inherits, there is no local rule to remove. The container is
            // localized with the GUID handed in instead of making a separate remove call.
            if (countryConfiguration.OrganisationTransformationContainer == null)
            {
                countryConfiguration.LocalizedOrganisationTransformationContainer(new string[] { guid });
            }
            else
            {
                // Only a country that already owns a container gets a direct removal by GUID.
                countryConfiguration.RemoveOrganisationTransformationRule(guid);
            }

            using (ITransaction transaction = _provider.BeginTransaction())
            {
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

        /// <summary>
        /// Removes Organisation Transformation Rule at Language Level.
        /// </summary>
        /// <param name="guid">The GUID. Cannot be null nor empty.</param>
        /// <param name="languageName">Name of the language. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentException">When language name or GUID is null or empty.</exception>
        public void RemoveOrganisationTransformationForLanguage(string languageName, string guid)
        {
           
            if (String.IsNullOrEmpty(guid))
            {
                throw new ArgumentException("GUID is null or empty.", "guid");
            }
            if (String.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);

            // The same two paths as at country level: localize with the GUID when the language
            // still inherits, otherwise remove from its own container.
            if (languageConfiguration.OrganisationTransformationContainer == null)
            {
                languageConfiguration.LocalizedOrganisationTransformationContainer(new string[] { guid });
            }
            else
            {
                languageConfiguration.RemoveOrganisationTransformationRule(guid);
            }

            using (ITransaction transaction = _provider.BeginTransaction())
            {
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
        }

        /// <summary>
        /// Reverts Organisation Transformation Rule at Country Level.
        /// </summary>
        /// <param name="countryName">Name of the country. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentException">When country name is null or empty.</exception>
        public void RevertOrganisationTransformationForCountry(string countryName)
        {
           
            if (String.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            // Reverting drops the country's own organisation rules so it inherits again. There is
            // nothing to validate and no rule argument.
            CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);

            // Only the organisation container is reverted here. Name rules at this level stay as
            // they are.
            countryConfiguration.RevertOrganisationTransformationContainer();

            using (ITransaction transaction = _provider.BeginTransaction())
            {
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

        /// <summary>
        /// Reverts Organisation Transformation Rule at Language Level.
        /// </summary>
        /// <param name="languageName">Name of the language. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentException">When language name is null or empty.</exception>
        public void RevertOrganisationTransformationForLanguage(string languageName)
        {
           
            if (String.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            // The same as the country revert: the language goes back to inherited organisation
            // rules when the save commits.
            LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);

            languageConfiguration.RevertOrganisationTransformationContainer();

            using (ITransaction transaction = _provider.BeginTransaction())
            {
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
        }

        /// <summary>
        /// Swaps Organisation Transformation Rules at Global Level.
        /// </summary>
        /// <param name="transformationRule">Transformation rule. Cannot be null.</param>
        /// <param name="withPrevious">A value indicating the rule should be swap with previous rule (true) or next (false).</param>
        /// <exception cref="System.ArgumentNullException">When transformation rule is null.</exception>
        public void SwapOrganisationTransformationForGlobal(Transformation transformationRule, bool withPrevious)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }

            // No bounds check is done here for the global swap. Handling the first or last rule is
            // left to the global configuration's swap.
            GlobalConfiguration globalConfiguration = LoadGlobalConfiguration();

            globalConfiguration.SwapOrganisationTransformationRule(transformationRule, withPrevious);

            using (ITransaction transaction = _provider.BeginTransaction())
            {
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
        }

        /// <summary>
        /// Swaps Organisation Transformation Rules at Country Level.
        /// </summary>
        /// <param name="transformationRule">Transformation rule. Cannot be null.</param>
        /// <param name="withPrevious">A value indicating the rule should be swap with previous rule (true) or next (false).</param>
        /// <param name="countryName">Name of the country. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentNullException">When transformation rule is null.</exception>
        /// <exception cref="System.ArgumentException">When country name is null or empty.</exception>
        /// <remarks>If the transformation rule do not exist under the country level then it will create a new rule at country level.</remarks>
        public void SwapOrganisationTransformationForCountry(Transformation transformationRule, bool withPrevious, string countryName)
        {
            
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }
            if (String.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            // Execution orders are treated as 1-based here. A rule at order 1 has no previous
            // rule, so the call returns quietly and saves nothing.
            if (withPrevious)
            {
                // reject if first after location
                if (transformationRule.ExecutionOrder <= 1)
                {
                    return;
                }
            }
            else
            {
                // The bound is taken from the effective container because the country may not have
                // its own container yet.
                TransformationContainer transformationContainer = GetEffectiveOrganisationTransformationContainerForCountry(countryName);

                // reject if last before location
                if (transformationRule.ExecutionOrder >= transformationContainer.Transformations.Count)
                {
                    return;
                }
            }

            // The country is loaded only after the bounds check, so a swap at either end never
            // localizes or saves anything.
            CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);
            // Swapping inherited rules first gives the country its own copy, then remaps the key
            // as the update does, so the swap applies to the local copy.
            if (countryConfiguration.OrganisationTransformationContainer == null)
            {
                countryConfiguration.LocalizedOrganisationTransformationContainer(null);

                transformationRule.Key = countryConfiguration.OrganisationTransformationContainer.Transformations.Values
                    .Where(e => e.ExecutionOrder == transformationRule.ExecutionOrder
                    && e.TransformType == transformationRule.TransformType)
                    .Select(e => e.Key).FirstOrDefault();
            }

            // When the country already had a container, the caller's key is used unchanged.
            countryConfiguration.SwapOrganisationTransformationRule(transformationRule, withPrevious);

            using (ITransaction transaction = _provider.BeginTransaction())
            {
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

        /// <summary>
        /// Swaps Organisation Transformation Rules at Language Level.
        /// </summary>
        /// <param name="transformationRule">Transformation rule. Cannot be null.</param>
        /// <param name="withPrevious">A value indicating the rule should be swap with previous rule (true) or next (false).</param>
        /// <param name="languageName">Name of the language. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentNullException">When transformation rule is null.</exception>
        /// <exception cref="System.ArgumentException">When language name is null or empty.</exception>
        /// <remarks>If the transformation rule do not exist under the language level then it will create a new rule at language level.</remarks>
        public void SwapOrganisationTransformationForLanguage(Transformation transformationRule, bool withPrevious, string languageName)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }
            if (String.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            // The same bounds rule as at country level: order 1 cannot move up, and an order at or
            // past the effective count cannot move down. Both cases return without saving.
            if (withPrevious)
            {
                // reject if first after location
                if (transformationRule.ExecutionOrder <= 1)
                {
                    return;
                }
            }
            else
            {
                // The effective language container gives the count even when the language still
                // inherits everything.
                TransformationContainer transformationContainer = GetEffectiveOrganisationTransformationContainerForLanguage(languageName);

                // reject if last before location
                if (transformationRule.ExecutionOrder >= transformationContainer.Transformations.Count)
                {
                    return;
                }
            }

            LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);
            if (languageConfiguration.OrganisationTransformationContainer == null)
            {
                languageConfiguration.LocalizedOrganisationTransformationContainer(null);

                transformationRule.Key = languageConfiguration.OrganisationTransformationContainer.Transformations.Values
                    .Where(e => e.ExecutionOrder == transformationRule.ExecutionOrder
                    && e.TransformType == transformationRule.TransformType)
                    .Select(e => e.Key).FirstOrDefault();
            }

            languageConfiguration.SwapOrganisationTransformationRule(transformationRule, withPrevious);

            using (ITransaction transaction = _provider.BeginTransaction())
            {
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
        }


        #endregion Name Property Methods

        #region Transformation Methods

        /// <summary>
        /// Gets effective name transformation container for country.
        /// </summary>
        /// <param name="countryName">Name of the country.</param>
        /// <returns>Transformation container containing all name transformation rules.</returns>
        public TransformationContainer GetEffectiveNameTransformationContainerForCountry(string countryName)
        {
            // The effective configuration merges this country's own rules with inherited ones, so
            // the result can be non-empty even when the country owns no container.
            EffectiveConfiguration effectiveConfiguration = new EffectiveConfiguration(this.LoadCountryConfiguration(countryName));
            return effectiveConfiguration.NameTransformationContainer;
        }
        /// <summary>
        /// The language version of the method above; there is no argument check, so a null or empty
        /// name goes straight to the loader.
        /// </summary>
        public TransformationContainer GetEffectiveNameTransformationContainerForLanguage(string languageName)
        {
            EffectiveConfiguration effectiveConfiguration = new EffectiveConfiguration(this.LoadLanguageConfiguration(languageName));
            return effectiveConfiguration.NameTransformationContainer;
        }

        /// <summary>
        /// Add Name Transformation Rule at Global Level.
        /// </summary>
        /// <param name="transformationRule">Transformation rule. Cannot be null.</param>
        /// <exception cref="System.ArgumentNullException">When transformation rule is null.</exception>
        public void AddNameTransformationForGlobal(Transformation transformationRule)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }

            // The name validations mirror the organisation ones but use the Name pattern
            // definition and NameTransformationValidator.
            PatternDefinitionContainer patternDefinitionContainer = this.GlobalEffectivePatternDefinitionContainer;
            PatternDefinition patternDefinition = patternDefinitionContainer.PatternDefinitions[Name];
            this.ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList<String>());

            new NameTransformationValidator(_context).Validate(transformationRule);

      

            // This adds to the shared GlobalConfiguration property, while update and swap load
            // their own copy. PersistConfiguration does the saving here instead of an inline
            // transaction.
            GlobalConfiguration.AddNameTransformationRule(transformationRule);
            PersistConfiguration(GlobalConfiguration);
        }

        /// <summary>
        /// Add Name Transformation Rule at Country Level.
        /// </summary>
        /// <param name="transformationRule">Transformation rule. Cannot be null.</param>
        /// <param name="countryName">Name of the country. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentNullException">When transformation rule is null.</exception>
        /// <exception cref="System.ArgumentException">When country name is null or empty.</exception>
        public void AddNameTransformationForCountry(Transformation transformationRule, string countryName)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }
            if (String.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            PatternDefinitionContainer patternDefinitionContainer = this.GetEffectivePatternDefinitionContainerForCountry(countryName);
            PatternDefinition patternDefinition = patternDefinitionContainer.PatternDefinitions[Name];
            this.ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList<String>());

            new NameTransformationValidator(_context).Validate(transformationRule);
      

            // Name transformation and name manipulation containers are always localized together
            // here, so a level never owns one while inheriting the other.
            CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);
            // The new rule's key is handed to the transformation localization; the manipulation
            // container is localized with nothing handed in.
            countryConfiguration.LocalizeNameTransformationContainer(new string[] { transformationRule.Key });
            countryConfiguration.LocalizeNameManipulationContainer(null);
            // The add runs only after both containers are local, so the rule lands at this level.
            countryConfiguration.AddNameTransformationRule(transformationRule);
            PersistConfiguration(countryConfiguration);
        }

        /// <summary>
        /// Add Name Transformation Rule at Language Level.
        /// </summary>
        /// <param name="transformationRule">Transformation rule. Cannot be null.</param>
        /// <param name="languageName">Name of the language. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentNullException">When transformation rule is null.</exception>
        /// <exception cref="System.ArgumentException">When language name is null or empty.</exception>
        public void AddNameTransformationForLanguage(Transformation transformationRule, string languageName)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }
            if (String.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            PatternDefinitionContainer patternDefinitionContainer = this.GetEffectivePatternDefinitionContainerForLanguage(languageName);
            PatternDefinition patternDefinition = patternDefinitionContainer.PatternDefinitions[Name];
            this.ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList<String>());

            new NameTransformationValidator(_context).Validate(transformationRule);
   

            LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);
            // As at country level, both name containers become local before the add, keeping
            // transformation and manipulation owned by the same level.
            languageConfiguration.LocalizeNameTransformationContainer(new string[] { transformationRule.Key });
            languageConfiguration.LocalizeNameManipulationContainer(null);
            languageConfiguration.AddNameTransformationRule(transformationRule);
            PersistConfiguration(languageConfiguration);
        }

        /// <summary>
        /// Update Name Transformation Rule at Global Level.
        /// </summary>
        /// <param name="transformationRule">Transformation rule. Cannot be null.</param>
        /// <exception cref="System.ArgumentNullException">When transformation rule is null.</exception>
        public void UpdateNameTransformationForGlobal(Transformation transformationRule)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }

            PatternDefinitionContainer patternDefinitionContainer = this.GlobalEffectivePatternDefinitionContainer;
            PatternDefinition patternDefinition = patternDefinitionContainer.PatternDefinitions[Name];
            this.ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList<String>());

            new NameTransformationValidator(_context).Validate(transformationRule);
        

            // Global update works on a freshly loaded configuration, not the shared property used
            // by add and remove.
            GlobalConfiguration globalConfiguration = LoadGlobalConfiguration();
            globalConfiguration.UpdateNameTransformationRule(transformationRule);
            PersistConfiguration(globalConfiguration);
        }

        /// <summary>
        /// Update Name Transformation Rule at Country Level.
        /// </summary>
        /// <param name="transformationRule">Transformation rule. Cannot be null.</param>
        /// <param name="countryName">Name of the country. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentNullException">When transformation rule is null.</exception>
        /// <exception cref="System.ArgumentException">When country name is null or empty.</exception>
        /// <remarks>If the transformation rule do not exist under the country level then it will create a new rule at country level.</remarks>
        public void UpdateNameTransformationForCountry(Transformation transformationRule, string countryName)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }
            if (String.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            PatternDefinitionContainer patternDefinitionContainer = this.GetEffectivePatternDefinitionContainerForCountry(countryName);
            PatternDefinition patternDefinition = patternDefinitionContainer.PatternDefinitions[Name];
            this.ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList<String>());

            new NameTransformationValidator(_context).Validate(transformationRule);
  

            // Unlike the organisation update, both name containers are localized here
            // unconditionally, not only when they are null.
            CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);
            countryConfiguration.LocalizeNameManipulationContainer(null);
            countryConfiguration.LocalizeNameTransformationContainer(null);

            // The key is remapped on every call. A caller's key is replaced by the key of the
            // local rule with the same execution order and transform type, or by null when none
            // matches, even if the country already owned its rules.
            transformationRule.Key = countryConfiguration.NameTransformationContainer.Transformations.Values
                .Where(e => e.ExecutionOrder == transformationRule.ExecutionOrder
                && e.TransformType == transformationRule.TransformType)
                .Select(e => e.Key).FirstOrDefault();
            // The update then relies on the remapped key, so a rule whose order or type has no
            // local match goes in with a null key.
            countryConfiguration.UpdateNameTransformationRule(transformationRule);
            PersistConfiguration(countryConfiguration);
        }

        /// <summary>
        /// Update Name Transformation Rule at Language Level.
        /// </summary>
        /// <param name="transformationRule">Transformation rule. Cannot be null.</param>
        /// <param name="languageName">Name of the language. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentNullException">When transformation rule is null.</exception>
        /// <exception cref="System.ArgumentException">When language name is null or empty.</exception>
        /// <remarks>If the transformation rule do not exist under the language level then it will create a new rule at language level.</remarks>
        public void UpdateNameTransformationForLanguage(Transformation transformationRule, string languageName)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }
            if (String.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            PatternDefinitionContainer patternDefinitionContainer = this.GetEffectivePatternDefinitionContainerForLanguage(languageName);
            PatternDefinition patternDefinition = patternDefinitionContainer.PatternDefinitions[Name];
            this.ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList<String>());

            new NameTransformationValidator(_context).Validate(transformationRule);
       

            LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);
            // Both name containers are localized first, then the key is remapped by execution
            // order and transform type, as at country level.
            languageConfiguration.LocalizeNameManipulationContainer(null);
            languageConfiguration.LocalizeNameTransformationContainer(null);

            transformationRule.Key = languageConfiguration.NameTransformationContainer.Transformations.Values
                .Where(e => e.ExecutionOrder == transformationRule.ExecutionOrder
                && e.TransformType == transformationRule.TransformType)
                .Select(e => e.Key).FirstOrDefault();
            languageConfiguration.UpdateNameTransformationRule(transformationRule);
            PersistConfiguration(languageConfiguration);
        }

        /// <summary>
        /// Removes Name Transformation Rule at Global Level.
        /// </summary>
        /// <param name="guid">The GUID. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentException">When GUID is null or empty.</exception>
        public void RemoveNameTransformationForGlobal(string guid)
        {
         
            if (String.IsNullOrEmpty(guid))
            {
                throw new ArgumentException("GUID is null or empty.", "guid");
            }

            // The shared global configuration is changed in memory before persisting; a failed
            // save leaves this in-memory change in place.
            GlobalConfiguration.RemoveNameTransformationRule(guid);
            PersistConfiguration(GlobalConfiguration);
        }

        /// <summary>
        /// Removes Name Transformation Rule at Country Level.
        /// </summary>
        /// <param name="guid">The GUID. Cannot be null nor empty.</param>
        /// <param name="countryName">Name of the country. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentException">When country name or GUID is null or empty.</exception>
        public void RemoveNameTransformationForCountry(string countryName, string guid)
        {
           
            if (String.IsNullOrEmpty(guid))
            {
                throw new ArgumentException("GUID is null or empty.", "guid");
            }
            if (String.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);
            // Only the transformation container decides the branch. When the country still
            // inherits, both name containers are localized, with the GUID handed only to the
            // transformation one.
            if (countryConfiguration.NameTransformationContainer == null)
            {
                countryConfiguration.LocalizeNameTransformationContainer(new string[] { guid });
                countryConfiguration.LocalizeNameManipulationContainer(null);
            }
            else
            {
                // When the country owns its transformation container, only the rule is removed and
                // the manipulation container is left untouched.
                countryConfiguration.RemoveNameTransformationRule(guid);
            }
            PersistConfiguration(countryConfiguration);
        }

        /// <summary>
        /// Removes Name Transformation Rule at Language Level.
        /// </summary>
        /// <param name="guid">The GUID. Cannot be null nor empty.</param>
        /// <param name="languageName">Name of the language. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentException">When language name or GUID is null or empty.</exception>
        public void RemoveNameTransformationForLanguage(string languageName, string guid)
        {
          
            if (String.IsNullOrEmpty(guid))
            {
                throw new ArgumentException("GUID is null or empty.", "guid");
            }
            if (String.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);
            // The same branch as the country remove: the language either localizes both name
            // containers with the GUID handed in, or removes the rule from its own container.
            if (languageConfiguration.NameTransformationContainer == null)
            {
                languageConfiguration.LocalizeNameTransformationContainer(new string[] { guid });
                languageConfiguration.LocalizeNameManipulationContainer(null);
            }
            else
            {
                languageConfiguration.RemoveNameTransformationRule(guid);
            }
            PersistConfiguration(languageConfiguration);
        }

        /// <summary>
        /// Reverts Name Transformation Rule at Country Level.
        /// </summary>
        /// <param name="countryName">Name of the country. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentException">When country name is null or empty.</exception>
        public void RevertNameTransformationForCountry(string countryName)
        {
            if (String.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            // Reverting both containers together keeps name transformation and name manipulation
            // coming from the same level.
            CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);
            countryConfiguration.RevertNameTransformationContainer();
            countryConfiguration.RevertNameManipulationContainer();
            PersistConfiguration(countryConfiguration);
        }

        /// <summary>
        /// Reverts Name Transformation Rule at Language Level.
        /// </summary>
        /// <param name="languageName">Name of the language. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentException">When language name is null or empty.</exception>
        public void RevertNameTransformationForLanguage(string languageName)
        {
            if (String.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            // As at country level, both name containers revert so the language inherits them
            // together again.
            LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);
            languageConfiguration.RevertNameTransformationContainer();
            languageConfiguration.RevertNameManipulationContainer();
            PersistConfiguration(languageConfiguration);
        }

        /// <summary>
        /// Swaps Name Transformation Rules at Global Level.
        /// </summary>
        /// <param name="transformationRule">Transformation rule. Cannot be null.</param>
        /// <param name="withPrevious">A value indicating the rule should be swap with previous rule (true) or next (false).</param>
        /// <exception cref="System.ArgumentNullException">When transformation rule is null.</exception>
        public void SwapNameTransformationForGlobal(Transformation transformationRule, bool withPrevious)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }
           
            // As with the organisation global swap, no bounds check is done before the swap here.
            GlobalConfiguration globalConfiguration = LoadGlobalConfiguration();

            globalConfiguration.SwapNameTransformationRule(transformationRule, withPrevious);
            PersistConfiguration(globalConfiguration);
        }

        /// <summary>
        /// Swaps Name Transformation Rules at Country Level.
        /// </summary>
        /// <param name="transformationRule">Transformation rule. Cannot be null.</param>
        /// <param name="withPrevious">A value indicating the rule should be swap with previous rule (true) or next (false).</param>
        /// <param name="countryName">Name of the country. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentNullException">When transformation rule is null.</exception>
        /// <exception cref="System.ArgumentException">When country name is null or empty.</exception>
        /// <remarks>If the transformation rule do not exist under the country level then it will create a new rule at country level.</remarks>
        public void SwapNameTransformationForCountry(Transformation transformationRule, bool withPrevious, string countryName)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }
            if (String.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            // The swap check uses the effective container, so it works whether or not the country
            // owns its name rules yet.
            TransformationContainer transformationContainer = GetEffectiveNameTransformationContainerForCountry(countryName);

            // When CheckIsSwapRequired says no swap is needed, the call returns before loading,
            // localizing or saving anything.
            if (!CheckIsSwapRequired(transformationRule, withPrevious, transformationContainer))
            {
                return;
            }

            CountryConfiguration countryConfiguration = LoadCountryConfiguration(countryName);
            // Both name containers are localized unconditionally before the swap, and the key is
            // then remapped to the local copy by execution order and transform type.
            countryConfiguration.LocalizeNameTransformationContainer(null);
            countryConfiguration.LocalizeNameManipulationContainer(null);

            transformationRule.Key = countryConfiguration.NameTransformationContainer.Transformations.Values
               .Where(e => e.ExecutionOrder == transformationRule.ExecutionOrder
               && e.TransformType == transformationRule.TransformType)
               .Select(e => e.Key).FirstOrDefault();
            countryConfiguration.SwapNameTransformationRule(transformationRule, withPrevious);
            PersistConfiguration(countryConfiguration);
        }

        /// <summary>
        /// Swaps Name Transformation Rules at Language Level.
        /// </summary>
        /// <param name="transformationRule">Transformation rule. Cannot be null.</param>
        /// <param name="withPrevious">A value indicating the rule should be swap with previous rule (true) or next (false).</param>
        /// <param name="languageName">Name of the language. Cannot be null nor empty.</param>
        /// <exception cref="System.ArgumentNullException">When transformation rule is null.</exception>
        /// <exception cref="System.ArgumentException">When language name is null or empty.</exception>
        /// <remarks>If the transformation rule do not exist under the language level then it will create a new rule at language level.</remarks>
        public void SwapNameTransformationForLanguage(Transformation transformationRule, bool withPrevious, string languageName)
        {
            if (transformationRule == null)
            {
                throw new ArgumentNullException("transformationRule");
            }
            if (String.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            // The language swap follows the country one: check against the effective rules, then
            // localize both name containers, remap the key and swap.
            TransformationContainer transformationContainer = GetEffectiveNameTransformationContainerForLanguage(languageName);

            if (!CheckIsSwapRequired(transformationRule, withPrevious, transformationContainer))
            {
                return;
            }

            LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);
            languageConfiguration.LocalizeNameTransformationContainer(null);
            languageConfiguration.LocalizeNameManipulationContainer(null);

            transformationRule.Key = languageConfiguration.NameTransformationContainer.Transformations.Values
                .Where(e => e.ExecutionOrder == transformationRule.ExecutionOrder
                && e.TransformType == transformationRule.TransformType)
                .Select(e => e.Key).FirstOrDefault();
            languageConfiguration.SwapNameTransformationRule(transformationRule, withPrevious);
            PersistConfiguration(languageConfiguration);
        }
        #endregion Transformation Methods

        #region Manipulation

        /// <summary>
        /// Gets effective name manipulation container for the specified country name.
        /// </summary>
        /// <param name="countryName">Name of the country.</param>
        /// <returns>The effective name manipulation container for the specified country name.</returns>
        public ManipulationContainer GetEffectiveNameManipulationContainerForCountry(string countryName)
        {
            // Whitespace-only names are rejected too, and every rejection is reported as
            // ArgumentNullException, not ArgumentException as in the change methods.
            if (string.IsNullOrWhiteSpace(countryName))
            {
                throw new ArgumentNullException("countryName");
            }

            // The returned container merges inherited and local manipulation rules for the
            // country.
            var effectiveConfig = new EffectiveConfiguration(LoadCountryConfiguration(countryName));
            return effectiveConfig.NameManipulationContainer;
        }

        /// <summary>
        /// Gets effective name manipulation container for the specified language name.
        /// </summary>
        /// <param name="languageName">Name of the language.</param>
        /// <returns>The effective name manipulation container for the specified language name.</returns>
        public ManipulationContainer GetEffectiveNameManipulationContainerForLanguage(string languageName)
        {
            // The same rule as for countries: null, empty or whitespace names throw
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(languageName))
            {
                throw new ArgumentNullException("languageName");
            }

            var effectiveConfig = new EffectiveConfiguration(LoadLanguageConfiguration(languageName));
            return effectiveConfig.NameManipulationContainer;
        }

        #endregion
    }
}
