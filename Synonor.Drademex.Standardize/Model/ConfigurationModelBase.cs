using System;

namespace Synonor.Drademex.Standardize.Model
{
	/// <summary>
	/// Base implementation of Configuration model 
	/// Instantied by the Dic.
	/// </summary>
	[Serializable]
	public abstract class ConfigurationModelBase : ModelBase
	{
		private Configuration _configuration;

		/// <summary>
		/// Gets or sets the configuration.
		/// </summary>
		/// <value>The configuration.</value>
		public Configuration Configuration
		{
			// May be null until the owner assigns it; nothing here checks it.
			get { return _configuration; }
			set { _configuration = value; }
		}
	}
}
