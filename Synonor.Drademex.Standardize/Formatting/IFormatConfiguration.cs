/*
 * Per-country formatting settings: the available layouts and the name of the one used by default.
 */
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Formatting
{
    public interface IFormatConfiguration
    {
        string LayoutCountry  { get; }
        string DefaultLayoutName { get; }
        ReadOnlyCollection<IFormatLayout> FormatLayouts { get; }
    }
}
