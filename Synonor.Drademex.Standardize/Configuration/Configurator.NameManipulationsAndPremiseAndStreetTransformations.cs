/*
 * Validates, stores and persists two kinds of rules, name manipulations and premise-and-street
 * transformations, at three scopes: the global configuration, one country, or one language. Most
 * mutating operations follow one path: reject null or blank arguments, then fetch the pattern
 * definition for the rule's kind from that scope's effective pattern container. The rule is
 * checked against that definition's contributors and then by a validator built from _context.
 * After that the scope's configuration is loaded, its containers are localized for a country or
 * language, the change is applied, and the configuration goes to PersistConfiguration. Country and
 * language swaps first ask CheckIsSwapRequired about the effective container and return early when
 * it says no.
 */
namespace Synonor.Drademex.Standardize.Configuration
{
  using System;
  using System.Linq;
  using Synonor.Drademex.Standardize.Model;
  using Synonor.Drademex.Standardize.Model.Validator.ModelValidator;

  internal partial class Configurator
  {
    /// <summary>
    /// Adds a name manipulation to the global configuration. Both checks below run before anything
    /// is changed. If either throws, the global configuration is left as it was and nothing is
    /// persisted.
    /// </summary>
    public void AddNameManipulationForGlobal(Manipulation manipulation)
    {
      if (manipulation == null)
      {
        throw new ArgumentNullException(nameof(manipulation));
      }

      // Name selects the pattern definition for name rules. The premise-and-street methods further
      // down index the same kind of container with PremiseAndStreet instead.
      PatternDefinition patternDefinition =
        this.GlobalEffectivePatternDefinitionContainer.PatternDefinitions[Name];
      // The contributors are copied into a list and the rule is checked against them. The unit
      // tests expect a ValidationException when a rule's match line uses an item that is not among
      // these contributors.
      this.ValidateAgainstContributors(manipulation, patternDefinition.PatternContributors.ToList());

      // A new validator is created on each call from the shared _context. Its checks run after the
      // contributor check, so a rule has to pass both before it is stored.
      ManipulationValidator manipulationValidator = new ManipulationValidator(_context);
      manipulationValidator.Validate(manipulation);

      // The rule goes into the GlobalConfiguration property itself, and that same object is then
      // persisted.
      this.GlobalConfiguration.AddNameManipulationRule(manipulation);
      this.PersistConfiguration(this.GlobalConfiguration);
    }

    /// <summary>
    /// Adds a name manipulation for one country. Validation uses the country's effective pattern
    /// definitions, but the rule itself is stored only in the country's own configuration.
    /// </summary>
    public void AddNameManipulationForCountry(Manipulation manipulation, string countryName)
    {
      if (manipulation == null)
      {
        throw new ArgumentNullException(nameof(manipulation));
      }

      // A null, empty or whitespace-only country name throws ArgumentException here. The
      // name-manipulation update, remove, revert and swap methods throw ArgumentNullException for
      // the same input, and the unit tests expect each type exactly.
      if (String.IsNullOrWhiteSpace(countryName))
      {
        throw new ArgumentException($"Country name is null or empty.", nameof(countryName));
      }

      // The effective container for the country is used. The unit tests add the contributor only
      // to the global Name definition and still expect a country add to pass this check.
      PatternDefinition patternDefinition = this.GetEffectivePatternDefinitionContainerForCountry(countryName)
        .PatternDefinitions[Name];
      this.ValidateAgainstContributors(manipulation, patternDefinition.PatternContributors.ToList());

      ManipulationValidator manipulationValidator = new ManipulationValidator( _context );
      manipulationValidator.Validate(manipulation);

      // Loading happens only after both validations, so a rejected rule never causes the country
      // configuration to be loaded, changed or persisted.
      CountryConfiguration countryConfiguration = this.LoadCountryConfiguration(countryName);
      // The name manipulation container is localized with the new rule's key, and the name
      // transformation container with no keys, before the rule is added. The update, swap and
      // remove methods make the same pair of calls in the same order.
      countryConfiguration.LocalizeNameManipulationContainer(new[] { manipulation.Key });
      countryConfiguration.LocalizeNameTransformationContainer(null);

      // The rule is added to the country's configuration, and only that configuration is
      // persisted. The global configuration is not touched.
      countryConfiguration.AddNameManipulationRule(manipulation);
      this.PersistConfiguration(countryConfiguration);
    }

