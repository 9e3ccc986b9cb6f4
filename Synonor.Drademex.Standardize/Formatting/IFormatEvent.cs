/*
 * Describes an event raised during formatting, carrying its kind, numeric id, severity, the input
 * it concerns and the lines formatted so far.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Formatting
{
    public interface IFormatEvent
    {
        EventType EventType { get; }
        int TypeId { get; }
        string Description { get; }
        EventSeverity Severity { get; set; }
        IFormatInput FormatInput { get; set; }
        ReadOnlyCollection<string> FormattedLines { get; }
        void AddFormattedLines(IEnumerable<string> formattedLines);
    }

    public enum EventSeverity
    {
        Error,
        Warning,
        Informational
    }

    public enum EventType
    {
        None = 0,
        /// <summary>
        /// Members without a value count up by one, so OutputLinesJoined through
        /// FormattingDataUnderGlobal take 74 to 77 in order.
        /// </summary>
        OutputLinesTruncated = 73,
        OutputLinesJoined,
        OutputLinesExceedDimension,
        OutputLinesIsEmpty,
        FormattingDataUnderGlobal,
    }
}
