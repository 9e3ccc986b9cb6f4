/*
 * Exposes shared read-only resource data: user knowledge definitions, country details, event
 * definitions keyed by uint event number, and classification, transformation and date
 * transformation rules. The collections are read-only views, and the rule lists are plain
 * enumerables.
 */
using Synonor.Drademex.Standardize.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Standardization
{
	internal interface INonContextResource
	{
		ReadOnlyCollection<UserKnowledgeDefinition> UserKnowledgeDefinitions
		{
			get;
		}

		ReadOnlyCollection<CountryDetail> CountryDetails
		{
			get;
		}

		ReadOnlyDictionary<uint, DescriptiveEvent> EventDefinitions
		{
			get;
		}

		IEnumerable<RegexModificationRule> ClassificationRules
		{
			get;
		}

		IEnumerable<RegexModificationRule> TransformationRules
		{
			get;
		}

		IEnumerable<DateTransformationRule> DateTransformationRules
		{
			get;
		}
	}
}
