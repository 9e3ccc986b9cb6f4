using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Synonor.Drademex.Standardize.Dal;

namespace Synonor.Drademex.Standardize.Model
{
	/// <summary>
	/// The DRADEMEX runtime context encapsulates all configuration and country definitions. It
	/// forms the runtime model for the standardizer. Transactions in the context are used
	/// for modification of the country configuration parts at runtime. Transactions in the
	/// context also affect other parts of the context.
	/// </summary>
	public interface IContext
	{
		/// <summary>
		/// Country country binding determines which country or language configuration is
		/// to be used for individually supported countries.
		/// </summary>
		CountryBinding CountryBinding
		{
			// The tree of language and country nodes. Moving a country changes this tree, which
			// must then be saved.
			get;
		}

		/// <summary>
		/// List of summarized country configuration. Gives quick overview of country spotting 
		/// and betting configuration without too much information.
		/// </summary>
		ReadOnlyCollection<CountryDetail> CountryDetailList
		{
			get;
		}

		/// <summary>
		/// The Descriptive Event Group is to be treated as read-only aside from the inner
		/// Performance Setting parameters. They are modified during runtime, each time they are loaded.
		/// </summary>
		DescriptiveEventGroup DescriptiveEventGroup
		{
			get;
		}

		/// <summary>
		/// The Global configuration is always loaded when the context is initialised. It
		/// is available, after successful initialisation, forthe life of the
		/// Standardization Engine. </summary>
		GlobalConfiguration GlobalConfiguration
		{
			get;
		}

		/// <summary>
		/// UserKnowledge records derived from the current knowledge pool indexed by lookup table.
		/// </summary>
		UserKnowledge UserKnowledge
		{
			// Rebuilt from the knowledge pool, so callers should not cache it across changes.
			get;
		}

		/// <summary>
		/// Load configuration for a particular country level configuration. This method
		/// automatically returns the effective configuration object.
		/// </summary>
		/// <param name="nodePaths">
		/// Country node and any parent language nodes which may be required to facilitate
		/// the load for.
		/// </param>
		/// <returns>Country or Language configuration.</returns>
		Configuration LoadConfiguration(CountryBindingNode[] nodePaths);
	}
}
