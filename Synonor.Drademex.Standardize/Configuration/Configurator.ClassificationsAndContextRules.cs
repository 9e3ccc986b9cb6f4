using Synonor.Drademex.Standardize.Dal;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Model.Validator;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Synonor.Drademex.Standardize.Configuration
{
    /// <summary>
    /// Configurator that provide interfaces for reading and updating different configurations.
    /// </summary>
    internal partial class Configurator
    {
        /// <summary>
        /// Updates the line classification for the given language.
        /// </summary>
        /// <param name="lineClassification">The line classification.</param>
        /// <param name="languageName">Name of the language.</param>
        /// <exception cref="System.ArgumentNullException">lineClassification - lineClassification</exception>
        /// <exception cref="System.ArgumentException">Language name is null or empty. - languageName</exception>
        public void UpdateLineClassificationForLanguage(LineClassification lineClassification, string languageName)
        {
            if (lineClassification == null)
            {
                throw new ArgumentNullException("lineClassification");
            }

            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            // The model is validated before the language's existence is checked. An invalid model
            // fails first even for an unknown language.
            new LineClassificationValidator(_context).Validate(lineClassification);

            LanguageValidator languageValidator = new LanguageValidator(_context);

            languageValidator.ValidateLanguageExists(languageName);

            LanguageConfiguration configuration = LoadLanguageConfiguration(languageName);

            // Changes are applied to the loaded configuration in memory. Nothing is persisted
            // until SaveLanguageConfiguration runs inside the transaction.
            configuration.UpdateLineClassification(lineClassification);

            using (ITransaction transaction = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveLanguageConfiguration(configuration);

                    transaction.Commit();
                }
                catch
                {
                    // Rolls back the store's transaction, then rethrows with "throw;" so the
                    // original exception and stack trace reach the caller.
                    transaction.Rollback();

                    // A bare throw keeps the original stack trace. "throw ex" would reset it.
                    throw;
                }
            }
        }

        /// <summary>
        /// Gets the dictionary that stores a collection of line classification using the key as the name.
        /// It uses the global configuration as default value if a key doesn't exist in the country configuration.
        /// </summary>
        /// <param name="countryName">Name of the country.</param>
        public ReadOnlyDictionary<string, LineClassification> GetEffectiveLineClassificationForCountry(string countryName)
        {
            CountryConfiguration configuration = LoadCountryConfiguration(countryName);

            // Per the summary, keys missing at country level fall back to the global
            // configuration. The result is read-only.
            EffectiveConfiguration effective = new EffectiveConfiguration(configuration);

            return effective.LineClassifications;
        }

        /// <summary>
        /// Gets the dictionary that stores a collection of line classification using the key as the name.
        /// It uses the global configuration as default value if a key doesn't exist in the language configuration.
        /// </summary>
        /// <param name="languageName">Name of the language.</param>
        public ReadOnlyDictionary<string, LineClassification> GetEffectiveLineClassificationForLanguage(string languageName)
        {
            LanguageConfiguration configuration = LoadLanguageConfiguration(languageName);

            // Keys missing at language level fall back to the global configuration.
            EffectiveConfiguration effective = new EffectiveConfiguration(configuration);

            return effective.LineClassifications;
        }

        /// <summary>
        /// Adds the user knowledge definition model
        /// </summary>
        /// <param name="model">The user knowledge definition model.</param>
        /// <exception cref="System.ArgumentNullException">model</exception>
        public void AddUserKnowledgeDefinition(UserKnowledgeDefinition model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            Model.Validator.ModelValidator.UserKnowledgeDefinitionValidator validator = new Model.Validator.ModelValidator.UserKnowledgeDefinitionValidator(_context);

            validator.Validate(model);

            validator.ValidateCreate(model);

            // A new GUID always overwrites any key the caller supplied, so the returned model
            // carries the stored key. ValidateCreate runs before this point and therefore sees the
            // caller's key.
            model.Key = Guid.NewGuid().ToString();

            // The definition is added to the in-memory context before the transaction starts. The
            // whole UserKnowledge collection is then saved, not just this entry.
            _context.UserKnowledge.AddUserKnowledgeDefinition(model);

            using (ITransaction transaction = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveUserKnowledge(_context.UserKnowledge);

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
        /// Updates the user knowledge definition model.
        /// </summary>
        /// <param name="userKnowledgeDefinition">The user knowledge definition.</param>
        /// <exception cref="System.ArgumentNullException">userKnowledgeDefinition</exception>
        /// <exception cref="Synonor.Drademex.Standardize.Dal.DalException">User knowledge definition does not exists.</exception>
        public void UpdateUserKnowledge(UserKnowledgeDefinition userKnowledgeDefinition)
        {
            if (userKnowledgeDefinition == null)
            {
                throw new ArgumentNullException("userKnowledgeDefinition");
            }

            Model.Validator.ModelValidator.UserKnowledgeDefinitionValidator validator = new Model.Validator.ModelValidator.UserKnowledgeDefinitionValidator(_context);

            validator.Validate(userKnowledgeDefinition);

            validator.ValidateUpdate(userKnowledgeDefinition);

            // The key must already exist in the loaded context. Validation runs first, so a
            // missing key only surfaces as DalException after the model is valid.
            if (!_context.UserKnowledge.UserKnowledgeDefinitions.ContainsKey(userKnowledgeDefinition.Key))
            {
                throw new DalException("User knowledge definition does not exists: " + userKnowledgeDefinition.Key);
            }

            UserKnowledgeDefinition userKnowledge = _context.UserKnowledge.UserKnowledgeDefinitions[userKnowledgeDefinition.Key];

            // Only these four fields are copied onto the stored definition. Any other values on
            // the argument are ignored, and the stored instance is changed directly.
            userKnowledge.InfluenceTarget = userKnowledgeDefinition.InfluenceTarget;
            userKnowledge.InfluenceLevel = userKnowledgeDefinition.InfluenceLevel;
            userKnowledge.TargetLine = userKnowledgeDefinition.TargetLine;
            userKnowledge.Confidence = userKnowledgeDefinition.Confidence;

            using (ITransaction transaction = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveUserKnowledge(_context.UserKnowledge);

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
        /// Removes the user knowledge definition.
        /// </summary>
        /// <param name="key">  The key.</param>
        /// <exception cref="System.ArgumentNullException">key</exception>
        public void RemoveUserKnowledgeDefinition(string key)
        {
            // A key made only of whitespace is also rejected, and it reports ArgumentNullException
            // rather than ArgumentException.
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key");
            }

            // The definition is removed from the context before saving. The full UserKnowledge
            // collection is persisted afterwards.
            _context.UserKnowledge.RemoveUserKnowledgeDefinition(key);

            using (ITransaction transaction = _provider.BeginTransaction())
            {
                try
                {
                    _provider.SaveUserKnowledge(_context.UserKnowledge);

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
        /// Gets the dictionary that stores a collection of initial line context using the key as the name.
        /// It uses the global configuration as default value if a key doesn't exist in the language configuration.
        /// </summary>
        /// <param name="languageName">Name of the language.</param>
        public InitialLineContextContainer GetEffectiveInitialLineContextContainerForLanguage(string languageName)
        {
            LanguageConfiguration configuration = LoadLanguageConfiguration(languageName);

            EffectiveConfiguration effective = new EffectiveConfiguration(configuration);

            // Returns the merged container, with language entries first and global values as
            // defaults for missing keys.
            return effective.InitialLineContextContainer;
        }

        /// <summary>
        /// Gets the dictionary that stores a collection of initial line context using the key as the name.
        /// It uses the global configuration as default value if a key doesn't exist in the country configuration.
        /// </summary>
        /// <param name="countryName">Name of the country.</param>
        public InitialLineContextContainer GetEffectiveInitialLineContextContainerForCountry(string countryName)
        {
            CountryConfiguration configuration = LoadCountryConfiguration(countryName);

            EffectiveConfiguration effective = new EffectiveConfiguration(configuration);

            // Returns the merged container, with country entries first and global values as
            // defaults for missing keys.
            return effective.InitialLineContextContainer;
        }

        /// <summary>
        /// Adds the initial line context for the given country.
        /// </summary>
        /// <param name="initialLineContext">The initial line context.</param>
        /// <param name="countryName">Name of the country.</param>
        /// <exception cref="System.ArgumentNullException">initialLineContext - initialLineContext</exception>
        /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
        public void AddInitialLineContextForCountry(InitialLineContext initialLineContext, string countryName)
        {
            if (initialLineContext == null)
            {
                throw new ArgumentNullException("initialLineContext");
            }

            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            new Model.Validator.ModelValidator.InitialLineContextValidator(_context).Validate(initialLineContext);

            new CountryValidator(_context).ValidateCountryExists(countryName);

            CountryConfiguration configuration = LoadCountryConfiguration(countryName);

            // A country without its own container is localized first, so the add has a container
            // to go into.
            if (configuration.InitialLineContextContainer == null)
            {
                configuration.LocalizeInitializeLineContextContainer(null);
            }

            configuration.AddInitialLineContext(initialLineContext);

            using (ITransaction transaction = _provider.BeginTransaction())
            {
                _provider.SaveCountryConfiguration(configuration);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Adds the initial line context for the given language.
        /// </summary>
        /// <param name="initialLineContext">The initial line context.</param>
        /// <param name="languageName">Name of the language.</param>
        /// <exception cref="System.ArgumentNullException">initialLineContext - initialLineContext</exception>
        /// <exception cref="System.ArgumentException">Language name is null or empty. - languageName</exception>
        public void AddInitialLineContextForLanguage(InitialLineContext initialLineContext, string languageName)
        {
            if (initialLineContext == null)
            {
                throw new ArgumentNullException("initialLineContext");
            }

            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            new Model.Validator.ModelValidator.InitialLineContextValidator(_context).Validate(initialLineContext);

            new LanguageValidator(_context).ValidateLanguageExists(languageName);

            LanguageConfiguration configuration = LoadLanguageConfiguration(languageName);

            // A language without its own container is localized before the add.
            if (configuration.InitialLineContextContainer == null)
            {
                configuration.LocalizeInitializeLineContextContainer(null);
            }

            configuration.AddInitialLineContext(initialLineContext);

            using (ITransaction transaction = _provider.BeginTransaction())
            {
                _provider.SaveLanguageConfiguration(configuration);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Reverts the initial line context for the given country.
        /// </summary>
        /// <param name="countryName">Name of the country.</param>
        /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
        public void RevertInitialLineContextForCountry(string countryName)
        {
            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            CountryConfiguration configuration = LoadCountryConfiguration(countryName);

            // Reverting discards the country-level container so that effective reads fall back to
            // the global values. The result is still saved.
            configuration.RevertInitialLineContextContainer();

            using (ITransaction transaction = _provider.BeginTransaction())
            {
                _provider.SaveCountryConfiguration(configuration);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Reverts the initial line context for the given language.
        /// </summary>
        /// <param name="languageName">Name of the language.</param>
        /// <exception cref="System.ArgumentException">Language name is null or empty. - languageName</exception>
        public void RevertInitialLineContextForLanguage(string languageName)
        {
            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            LanguageConfiguration configuration = LoadLanguageConfiguration(languageName);

            // Reverting discards the language-level container, and the reverted state is saved.
            configuration.RevertInitialLineContextContainer();

            using (ITransaction transaction = _provider.BeginTransaction())
            {
                _provider.SaveLanguageConfiguration(configuration);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Updates the initial line context for the global configuration.
        /// </summary>
        /// <param name="initialLineContext">The initial line context.</param>
        /// <exception cref="System.ArgumentNullException">initialLineContext - initialLineContext</exception>
        public void UpdateInitialLineContextForGlobal(InitialLineContext initialLineContext)
        {
            if (initialLineContext == null)
            {
                throw new ArgumentNullException("initialLineContext");
            }

            new Model.Validator.ModelValidator.InitialLineContextValidator(_context).Validate(initialLineContext);

            // The global configuration is the fallback for every country and language. Changing it
            // affects every level that has not localized this entry.
            GlobalConfiguration configuration = LoadGlobalConfiguration();

            configuration.UpdateInitialLineContext(initialLineContext);

            using (ITransaction transaction = _provider.BeginTransaction())
            {
                _provider.SaveGlobalConfiguration(configuration);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Updates the initial line context for the given country.
        /// </summary>
        /// <param name="initialLineContext">The initial line context.</param>
        /// <param name="countryName">Name of the country.</param>
        /// <exception cref="System.ArgumentNullException">initialLineContext - initialLineContext</exception>
        public void UpdateInitialLineContextForCountry(InitialLineContext initialLineContext, string countryName)
        {
            if (initialLineContext == null)
            {
                throw new ArgumentNullException("initialLineContext");
            }

            // Unlike the add methods, existence of the country is validated only after the model
            // is valid.
            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            new Model.Validator.ModelValidator.InitialLineContextValidator(_context).Validate(initialLineContext);

            new CountryValidator(_context).ValidateCountryExists(countryName);

            CountryConfiguration configuration = LoadCountryConfiguration(countryName);

            // The key is only re-resolved on the first country-level change. After that, the
            // container exists and the caller's key is used as given.
            if (configuration.InitialLineContextContainer == null)
            {
                configuration.LocalizeInitializeLineContextContainer(null);

                // The caller's key is replaced with the key of the first entry in the newly
                // localized container that has the same Group. If no entry matches, FirstOrDefault
                // leaves Key null. This assumes InitialLineContextContainer is non-null once
                // LocalizeInitializeLineContextContainer has run.
                initialLineContext.Key = configuration.InitialLineContextContainer.InitialLineContexts.Values
                    .Where(e => e.Group == initialLineContext.Group).Select(e => e.Key).FirstOrDefault();
            }

            configuration.UpdateInitialLineContext(initialLineContext);

            using (ITransaction transaction = _provider.BeginTransaction())
            {
                _provider.SaveCountryConfiguration(configuration);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Updates the initial line context for the given language.
        /// </summary>
        /// <param name="initialLineContext">The initial line context.</param>
        /// <param name="languageName">Name of the language.</param>
        /// <exception cref="System.ArgumentNullException">initialLineContext - initialLineContext</exception>
        public void UpdateInitialLineContextForLanguage(InitialLineContext initialLineContext, string languageName)
        {
            if (initialLineContext == null)
            {
                throw new ArgumentNullException("initialLineContext");
            }

            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            new Model.Validator.ModelValidator.InitialLineContextValidator(_context).Validate(initialLineContext);

            new LanguageValidator(_context).ValidateLanguageExists(languageName);

            LanguageConfiguration configuration = LoadLanguageConfiguration(languageName);

            // The key lookup only happens when the language had no container of its own. Later
            // updates match on the caller's key.
            if (configuration.InitialLineContextContainer == null)
            {
                configuration.LocalizeInitializeLineContextContainer(null);

                // As for countries, the incoming key is swapped for the key of the first localized
                // entry in the same Group. It becomes null when no entry matches, and this relies
                // on the container being non-null after the localize call.
                initialLineContext.Key = configuration.InitialLineContextContainer.InitialLineContexts.Values
                    .Where(e => e.Group == initialLineContext.Group).Select(e => e.Key).FirstOrDefault();
            }

            configuration.UpdateInitialLineContext(initialLineContext);

            using (ITransaction transaction = _provider.BeginTransaction())
            {
                _provider.SaveLanguageConfiguration(configuration);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Adds the token context rule for the global configuration.
        /// </summary>
        /// <param name="tokenContextRuleSet">The token context rule set</param>
        /// <exception cref="System.ArgumentNullException">Token context rule set is null. - tokenContextRuleSet</exception>
        public void AddTokenContextRuleForGlobal(TokenContextRuleSet tokenContextRuleSet)
        {
            if (tokenContextRuleSet == null)
            {
                throw new ArgumentNullException("tokenContextRuleSet");
            }

            new Model.Validator.ModelValidator.TokenContextRuleSetValidator(_context).Validate(tokenContextRuleSet);

            // This uses the GlobalConfiguration member rather than LoadGlobalConfiguration(),
            // which the global update and remove methods use. The same object is then saved.
            GlobalConfiguration.AddTokenContextRuleSet(tokenContextRuleSet);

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
        /// Adds the token context rule for the given country.
        /// </summary>
        /// <param name="tokenContextRuleSet">The token context rule set</param>
        /// <param name="countryName">Name of the country.</param>
        /// <exception cref="System.ArgumentNullException">Token context rule set is null. - tokenContextRuleSet</exception>
        /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
        public void AddTokenContextRuleForCountry(TokenContextRuleSet tokenContextRuleSet, string countryName)
        {
            if (tokenContextRuleSet == null)
            {
                throw new ArgumentNullException("tokenContextRuleSet");
            }

            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            new Model.Validator.ModelValidator.TokenContextRuleSetValidator(_context).Validate(tokenContextRuleSet);

            new CountryValidator(_context).ValidateCountryExists(countryName);

            CountryConfiguration configuration = LoadCountryConfiguration(countryName);

            // For countries the container is localized on every add, not only when it is null. The
            // new rule set's key is passed as the single token context key, and null is passed for
            // derived influence keys.
            configuration.LocalizeTokenContextRuleContainer(new string[] { tokenContextRuleSet.Key }, null);

            configuration.AddTokenContextRuleSet(tokenContextRuleSet);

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

        /// <summary>
        /// Adds the token context rule.
        /// </summary>
        /// <param name="tokenContextRuleSet">The token context rule set.</param>
        /// <param name="languageName">Name of the language.</param>
        /// <exception cref="System.ArgumentNullException">tokenContextRuleSet - Token context rule set is null.</exception>
        /// <exception cref="System.ArgumentException">Language name is null or empty. - languageName</exception>
        public void AddTokenContextRuleForLanguage(TokenContextRuleSet tokenContextRuleSet, string languageName)
        {
            if (tokenContextRuleSet == null)
            {
                throw new ArgumentNullException("tokenContextRuleSet");
            }

            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            new Model.Validator.ModelValidator.TokenContextRuleSetValidator(_context).Validate(tokenContextRuleSet);

            new LanguageValidator(_context).ValidateLanguageExists(languageName);

            LanguageConfiguration configuration = LoadLanguageConfiguration(languageName);

            // For languages, localizing happens only when there is no container yet. An existing
            // container receives the rule set directly.
            if (configuration.TokenContextRuleContainer == null)
            {
                configuration.LocalizeTokenContextRuleContainer(new string[] { tokenContextRuleSet.Key }, null);
            }

            configuration.AddTokenContextRuleSet(tokenContextRuleSet);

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

        /// <summary>
        /// Updates the token context rule for the global configuration.
        /// </summary>
        /// <param name="tokenContextRuleSet">The token context rule set.</param>
        /// <exception cref="System.ArgumentNullException">Token context rule set is null. - tokenContextRuleSet</exception>
        public void UpdateTokenContextRuleForGlobal(TokenContextRuleSet tokenContextRuleSet)
        {
            if (tokenContextRuleSet == null)
            {
                throw new ArgumentNullException("tokenContextRuleSet");
            }

            new Model.Validator.ModelValidator.TokenContextRuleSetValidator(_context).Validate(tokenContextRuleSet);

            // Loads a fresh global configuration and saves that same instance.
            GlobalConfiguration globalConfiguration = LoadGlobalConfiguration();

            globalConfiguration.UpdateTokenContextRuleSet(tokenContextRuleSet);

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
        /// Updates the token context rule for the given country.
        /// </summary>
        /// <param name="tokenContextRuleSet">The token context rule set.</param>
        /// <param name="countryName">Name of the country.</param>
        /// <exception cref="System.ArgumentNullException">Token context rule set is null. - tokenContextRuleSet</exception>
        /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
        public void UpdateTokenContextRuleForCountry(TokenContextRuleSet tokenContextRuleSet, string countryName)
        {
            if (tokenContextRuleSet == null)
            {
                throw new ArgumentNullException("tokenContextRuleSet");
            }

            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            new Model.Validator.ModelValidator.TokenContextRuleSetValidator(_context).Validate(tokenContextRuleSet);

            // No CountryValidator check runs here. LoadCountryConfiguration alone decides what an
            // unknown name does.
            CountryConfiguration configuration = LoadCountryConfiguration(countryName);

            // With no container yet, there is nothing to update. So the container is localized
            // with this key and the rule set is added instead.
            if (configuration.TokenContextRuleContainer == null)
            {
                configuration.LocalizeTokenContextRuleContainer(new string[] { tokenContextRuleSet.Key }, null);

                configuration.AddTokenContextRuleSet(tokenContextRuleSet);
            }
            else
            {
                // With a container present, the rule set is updated in place.
                configuration.UpdateTokenContextRuleSet(tokenContextRuleSet);
            }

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

        /// <summary>
        /// Updates the token context rule for the given language.
        /// </summary>
        /// <param name="tokenContextRuleSet">The token context rule set.</param>
        /// <param name="languageName">Name of the language.</param>
        /// <exception cref="System.ArgumentNullException">Token context rule set is null. - tokenContextRuleSet</exception>
        /// <exception cref="System.ArgumentException">Language name is null or empty. - languageName</exception>
        public void UpdateTokenContextRuleForLanguage(TokenContextRuleSet tokenContextRuleSet, string languageName)
        {
            if (tokenContextRuleSet == null)
            {
                throw new ArgumentNullException("tokenContextRuleSet");
            }

            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            new Model.Validator.ModelValidator.TokenContextRuleSetValidator(_context).Validate(tokenContextRuleSet);

            // No LanguageValidator check runs here. LoadLanguageConfiguration alone handles an
            // unknown name.
            LanguageConfiguration configuration = LoadLanguageConfiguration(languageName);

            // With no container, localize and add. With one, update in place.
            if (configuration.TokenContextRuleContainer == null)
            {
                configuration.LocalizeTokenContextRuleContainer(new string[] { tokenContextRuleSet.Key }, null);

                configuration.AddTokenContextRuleSet(tokenContextRuleSet);
            }
            else
            {
                configuration.UpdateTokenContextRuleSet(tokenContextRuleSet);
            }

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

        /// <summary>
        /// Removes the token context rule for the global configuration.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <exception cref="System.ArgumentException">GUID is null or empty. - guid</exception>
        public void RemoveTokenContextRuleForGlobal(string guid)
        {
            // Empty or null guid is rejected before any configuration is loaded.
            if (string.IsNullOrEmpty(guid))
            {
                throw new ArgumentException("GUID is null or empty.", "guid");
            }

            GlobalConfiguration globalConfiguration = LoadGlobalConfiguration();

            globalConfiguration.RemoveTokenContextRuleSet(guid);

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
        /// Removes the token context rule for the given language.
        /// </summary>
        /// <param name="languageName">Name of the language.</param>
        /// <param name="guid">The GUID.</param>
        /// <exception cref="System.ArgumentException">GUID is null or empty. - guid</exception>
        /// <exception cref="System.ArgumentException">Language name is null or empty. - languageName</exception>
        public void RemoveTokenContextRuleForLanguage(string languageName, string guid)
        {
            // The guid is checked before the language name, so when both are empty the guid error
            // is the one reported.
            if (string.IsNullOrEmpty(guid))
            {
                throw new ArgumentException("GUID is null or empty.", "guid");
            }

            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            LanguageConfiguration configuration = LoadLanguageConfiguration(languageName);

            // With no container, the guid is handed to LocalizeTokenContextRuleContainer and
            // RemoveTokenContextRuleSet is not called. The outcome depends entirely on how
            // localizing treats that key.
            if (configuration.TokenContextRuleContainer == null)
            {
                configuration.LocalizeTokenContextRuleContainer(new string[] { guid }, null);
            }
            else
            {
                configuration.RemoveTokenContextRuleSet(guid);
            }

            using (ITransaction transaction = _provider.BeginTransaction())
            {
                _provider.SaveLanguageConfiguration(configuration);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Removes the token context rule for the given country.
        /// </summary>
        /// <param name="countryName">Name of the country.</param>
        /// <param name="guid">The GUID.</param>
        /// <exception cref="System.ArgumentException">GUID is null or empty. - guid</exception>
        /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
        public void RemoveTokenContextRuleForCountry(string countryName, string guid)
        {
            // The guid is checked before the country name, so when both are empty the guid error
            // is the one reported.
            if (string.IsNullOrEmpty(guid))
            {
                throw new ArgumentException("GUID is null or empty.", "guid");
            }

            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            CountryConfiguration configuration = LoadCountryConfiguration(countryName);

            // As for languages, the guid goes to the localize call when there is no container, and
            // to RemoveTokenContextRuleSet only when one exists.
            if (configuration.TokenContextRuleContainer == null)
            {
                configuration.LocalizeTokenContextRuleContainer(new string[] { guid }, null);
            }
            else
            {
                configuration.RemoveTokenContextRuleSet(guid);
            }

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

        /// <summary>
        /// Reverts the token context rule for the given language.
        /// </summary>
        /// <param name="languageName">Name of the language.</param>
        /// <exception cref="System.ArgumentException">Language name is null or empty. - languageName</exception>
        public void RevertTokenContextRuleForLanguage(string languageName)
        {
            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            LanguageConfiguration configuration = LoadLanguageConfiguration(languageName);

            // Reverting drops the language-level token context container, which also holds derived
            // influence rules.
            configuration.RevertTokenContextRuleContainer();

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

        /// <summary>
        /// Reverts the token context rule for the given country.
        /// </summary>
        /// <param name="countryName">Name of the country.</param>
        /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
        public void RevertTokenContextRuleForCountry(string countryName)
        {
            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            CountryConfiguration configuration = LoadCountryConfiguration(countryName);

            // Reverting drops the country-level token context container, which also holds derived
            // influence rules.
            configuration.RevertTokenContextRuleContainer();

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

        /// <summary>
        /// Adds the derived influence rule for the global configuration.
        /// </summary>
        /// <param name="derivedInfluenceRuleSet">The derived influence rule set</param>
        /// <exception cref="System.ArgumentNullException">Derived influence rule set is null. - derivedInfluenceRuleSet</exception>
        public void AddDerivedInfluenceRuleForGlobal(DerivedInfluenceRuleSet derivedInfluenceRuleSet)
        {
            if (derivedInfluenceRuleSet == null)
            {
                throw new ArgumentNullException("derivedInfluenceRuleSet");
            }

            new Model.Validator.ModelValidator.DerivedInfluenceRuleSetValidator(_context).Validate(derivedInfluenceRuleSet);

            // As with token context rules, the GlobalConfiguration member is changed and saved,
            // not a freshly loaded configuration.
            GlobalConfiguration.AddDerivedInfluenceRuleSet(derivedInfluenceRuleSet);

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
        /// Adds the derived influence rule for the given country.
        /// </summary>
        /// <param name="derivedInfluenceRuleSet">The derived influence rule set</param>
        /// <param name="countryName">Name of the country.</param>
        /// <exception cref="System.ArgumentNullException">Derived influence rule set is null. - derivedInfluenceRuleSet</exception>
        /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
        public void AddDerivedInfluenceRuleForCountry(DerivedInfluenceRuleSet derivedInfluenceRuleSet, string countryName)
        {
            if (derivedInfluenceRuleSet == null)
            {
                throw new ArgumentNullException("derivedInfluenceRuleSet");
            }

            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            new Model.Validator.ModelValidator.DerivedInfluenceRuleSetValidator(_context).Validate(derivedInfluenceRuleSet);

            new CountryValidator(_context).ValidateCountryExists(countryName);

            CountryConfiguration configuration = LoadCountryConfiguration(countryName);

            // Derived influence keys go in the second argument, and null is passed for token
            // context keys. The container is localized on every add.
            configuration.LocalizeTokenContextRuleContainer(null, new string[] { derivedInfluenceRuleSet.Key });

            configuration.AddDerivedInfluenceRuleSet(derivedInfluenceRuleSet);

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

        /// <summary>
        /// Adds the derived influence rule.
        /// </summary>
        /// <param name="derivedInfluenceRuleSet">The derived influence rule set.</param>
        /// <param name="languageName">Name of the language.</param>
        /// <exception cref="System.ArgumentNullException">derivedInfluenceRuleSet - Derived influence rule set is null.</exception>
        /// <exception cref="System.ArgumentException">Language name is null or empty. - languageName</exception>
        public void AddDerivedInfluenceRuleForLanguage(DerivedInfluenceRuleSet derivedInfluenceRuleSet, string languageName)
        {
            if (derivedInfluenceRuleSet == null)
            {
                throw new ArgumentNullException("derivedInfluenceRuleSet");
            }

            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            new Model.Validator.ModelValidator.DerivedInfluenceRuleSetValidator(_context).Validate(derivedInfluenceRuleSet);

            new LanguageValidator(_context).ValidateLanguageExists(languageName);

            LanguageConfiguration configuration = LoadLanguageConfiguration(languageName);

            // The language add localizes unconditionally here, unlike the token context add for
            // languages, which checks for null first.
            configuration.LocalizeTokenContextRuleContainer(null, new string[] { derivedInfluenceRuleSet.Key });

            configuration.AddDerivedInfluenceRuleSet(derivedInfluenceRuleSet);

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

        /// <summary>
        /// Updates the derived influence rule for the global configuration.
        /// </summary>
        /// <param name="derivedInfluenceRuleSet">The derived influence rule set.</param>
        /// <exception cref="System.ArgumentNullException">Derived influence rule set is null. - derivedInfluenceRuleSet</exception>
        public void UpdateDerivedInfluenceRuleForGlobal(DerivedInfluenceRuleSet derivedInfluenceRuleSet)
        {
            if (derivedInfluenceRuleSet == null)
            {
                throw new ArgumentNullException("derivedInfluenceRuleSet");
            }

            new Model.Validator.ModelValidator.DerivedInfluenceRuleSetValidator(_context).Validate(derivedInfluenceRuleSet);

            GlobalConfiguration globalConfiguration = LoadGlobalConfiguration();

            globalConfiguration.UpdateDerivedInfluenceRuleSet(derivedInfluenceRuleSet);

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
        /// Updates the derived influence rule for the given country.
        /// </summary>
        /// <param name="derivedInfluenceRuleSet">The derived influence rule set.</param>
        /// <param name="countryName">Name of the country.</param>
        /// <exception cref="System.ArgumentNullException">Derived influence rule set is null. - derivedInfluenceRuleSet</exception>
        /// <exception cref="System.ArgumentException">Country name is null or empty. - countryName</exception>
        public void UpdateDerivedInfluenceRuleForCountry(DerivedInfluenceRuleSet derivedInfluenceRuleSet, string countryName)
        {
            if (derivedInfluenceRuleSet == null)
            {
                throw new ArgumentNullException("derivedInfluenceRuleSet");
            }

            if (string.IsNullOrEmpty(countryName))
            {
                throw new ArgumentException("Country name is null or empty.", "countryName");
            }

            new Model.Validator.ModelValidator.DerivedInfluenceRuleSetValidator(_context).Validate(derivedInfluenceRuleSet);

            // No country existence check runs before loading on this update path.
            CountryConfiguration configuration = LoadCountryConfiguration(countryName);

            // Derived influence rules share TokenContextRuleContainer with token context rules, so
            // this null check governs both kinds.
            if (configuration.TokenContextRuleContainer == null)
            {
                configuration.LocalizeTokenContextRuleContainer(null, new string[] { derivedInfluenceRuleSet.Key });

                configuration.AddDerivedInfluenceRuleSet(derivedInfluenceRuleSet);
            }
            else
            {
                configuration.UpdateDerivedInfluenceRuleSet(derivedInfluenceRuleSet);
            }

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

        /// <summary>
        /// Updates the derived influence rule for the given language.
        /// </summary>
        /// <param name="derivedInfluenceRuleSet">The derived influence rule set.</param>
        /// <param name="languageName">Name of the language.</param>
        /// <exception cref="System.ArgumentNullException">Derived influence rule set is null. - derivedInfluenceRuleSet</exception>
        /// <exception cref="System.ArgumentException">Language name is null or empty. - languageName</exception>
        public void UpdateDerivedInfluenceRuleForLanguage(DerivedInfluenceRuleSet derivedInfluenceRuleSet, string languageName)
        {
            if (derivedInfluenceRuleSet == null)
            {
                throw new ArgumentNullException("derivedInfluenceRuleSet");
            }

            if (string.IsNullOrEmpty(languageName))
            {
                throw new ArgumentException("Language name is null or empty.", "languageName");
            }

            new Model.Validator.ModelValidator.DerivedInfluenceRuleSetValidator(_context).Validate(derivedInfluenceRuleSet);

            // No language existence check runs before loading on this update path.
            LanguageConfiguration configuration = LoadLanguageConfiguration(languageName);

            // With no shared container, the rule set is localized and added. Otherwise it is
            // updated in place.
            if (configuration.TokenContextRuleContainer == null)
            {
                configuration.LocalizeTokenContextRuleContainer(null, new string[] { derivedInfluenceRuleSet.Key });

                configuration.AddDerivedInfluenceRuleSet(derivedInfluenceRuleSet);
            }
            else
            {
                configuration.UpdateDerivedInfluenceRuleSet(derivedInfluenceRuleSet);
            }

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
    }
}
