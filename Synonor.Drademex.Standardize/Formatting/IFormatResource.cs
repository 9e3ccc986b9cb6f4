using System.Collections.Generic;

namespace Synonor.Drademex.Standardize.Formatting
{
    /// <summary>
    /// Defines all the details that are included within the formatting layout configuration file.
    /// </summary>
    internal interface IFormatResource
    {
        #region Properties

        /// <summary>
        /// Gets the list of layout nominations that each country should use when formatting results.
        /// </summary>
        IDictionary<string, string> LayoutNominations { get; }

        /// <summary>
        /// Gets the list of format configurations that have been loaded (each country will have one of these).
        /// </summary>
        IDictionary<string, IFormatConfiguration> FormatConfigurations { get; }

        /// <summary>
        /// Gets the list of formating events.
        /// </summary>
        IDictionary<int, IFormatEvent> EventDefinitions { get; }

        /// <summary>
        /// The maximum number of lines read from the formatting resource.
        /// </summary>
        int NumberOfLine { get; }

        /// <summary>
        /// The maximum line length read from the formatting resource.
        /// </summary>
        int Length { get; }

        #endregion
    }
}
