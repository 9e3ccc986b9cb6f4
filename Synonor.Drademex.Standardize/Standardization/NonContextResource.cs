/*
 * Holds the shared standardization data that does not depend on a single transaction: user
 * knowledge definitions, country details, event definitions keyed by number, and three rule sets.
 * All of it is set once at construction and exposed read-only. Processes such as ProcessBase read
 * EventDefinitions to turn an Event value into a StandardizeEvent.
 */
namespace Synonor.Drademex.Standardize.Standardization
{
    using System.Linq;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Model;

    internal class NonContextResource : INonContextResource
    {
        /// <summary>
        /// Builds an instance with every collection empty, so an event lookup finds nothing and
        /// each rule set enumerates to zero items.
        /// </summary>
        public NonContextResource() : this(new List<UserKnowledgeDefinition>(), new List<CountryDetail>(), new Dictionary<uint, DescriptiveEvent>(), new RegexModificationRule[]{}, new RegexModificationRule[]{}, new DateTransformationRule[]{})
        {
        }

        public NonContextResource(IList<UserKnowledgeDefinition> userKnowledgeDefinitions, IList<CountryDetail> countryDetails, IDictionary<uint, DescriptiveEvent> eventDefinitions, IEnumerable<RegexModificationRule> classificationRules, IEnumerable<RegexModificationRule> transformationRules, IEnumerable<DateTransformationRule> dateTransformationRules)
        {
            // The read-only wrappers are views over the caller's lists and dictionary, not copies,
            // while the three rule sequences are copied into arrays; a null argument throws
            // ArgumentNullException in either case.
            UserKnowledgeDefinitions = new ReadOnlyCollection<UserKnowledgeDefinition>(userKnowledgeDefinitions);
            CountryDetails = new ReadOnlyCollection<CountryDetail>(countryDetails);
            EventDefinitions = new ReadOnlyDictionary<uint, DescriptiveEvent>(eventDefinitions);
            ClassificationRules = classificationRules.ToArray();
            TransformationRules = transformationRules.ToArray();
            DateTransformationRules = dateTransformationRules.ToArray();
        }

        public ReadOnlyCollection<UserKnowledgeDefinition> UserKnowledgeDefinitions { get; private set; }

        public ReadOnlyCollection<CountryDetail> CountryDetails { get; private set; }
        
        public ReadOnlyDictionary<uint, DescriptiveEvent> EventDefinitions { get; private set; }

        public IEnumerable<RegexModificationRule> ClassificationRules { get; private set; }

        public IEnumerable<RegexModificationRule> TransformationRules { get; private set; }

        public IEnumerable<DateTransformationRule> DateTransformationRules { get; private set; }
    }
}