    /// <summary>
    /// Adds a name manipulation for one language. It follows the same steps as the country version,
    /// with the language's effective pattern definitions and configuration in place of the
    /// country's.
    /// </summary>
    public void AddNameManipulationForLanguage(Manipulation manipulation, string languageName)
    {
      if (manipulation == null)
      {
        throw new ArgumentNullException(nameof(manipulation));
      }

      if (String.IsNullOrWhiteSpace(languageName))
      {
        throw new ArgumentException($"Language name is null or empty.", nameof(languageName));
      }

      PatternDefinition patternDefinition = this.GetEffectivePatternDefinitionContainerForLanguage(languageName)
        .PatternDefinitions[Name];
      this.ValidateAgainstContributors(manipulation, patternDefinition.PatternContributors.ToList());

      ManipulationValidator manipulationValidator = new ManipulationValidator(_context);
      manipulationValidator.Validate(manipulation);

      LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);
      languageConfiguration.LocalizeNameManipulationContainer(new[] { manipulation.Key });
      languageConfiguration.LocalizeNameTransformationContainer(null);

      languageConfiguration.AddNameManipulationRule(manipulation);
      this.PersistConfiguration(languageConfiguration);
    }

    /// <summary>
    /// Replaces a name manipulation in the global configuration after the same two validations as
    /// the add path.
    /// </summary>
    public void UpdateNameManipulationForGlobal(Manipulation manipulation)
    {
      if (manipulation == null)
      {
        throw new ArgumentNullException(nameof(manipulation));
      }

      PatternDefinition patternDefinition =
        this.GlobalEffectivePatternDefinitionContainer.PatternDefinitions[Name];
      this.ValidateAgainstContributors(manipulation, patternDefinition.PatternContributors.ToList());

      ManipulationValidator manipulationValidator = new ManipulationValidator(_context);
      manipulationValidator.Validate(manipulation);

      // The update is applied to the object LoadGlobalConfiguration returns, not to the
      // GlobalConfiguration property that the add and remove paths use. That returned object is
      // what gets persisted.
      GlobalConfiguration globalConfiguration = this.LoadGlobalConfiguration();
      globalConfiguration.UpdateNameManipulationRule(manipulation);
      this.PersistConfiguration(globalConfiguration);
    }

    /// <summary>
    /// Updates a name manipulation for one country. The caller's Key is overwritten before the
    /// update, so the rule to replace is picked by ExecutionOrder. The manipulation object that was
    /// passed in comes back with its Key changed.
    /// </summary>
    public void UpdateNameManipulationForCountry(Manipulation manipulation, string countryName)
    {
      if (manipulation == null)
      {
        throw new ArgumentNullException(nameof(manipulation));
      }

      if (String.IsNullOrWhiteSpace(countryName))
      {
        // A blank country name throws ArgumentNullException here, not the ArgumentException that
        // AddNameManipulationForCountry throws.
        throw new ArgumentNullException(nameof(countryName));
      }

      PatternDefinition patternDefinition = this.GetEffectivePatternDefinitionContainerForCountry(countryName)
        .PatternDefinitions[Name];
      
      this.ValidateAgainstContributors(manipulation, patternDefinition.PatternContributors.ToList());

      ManipulationValidator manipulationValidator = new ManipulationValidator(_context);
      manipulationValidator.Validate(manipulation);

      CountryConfiguration countryConfiguration = this.LoadCountryConfiguration(countryName);
      // Both containers are localized with no keys before the lookup below. That lookup reads
      // NameManipulationContainer directly, so it relies on the container being present after this
      // call.
      countryConfiguration.LocalizeNameManipulationContainer(null);
      countryConfiguration.LocalizeNameTransformationContainer(null);

      // Finds the local rule with the same ExecutionOrder and takes its key. For example, if the
      // local rules have orders 0, 1 and 2 and the incoming rule has order 1, it takes the key of
      // the order-1 rule, whatever Key it arrived with. If no rule has that order, Key becomes
      // null. If several share it, the first one enumerated wins.
      manipulation.Key = countryConfiguration
        .NameManipulationContainer
        .Manipulations.Values.Where(e => e.ExecutionOrder == manipulation.ExecutionOrder)
        .Select(e => e.Key)
        .FirstOrDefault();

      // The update receives the rule with its reassigned Key, and only the country configuration
      // is persisted.
      countryConfiguration.UpdateNameManipulationRule(manipulation);
      this.PersistConfiguration(countryConfiguration);
    }

    /// <summary>
    /// Updates a name manipulation for one language by the same steps as the country version. This
    /// includes overwriting Key by ExecutionOrder against the language's localized container.
    /// </summary>
    public void UpdateNameManipulationForLanguage(Manipulation manipulation, string languageName)
    {
      if (manipulation == null)
      {
        throw new ArgumentNullException(nameof(manipulation));
      }

      if (String.IsNullOrWhiteSpace(languageName))
      {
        throw new ArgumentNullException(nameof(languageName));
      }

      PatternDefinition patternDefinition = this.GetEffectivePatternDefinitionContainerForLanguage(languageName)
        .PatternDefinitions[Name];
      this.ValidateAgainstContributors(manipulation, patternDefinition.PatternContributors.ToList());

      ManipulationValidator manipulationValidator = new ManipulationValidator(_context);
      manipulationValidator.Validate(manipulation);

      LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);
      languageConfiguration.LocalizeNameManipulationContainer(null);
      languageConfiguration.LocalizeNameTransformationContainer(null);

