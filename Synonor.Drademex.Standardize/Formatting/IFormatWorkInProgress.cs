using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Synonor.Drademex.Standardize.Formatting
{
    interface IFormatWorkInProgress
    {
        /// <summary>
        /// The applied layout name, which is determined by the engine. Returns empty string if none has been applied.
        /// </summary>
        string AppliedLayout { get; set; }
        /// <summary>
        /// Formatted lines that are created by applying format layout. Returns empty-collection if none has been created.
        /// </summary>
        ReadOnlyCollection<string> FormattedLines { get; }
        /// <summary>
        /// Events that previously occurred during the formatting.
        /// </summary>
        ReadOnlyCollection<KeyValuePair<System.Type, IFormatEvent>> Events { get; }

        /// <summary>
        /// Line numbers identify slots. Adding an existing number replaces the content of that
        /// slot.
        /// </summary>
        void AddOrUpdateFormattedLine(int lineNumber, string lineContent);
        void RemoveFormattedLine(int lineNumber);
        /// <summary>
        /// Returns false when no line exists at that number. This is the way to test for a line
        /// without an exception.
        /// </summary>
        bool TryGetFormattedLine(int lineNumber, out string lineContent);
        /// <summary>
        /// Saves a created IFormattingEvent to the collection Events. Only one occurrence of the Event, which has the same IFormattingEvent.SenderType, can exists in the collection.
        /// </summary>
        /// <returns>The IFormattingEvent if it has been created before.</returns>
        IFormatEvent AddEvent(object sender, IFormatEvent formattingEvent);
    }
}
