/*
 * Outcome of formatting: the produced lines, the applied layout, the raised events and the
 * line-count and line-length limits.
 */
using System;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Formatting
{
    public interface IFormatResult
    {
        
        int FormatMaxLine { get; }
        int FormatMaxLength { get; }
        string AppliedLayout { get; }
        ReadOnlyCollection<IFormatEvent> EventList { get; }
        ReadOnlyCollection<String> FormattedLines { get; }

    }
}
