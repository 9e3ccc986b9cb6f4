/*
 * Top-level configuration that starts with empty containers for token context rules, generic
 * manipulations, pattern definitions and initial line contexts, plus transformations and
 * manipulations for organisation, name, and premise and street; token lookups come from the shared
 * Context.
 */
using Synonor.Drademex.Standardize.Model.Validator;
using System;

namespace Synonor.Drademex.Standardize.Model
{
    [Serializable]
    public class GlobalConfiguration : Configuration
    {
        public GlobalConfiguration(string name, Configuration parent, Context context)
            : base(name, parent, context)
        {
            AddTokenContextRuleContainer(new TokenContextRuleContainer());
            AddGenericManipulationContainer(new ManipulationContainer());
            AddPatternDefinitionContainer(new PatternDefinitionContainer());

            AddInitialLineContextContainer(new InitialLineContextContainer());
            AddOrganisationTransformationContainer(new TransformationContainer());
            AddNameTransformationContainer(new TransformationContainer());
            AddNameManipulationContainer(new ManipulationContainer());
            AddPremiseAndStreetTransformationContainer(new TransformationContainer());
            AddPremiseAndStreetManipulationContainer(new ManipulationContainer());
        }

        [Required]
        public override string Key
        {
            // The key is just the configuration name, whereas LanguageConfiguration builds its key
            // through ConfigurationKey.
            get { return Name; }
        }

        public override Type Level
        {
            get { return typeof(GlobalConfiguration); }
        }

        public override bool IsEventLookupResourceLocalized
        {
            get { return true; }
        }

        /// <summary>
        /// Rejects null, empty or whitespace-only names with ArgumentNullException, then delegates
        /// to Context.LoadSpecializedGlobalLookups.
        /// </summary>
        public override SortedResource<TokenLookup> LoadTokenLookups(string tokenLookupName)
        {
            if (string.IsNullOrWhiteSpace(tokenLookupName))
            {
                throw new ArgumentNullException(tokenLookupName);
            }

            return Context.LoadSpecializedGlobalLookups(tokenLookupName);
        }
    }
}