      manipulation.Key = languageConfiguration
        .NameManipulationContainer
        .Manipulations.Values.Where(e => e.ExecutionOrder == manipulation.ExecutionOrder)
        .Select(e => e.Key)
        .FirstOrDefault();

      languageConfiguration.UpdateNameManipulationRule(manipulation);
      this.PersistConfiguration(languageConfiguration);
    }

    /// <summary>
    /// Removes a global name manipulation by key. An empty or whitespace-only key also throws
    /// ArgumentNullException, as the unit test with an empty string expects. The unit tests expect
    /// KeyNotFoundException for a key that was never added.
    /// </summary>
    public void RemoveNameManipulationForGlobal(string guid)
    {
      if (string.IsNullOrWhiteSpace(guid))
      {
        throw new ArgumentNullException(nameof(guid));
      }

      this.GlobalConfiguration.RemoveNameManipulationRule(guid);
      this.PersistConfiguration(this.GlobalConfiguration);
    }

    /// <summary>
    /// Removes a country name manipulation by key. The key comes first and the country second, the
    /// reverse of the premise-and-street remove methods below.
    /// </summary>
    public void RemoveNameManipulationForCountry(string guid, string countryName)
    {
      if (string.IsNullOrWhiteSpace(guid))
      {
        throw new ArgumentNullException(nameof(guid));
      }

      if (String.IsNullOrWhiteSpace(countryName))
      {
        throw new ArgumentNullException(nameof(countryName));
      }
    
      CountryConfiguration countryConfiguration = this.LoadCountryConfiguration(countryName);
      // The rule is removed only when the country already has its own name manipulation container.
      // Without one, the removal is skipped and the method goes straight to localizing.
      if (countryConfiguration.NameManipulationContainer != null)
      {
        countryConfiguration.RemoveNameManipulationRule(guid);
      }

      // The removed key is passed to the localize call, just as the add path passes the new rule's
      // key. This runs whether or not a removal happened, and the configuration is persisted
      // either way.
      countryConfiguration.LocalizeNameManipulationContainer(new[] { guid });
      countryConfiguration.LocalizeNameTransformationContainer(null);

      this.PersistConfiguration(countryConfiguration);
    }

    /// <summary>
    /// Removes a language name manipulation by key. The steps match the country remove, including
    /// the skipped removal when the language has no container of its own.
    /// </summary>
    public void RemoveNameManipulationForLanguage(string guid, string languageName)
    {
      if (string.IsNullOrWhiteSpace(guid))
      {
        throw new ArgumentNullException(nameof(guid));
      }

      if (String.IsNullOrWhiteSpace(languageName))
      {
        throw new ArgumentNullException(nameof(languageName));
      }

      LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);
      if (languageConfiguration.NameManipulationContainer != null)
      {
        languageConfiguration.RemoveNameManipulationRule(guid);
      }

      languageConfiguration.LocalizeNameManipulationContainer(new[] { guid });
      languageConfiguration.LocalizeNameTransformationContainer(null);

      this.PersistConfiguration(languageConfiguration);
    }

    /// <summary>
    /// Calls RevertNameManipulationContainer on the country's configuration and persists it. No
    /// rule or key is involved, so only the country name is checked.
    /// </summary>
    public void RevertNameManipulationForCountry(string countryName)
    {
      if (String.IsNullOrWhiteSpace(countryName))
      {
        throw new ArgumentNullException(nameof(countryName));
      }

      CountryConfiguration countryConfiguration = this.LoadCountryConfiguration(countryName);
      countryConfiguration.RevertNameManipulationContainer();
      this.PersistConfiguration(countryConfiguration);
    }

    /// <summary>
    /// Language counterpart of the country revert: load, revert the name manipulation container,
    /// persist.
    /// </summary>
    public void RevertNameManipulationForLanguage(string languageName)
    {
      if (String.IsNullOrWhiteSpace(languageName))
      {
        throw new ArgumentNullException(nameof(languageName));
      }

      LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);
      languageConfiguration.RevertNameManipulationContainer();
      this.PersistConfiguration(languageConfiguration);
    }

    /// <summary>
    /// Swaps a global name manipulation with a neighbour in the direction withPrevious gives.
    /// Unlike the country and language swaps, no CheckIsSwapRequired call comes first, so every
    /// non-null rule reaches SwapNameManipulationRule and the configuration is persisted.
    /// </summary>
    public void SwapNameManipulationForGlobal(Manipulation manipulation, bool withPrevious)
    {
      if (manipulation == null)
      {
        throw new ArgumentNullException(nameof(manipulation));
      }

      GlobalConfiguration globalConfiguration = this.LoadGlobalConfiguration();
      globalConfiguration.SwapNameManipulationRule(manipulation, withPrevious);
      this.PersistConfiguration(globalConfiguration);
    }

    /// <summary>
    /// Swaps a language name manipulation with a neighbour. Both the manipulation and the language
    /// name are checked for null or blank first.
    /// </summary>
    public void SwapNameManipulationForLanguage(Manipulation manipulation, bool withPrevious, string languageName)
    {
      if (manipulation == null)
      {
        throw new ArgumentNullException(nameof(manipulation));
      }

      if (String.IsNullOrWhiteSpace(languageName))
      {
        throw new ArgumentNullException(nameof(languageName));
      }

      ManipulationContainer effectiveNameEffectiveManipulationConfiguration =
        this.GetEffectiveNameManipulationContainerForLanguage(languageName);
      // CheckIsSwapRequired is asked with the effective container for the language. A false result
      // returns before anything is loaded, changed or persisted.
      bool shouldSwap = CheckIsSwapRequired(manipulation, withPrevious, effectiveNameEffectiveManipulationConfiguration);
      if (!shouldSwap)
      {
        return;
      }

      // Only after that check is the language configuration loaded and localized. Key is then
      // overwritten by ExecutionOrder, as in the update path, so the swap acts on the local rule
      // at the same position.
      LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);
      languageConfiguration.LocalizeNameManipulationContainer(null);
      languageConfiguration.LocalizeNameTransformationContainer(null);

      manipulation.Key = languageConfiguration
        .NameManipulationContainer
        .Manipulations.Values.Where(e => e.ExecutionOrder == manipulation.ExecutionOrder)
        .Select(e => e.Key)
        .FirstOrDefault();

      languageConfiguration.SwapNameManipulationRule(manipulation, withPrevious);
      this.PersistConfiguration(languageConfiguration);
    }

    /// <summary>
    /// Country counterpart of the language swap, with the same early return and the same overwrite
    /// of Key by ExecutionOrder.
    /// </summary>
    public void SwapNameManipulationForCountry(Manipulation manipulation, bool withPrevious, string countryName)
    {
      if (manipulation == null)
      {
        throw new ArgumentNullException(nameof(manipulation));
      }

      if (String.IsNullOrWhiteSpace(countryName))
      {
        throw new ArgumentNullException(nameof(countryName));
      }

      ManipulationContainer effectiveNameEffectiveManipulationConfiguration =
        this.GetEffectiveNameManipulationContainerForCountry(countryName);
      bool shouldSwap = CheckIsSwapRequired(manipulation, withPrevious, effectiveNameEffectiveManipulationConfiguration);
      if (!shouldSwap)
      {
        return;
      }

      CountryConfiguration countryConfiguration = this.LoadCountryConfiguration(countryName);

      countryConfiguration.LocalizeNameManipulationContainer(null);
      countryConfiguration.LocalizeNameTransformationContainer(null);

      manipulation.Key = countryConfiguration
        .NameManipulationContainer
        .Manipulations.Values.Where(e => e.ExecutionOrder == manipulation.ExecutionOrder)
        .Select(e => e.Key)
        .FirstOrDefault();

      countryConfiguration.SwapNameManipulationRule(manipulation, withPrevious);
      this.PersistConfiguration(countryConfiguration);
    }

    /// <summary>
    /// Builds an EffectiveConfiguration from the country's configuration and returns its
    /// premise-and-street transformation container. The country swap below feeds it to
    /// CheckIsSwapRequired. The name is passed on without a blank check.
    /// </summary>
    public TransformationContainer GetEffectivePremiseAndStreetTransformationContainerForCountry(
      string countryName)
    {
      EffectiveConfiguration configuration = new EffectiveConfiguration(
        this.LoadCountryConfiguration(countryName));
      return configuration.PremiseAndStreetTransformationContainer;
    }

    /// <summary>
    /// Language version of the effective premise-and-street transformation getter, also without a
    /// blank check on the name.
    /// </summary>
    public TransformationContainer GetEffectivePremiseAndStreetTransformationContainerForLanguage(string languageName)
    {
      EffectiveConfiguration configuration = new EffectiveConfiguration(
        this.LoadLanguageConfiguration(languageName));
      return configuration.PremiseAndStreetTransformationContainer;
    }

    /// <summary>
    /// Adds a premise-and-street transformation globally. The contributors come from the
    /// PremiseAndStreet definition, and the second check uses
    /// PremiseAndStreetTransformationValidator instead of ManipulationValidator.
    /// </summary>
    public void AddPremiseAndStreetTransformationForGlobal(Transformation transformationRule)
    {
      if (transformationRule == null)
      {
        throw new ArgumentNullException(nameof(transformationRule));
      }

      PatternDefinition patternDefinition =
        this.GlobalEffectivePatternDefinitionContainer.PatternDefinitions[PremiseAndStreet];
      this.ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList());

      PremiseAndStreetTransformationValidator premiseAndStreetTransformationValidator = new PremiseAndStreetTransformationValidator(_context);
      premiseAndStreetTransformationValidator.Validate(transformationRule);

      this.GlobalConfiguration.AddPremiseAndStreetTransformationRule(transformationRule);
      this.PersistConfiguration(this.GlobalConfiguration);
    }

    /// <summary>
    /// Adds a premise-and-street transformation for one country. This method and the other
    /// premise-and-street methods test names and keys with IsNullOrEmpty, so a whitespace-only
    /// value passes the check. The name-manipulation methods reject such a value.
    /// </summary>
    public void AddPremiseAndStreetTransformationForCountry(Transformation transformationRule, string countryName)
    {
      if (transformationRule == null)
      {
        throw new ArgumentNullException(nameof(transformationRule));
      }

      if (String.IsNullOrEmpty(countryName))
      {
        throw new ArgumentException($"Country name is null or empty.", nameof(countryName));
      }

      PatternDefinition patternDefinition = this.GetEffectivePatternDefinitionContainerForCountry(countryName)
        .PatternDefinitions[PremiseAndStreet];
      this.ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList());

      PremiseAndStreetTransformationValidator premiseAndStreetTransformationValidator = new PremiseAndStreetTransformationValidator(_context);
      premiseAndStreetTransformationValidator.Validate(transformationRule);

      CountryConfiguration countryConfiguration = this.LoadCountryConfiguration(countryName);
      // The transformation container is localized with the new rule's key, and the
      // premise-and-street manipulation container with no keys. This mirrors the pair of calls in
      // the name add path.
      countryConfiguration.LocalizePremiseAndStreetTransformationContainer(new[] { transformationRule.Key });
      countryConfiguration.LocalizePremiseAndStreetManipulationContainer(null);

      countryConfiguration.AddPremiseAndStreetTransformationRule(transformationRule);
      this.PersistConfiguration(countryConfiguration);
    }

    /// <summary>
    /// Language version of the premise-and-street add. It validates against the language's
    /// effective PremiseAndStreet definition and localizes the same two containers.
    /// </summary>
    public void AddPremiseAndStreetTransformationForLanguage(Transformation transformationRule, string languageName)
    {
      if (transformationRule == null)
      {
        throw new ArgumentNullException(nameof(transformationRule));
      }

      if (String.IsNullOrEmpty(languageName))
      {
        throw new ArgumentException($"Language name is null or empty.", nameof(languageName));
      }

      PatternDefinition patternDefinition = this.GetEffectivePatternDefinitionContainerForLanguage(languageName)
        .PatternDefinitions[PremiseAndStreet];
      this.ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList());

      PremiseAndStreetTransformationValidator premiseAndStreetTransformationValidator = new PremiseAndStreetTransformationValidator(_context);
      premiseAndStreetTransformationValidator.Validate(transformationRule);

      LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);
      languageConfiguration.LocalizePremiseAndStreetTransformationContainer(new[] { transformationRule.Key });
      languageConfiguration.LocalizePremiseAndStreetManipulationContainer(null);

      languageConfiguration.AddPremiseAndStreetTransformationRule(transformationRule);
      this.PersistConfiguration(languageConfiguration);
    }

    /// <summary>
    /// Replaces a global premise-and-street transformation after both validations. Like the global
    /// name update, it works on the object LoadGlobalConfiguration returns.
    /// </summary>
    public void UpdatePremiseAndStreetTransformationForGlobal(Transformation transformationRule)
    {
      if (transformationRule == null)
      {
        throw new ArgumentNullException(nameof(transformationRule));
      }

      PatternDefinition patternDefinition =
        this.GlobalEffectivePatternDefinitionContainer.PatternDefinitions[PremiseAndStreet];
      this.ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList());

      PremiseAndStreetTransformationValidator premiseAndStreetTransformationValidator = new PremiseAndStreetTransformationValidator(_context);
      premiseAndStreetTransformationValidator.Validate(transformationRule);

      GlobalConfiguration globalConfiguration = this.LoadGlobalConfiguration();
      globalConfiguration.UpdatePremiseAndStreetTransformationRule(transformationRule);
      this.PersistConfiguration(globalConfiguration);
    }

    /// <summary>
    /// Updates a premise-and-street transformation for one country. Unlike the name update,
    /// localizing and overwriting Key happen only when the country has no transformation container
    /// of its own. When it already has one, the caller's Key is used as given.
    /// </summary>
    public void UpdatePremiseAndStreetTransformationForCountry(Transformation transformationRule, string countryName)
    {
      if (transformationRule == null)
      {
        throw new ArgumentNullException(nameof(transformationRule));
      }

      if (String.IsNullOrEmpty(countryName))
      {
        throw new ArgumentException($"Country name is null or empty.", nameof(countryName));
      }

      PatternDefinition patternDefinition = this.GetEffectivePatternDefinitionContainerForCountry(countryName)
        .PatternDefinitions[PremiseAndStreet];
      this.ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList());

      PremiseAndStreetTransformationValidator premiseAndStreetTransformationValidator = new PremiseAndStreetTransformationValidator(_context);
      premiseAndStreetTransformationValidator.Validate(transformationRule);

      CountryConfiguration countryConfiguration = this.LoadCountryConfiguration(countryName);
      if ( countryConfiguration.PremiseAndStreetTransformationContainer == null)
      {
        // The lookup below reads PremiseAndStreetTransformationContainer right after this call,
        // although the condition just found it null. It therefore relies on this call providing
        // the container.
        countryConfiguration.LocalizePremiseAndStreetTransformationContainer(null);
        countryConfiguration.LocalizePremiseAndStreetManipulationContainer(null);

        // The local rule must match on both ExecutionOrder and TransformType. For example, if two
        // local rules both have order 1 but different TransformType values, an incoming order-1
        // rule takes the key of the one that shares its TransformType. If nothing matches, Key
        // becomes null.
        transformationRule.Key = countryConfiguration
          .PremiseAndStreetTransformationContainer
          .Transformations.Values.Where(e => e.ExecutionOrder == transformationRule.ExecutionOrder && 
                                             e.TransformType == transformationRule.TransformType )
          .Select(e => e.Key)
          .FirstOrDefault();
      }

      // Runs on both branches, with either the caller's Key or the one found above.
      countryConfiguration.UpdatePremiseAndStreetTransformationRule(transformationRule);
      this.PersistConfiguration(countryConfiguration);
    }

    /// <summary>
    /// Language version of the premise-and-street update. Localizing and the Key lookup happen only
    /// when the language has no transformation container yet.
    /// </summary>
    public void UpdatePremiseAndStreetTransformationForLanguage(Transformation transformationRule, string languageName)
    {
      if (transformationRule == null)
      {
        throw new ArgumentNullException(nameof(transformationRule));
      }

      if (String.IsNullOrEmpty(languageName))
      {
        throw new ArgumentException($"Language name is null or empty.", nameof(languageName));
      }

      PatternDefinition patternDefinition = this.GetEffectivePatternDefinitionContainerForLanguage(languageName)
        .PatternDefinitions[PremiseAndStreet];
      this.ValidateAgainstContributors(transformationRule, patternDefinition.PatternContributors.ToList());

      PremiseAndStreetTransformationValidator premiseAndStreetTransformationValidator = new PremiseAndStreetTransformationValidator(_context);
      premiseAndStreetTransformationValidator.Validate(transformationRule);

      LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);
      if (languageConfiguration.PremiseAndStreetTransformationContainer == null)
      {
        languageConfiguration.LocalizePremiseAndStreetTransformationContainer(null);
        languageConfiguration.LocalizePremiseAndStreetManipulationContainer(null);

       
        transformationRule.Key = languageConfiguration
          .PremiseAndStreetTransformationContainer
          .Transformations.Values.Where(e => e.ExecutionOrder == transformationRule.ExecutionOrder && 
                                           e.TransformType == transformationRule.TransformType)
          .Select(e => e.Key)
          .FirstOrDefault();
      }

      languageConfiguration.UpdatePremiseAndStreetTransformationRule(transformationRule);
      this.PersistConfiguration(languageConfiguration);
    }

    /// <summary>
    /// Removes a global premise-and-street transformation. A null or empty key throws
    /// ArgumentException here, while the name-manipulation remove methods throw
    /// ArgumentNullException for the same input.
    /// </summary>
    public void RemovePremiseAndStreetTransformationForGlobal(string guid)
    {
      if (string.IsNullOrEmpty(guid))
      {
        throw new ArgumentException($"GUID is null or empty.", nameof(guid));
      }

      this.GlobalConfiguration.RemovePremiseAndStreetTransformationRule(guid);
      this.PersistConfiguration(this.GlobalConfiguration);
    }

    /// <summary>
    /// Removes a premise-and-street transformation for one country. The parameter order is country
    /// first and key second, but the key is checked first.
    /// </summary>
    public void RemovePremiseAndStreetTransformationForCountry(string countryName, string guid)
    {
      if (string.IsNullOrEmpty(guid))
      {
        throw new ArgumentException($"GUID is null or empty.", nameof(guid));
      }

      if (String.IsNullOrEmpty(countryName))
      {
        throw new ArgumentException($"Country name is null or empty.", nameof(countryName));
      }

      // The country is read with GetCountryConfiguration here, where the other country methods use
      // LoadCountryConfiguration.
      CountryConfiguration countryConfiguration = this.GetCountryConfiguration(countryName);
      // As in the name remove, the rule is removed only when the country holds its own container.
      // The localize calls and the persist follow in every case, with the removed key passed to
      // the first localize call.
      if (countryConfiguration.PremiseAndStreetTransformationContainer != null)
      {
        countryConfiguration.RemovePremiseAndStreetTransformationRule(guid);
      }

      countryConfiguration.LocalizePremiseAndStreetTransformationContainer(new[] { guid });
      countryConfiguration.LocalizePremiseAndStreetManipulationContainer(null);

      this.PersistConfiguration(countryConfiguration);
    }

    /// <summary>
    /// Language version of the premise-and-street remove. It also reads through
    /// GetLanguageConfiguration and takes the language first and the key second.
    /// </summary>
    public void RemovePremiseAndStreetTransformationForLanguage(string languageName, string guid)
    {
      if (string.IsNullOrEmpty(guid))
      {
        throw new ArgumentException($"GUID is null or empty.", nameof(guid));
      }

      if (String.IsNullOrEmpty(languageName))
      {
        throw new ArgumentException($"Language name is null or empty.", nameof(languageName));
      }

      LanguageConfiguration languageConfiguration = this.GetLanguageConfiguration(languageName);
      if (languageConfiguration.PremiseAndStreetTransformationContainer != null)
      {
        languageConfiguration.RemovePremiseAndStreetTransformationRule(guid);
      }

      languageConfiguration.LocalizePremiseAndStreetTransformationContainer(new[] { guid });
      languageConfiguration.LocalizePremiseAndStreetManipulationContainer(null);
      this.PersistConfiguration(languageConfiguration);
    }

    /// <summary>
    /// Reverts the country's premise-and-street transformation container and persists the
    /// configuration. A null or empty name throws ArgumentException.
    /// </summary>
    public void RevertPremiseAndStreetTransformationForCountry(string countryName)
    {
      if (string.IsNullOrEmpty(countryName))
      {
        throw new ArgumentException($"Country name is null or empty.", nameof(countryName));
      }

      CountryConfiguration countryConfiguration = this.LoadCountryConfiguration(countryName);
      countryConfiguration.RevertPremiseAndStreetTransformationContainer();
      this.PersistConfiguration(countryConfiguration);
    }

    /// <summary>
    /// Language counterpart of the premise-and-street revert.
    /// </summary>
    public void RevertPremiseAndStreetTransformationForLanguage(string languageName)
    {
      if (string.IsNullOrEmpty(languageName))
      {
        throw new ArgumentException($"Language name is null or empty.", nameof(languageName));
      }

      LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);
      languageConfiguration.RevertPremiseAndStreetTransformationContainer();
      this.PersistConfiguration(languageConfiguration);
    }

    /// <summary>
    /// Swaps a global premise-and-street transformation with a neighbour. As in the global name
    /// swap, there is no CheckIsSwapRequired step.
    /// </summary>
    public void SwapPremiseAndStreetTransformationForGlobal(Transformation transformationRule,
      bool withPrevious)
    {
      if (transformationRule == null)
      {
        throw new ArgumentNullException(nameof(transformationRule));
      }

      GlobalConfiguration globalConfiguration = this.LoadGlobalConfiguration();

      globalConfiguration.SwapPremiseAndStreetTransformationRule( transformationRule, withPrevious );

      this.PersistConfiguration(globalConfiguration);
    }

    /// <summary>
    /// Country swap for premise-and-street transformations. CheckIsSwapRequired on the effective
    /// container decides whether anything happens, and a false result returns before the country
    /// configuration is loaded.
    /// </summary>
    public void SwapPremiseAndStreetTransformationForCountry(Transformation transformationRule, bool withPrevious,
      string countryName)
    {
      if (transformationRule == null)
      {
        throw new ArgumentNullException(nameof(transformationRule));
      }

      if (String.IsNullOrEmpty(countryName))
      {
        throw new ArgumentException($"Country name is null or empty.", nameof(countryName));
      }

      TransformationContainer effectivePremiseAndStreetConfiguration =
        this.GetEffectivePremiseAndStreetTransformationContainerForCountry(countryName);
      bool shouldSwap =
        CheckIsSwapRequired(transformationRule, withPrevious, effectivePremiseAndStreetConfiguration);
      if (!shouldSwap)
      {
        return;
      }

      CountryConfiguration countryConfiguration = this.LoadCountryConfiguration(countryName);

      // Localizing and the Key lookup by ExecutionOrder and TransformType happen only when the
      // country has no transformation container yet, as in the country update. Otherwise the
      // caller's Key goes to the swap unchanged.
      if (countryConfiguration.PremiseAndStreetTransformationContainer == null)
      {
        countryConfiguration.LocalizePremiseAndStreetTransformationContainer(null);
        countryConfiguration.LocalizePremiseAndStreetManipulationContainer(null);

        transformationRule.Key = countryConfiguration
          .PremiseAndStreetTransformationContainer
          .Transformations.Values.Where(e => e.ExecutionOrder == transformationRule.ExecutionOrder && 
                                             e.TransformType == transformationRule.TransformType )
          .Select(e => e.Key)
          .FirstOrDefault();
      }

      countryConfiguration.SwapPremiseAndStreetTransformationRule(transformationRule, withPrevious);

      this.PersistConfiguration(countryConfiguration);
    }

    /// <summary>
    /// Language version of the premise-and-street swap, with the same early return and the same
    /// conditional Key lookup.
    /// </summary>
    public void SwapPremiseAndStreetTransformationForLanguage(Transformation transformationRule, bool withPrevious,
      string languageName)
    {
      if (transformationRule == null)
      {
        throw new ArgumentNullException(nameof(transformationRule));
      }

      if (String.IsNullOrEmpty(languageName))
      {
        throw new ArgumentException($"Language name is null or empty.", nameof(languageName));
      }

      TransformationContainer effectivePremiseAndStreetConfiguration =
        this.GetEffectivePremiseAndStreetTransformationContainerForLanguage(languageName);
      bool shouldSwap =
        CheckIsSwapRequired(transformationRule, withPrevious, effectivePremiseAndStreetConfiguration);
      if (!shouldSwap)
      {
        return;
      }
          
      LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);
      if (languageConfiguration.PremiseAndStreetTransformationContainer == null)
      {
        languageConfiguration.LocalizePremiseAndStreetTransformationContainer(null);
        languageConfiguration.LocalizePremiseAndStreetManipulationContainer(null);

        transformationRule.Key = languageConfiguration
          .PremiseAndStreetTransformationContainer
          .Transformations.Values.Where(e => e.ExecutionOrder == transformationRule.ExecutionOrder && 
                                           e.TransformType == transformationRule.TransformType )
          .Select(e => e.Key)
          .FirstOrDefault();
      }

      languageConfiguration.SwapPremiseAndStreetTransformationRule(transformationRule, withPrevious);

      this.PersistConfiguration(languageConfiguration);
    }

    /// <summary>
    /// Returns the premise-and-street manipulation container of an EffectiveConfiguration built
    /// from the country's configuration. No blank check is made on the name.
    /// </summary>
    public ManipulationContainer GetEffectivePremiseAndStreetManipulationContainerForCountry(
      string countryName)
    {
      CountryConfiguration countryConfiguration = this.LoadCountryConfiguration(countryName);
      EffectiveConfiguration effectiveConfiguration = new EffectiveConfiguration(countryConfiguration);
      return effectiveConfiguration.PremiseAndStreetManipulationContainer;
    }

    /// <summary>
    /// Language version of the effective premise-and-street manipulation getter.
    /// </summary>
    public ManipulationContainer GetEffectivePremiseAndStreetManipulationContainerForLanguage(
      string languageName)
    {
      LanguageConfiguration languageConfiguration = this.LoadLanguageConfiguration(languageName);
      EffectiveConfiguration effectiveConfiguration = new EffectiveConfiguration(languageConfiguration);
      return effectiveConfiguration.PremiseAndStreetManipulationContainer;
    }

    /// <summary>
    /// Adds a premise-and-street manipulation globally. It is checked against the PremiseAndStreet
    /// contributors, like the transformations, but with ManipulationValidator, the validator the
    /// name manipulations use.
    /// </summary>
    public void AddPremiseAndStreetManipulationForGlobal(Manipulation manipulation)
    {
      if (manipulation == null)
      {
        throw new ArgumentNullException(nameof(manipulation));
      }

      PatternDefinition patternDefinition =
        this.GlobalEffectivePatternDefinitionContainer.PatternDefinitions[PremiseAndStreet];
      this.ValidateAgainstContributors(manipulation, patternDefinition.PatternContributors.ToList());

      ManipulationValidator manipulationValidator = new ManipulationValidator(_context);
      manipulationValidator.Validate(manipulation);

      this.GlobalConfiguration.AddPremiseAndStreetManipulationRule(manipulation);
      this.PersistConfiguration(this.GlobalConfiguration);
    }
  }
}
