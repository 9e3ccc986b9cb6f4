using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Model
{
	/// <summary>
	/// Read-only view of one level of configuration, at the global, language or country level. Only
	/// the default layout name and the localisation flag can be set through it.
	/// </summary>
	public interface IConfiguration
	{
		string Name
		{
			get;
		}

		/// <summary>
		/// Keyed by classification name. Each value's ProbabilityContributors give the only item
		/// names allowed in match patterns of manipulations and transformations.
		/// </summary>
		ReadOnlyDictionary<string,LineClassification> LineClassifications
		{
			get;
		}

		ReadOnlyDictionary<string, TokenDefinition> TokenDefinitions
		{
			get;
		}
		
		TokenContextRuleContainer TokenContextRuleContainer
		{
			get;
		}

		InitialLineContextContainer InitialLineContextContainer
		{
			get;
		}

		ManipulationContainer GenericManipulationContainer
		{
			get;
		}

		TransformationContainer OrganisationTransformationContainer
		{
			get;
		}

		TransformationContainer NameTransformationContainer
		{
			get;
		}

		ManipulationContainer NameManipulationContainer
		{
			get;
		}

	    TransformationContainer PremiseAndStreetTransformationContainer
        {
	        get;
	    }
	    
        ManipulationContainer PremiseAndStreetManipulationContainer
        {
	        get;
	    }

		PatternDefinitionContainer PatternDefinitionContainer
		{
			get;
		}

		GazetteerSettings GazetteerSettings
		{
			get;
		}

		ReadOnlyDictionary<string, LayoutFormat> LayoutFormats
		{
			get;
		}

		string DefaultLayoutName
		{
			get;
			set;
		}

		/// <summary>
		/// When true, this level holds its own event lookup resource, so parents are not consulted
		/// for it.
		/// </summary>
		bool IsEventLookupResourceLocalized
		{
			get;
			set;
		}

		/// <summary>
		/// The configuration type that this level stands for. FindLastLocalizeEventLookup in
		/// Configurator returns it to report which level holds a localised event lookup.
		/// </summary>
		Type Level
		{
			get;
		}

		/// <summary>
		/// Load main <see cref="TokenLookup"/> object.
		/// The lookup is not a combined specialised and core
		/// lookup for the currently selected configuration.
		/// </summary>
		/// <param name="tokenLookupName">Token lookup resource name.</param>
		/// <returns>Token lookups.</returns>
		SortedResource<TokenLookup> LoadTokenLookups(string tokenLookupName);

		/// <summary>
		/// Load <see cref="CountryTokenLookup"/> lookups. During the load, the resource is stiched
		/// with any region lookup defined underneath. The stiching is based on token names. These are 
		/// not combined with global or core configurations. In case a token name is found in more than
		/// one country, the token arrangement and content is incorect.
		/// </summary>
		/// <param name="tokenLookupName">Token lookup resource name.</param>
		/// <returns>Token lookups.</returns>
		IEnumerable<CountryTokenLookup> LoadCountrySpottingLookups(string tokenLookupName);

		/// <summary>
		/// Load a dictionary of token name to lookups. The content if similar to
		/// LoadCountrySpottingLookups.
		/// </summary>
		/// <param name="tokenLookupName">Token name to lookup.</param>
		/// <returns>Dictionary of token name to lookups.</returns>
		IDictionary<string, IEnumerable<CountryTokenLookup>> LoadCountrySpottingLookupDictionary(string tokenLookupName);

		/// <summary>
		/// Gazetteer resources keyed by name, as stored for this configuration.
		/// </summary>
		IDictionary<string, GazetteerResource> LoadGazetteerTokens();
	}
}
