/*
 * Holds the changing state of one formatting run: the chosen layout name, the events tagged with
 * the type that raised them, and the formatted lines keyed by line number. Lines live in a sorted
 * dictionary, so FormattedLines returns a new read-only list of the values in ascending line
 * order, without the numbers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Synonor.Drademex.Standardize.Formatting
{
    internal class FormatWorkInProgress : IFormatWorkInProgress
    {
        private string _formattedLayoutName;
        private List<KeyValuePair<Type, IFormatEvent>> _eventList;
        private SortedDictionary<int, string> _formattedLines;

        public FormatWorkInProgress()
        {
            _eventList = new List<KeyValuePair<Type, IFormatEvent>>();
            _formattedLines = new SortedDictionary<int, string>();
        }

        public string AppliedLayout
        {
            get { return _formattedLayoutName; }
            set { _formattedLayoutName = value; }
        }

        public ReadOnlyCollection<string> FormattedLines
        {
            get { return _formattedLines.Values.ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<KeyValuePair<Type, IFormatEvent>> Events
        {
            get { return _eventList.AsReadOnly(); }
        }

        /// <summary>
        /// Returns the same event so callers can use it inline; a null sender fails at GetType.
        /// </summary>
        public IFormatEvent AddEvent(object sender, IFormatEvent formattingEvent)
        {
            _eventList.Add(new KeyValuePair<Type, IFormatEvent>(sender.GetType(), formattingEvent));
            return formattingEvent;
        }

        /// <summary>
        /// Negative numbers are rejected; an existing number is overwritten rather than added
        /// twice.
        /// </summary>
        public void AddOrUpdateFormattedLine(int lineNumber, string lineContent)
        {
            if (lineNumber < 0)
            {
                throw new ArgumentOutOfRangeException("lineNumber", "Line number must be greater or equals to zero.");
            }

            if (_formattedLines.ContainsKey(lineNumber))
            {
                _formattedLines[lineNumber] = lineContent;
            }
            else
            {
                _formattedLines.Add(lineNumber, lineContent);
            }
        }

        /// <summary>
        /// Removing a number that is not present does nothing.
        /// </summary>
        public void RemoveFormattedLine(int lineNumber)
        {
            if (lineNumber < 0)
            {
                throw new ArgumentOutOfRangeException("lineNumber", "Line number must be greater or equals to zero.");
            }

            _formattedLines.Remove(lineNumber);
        }

        public bool TryGetFormattedLine(int lineNumber, out string lineContent)
        {
            if (lineNumber < 0)
            {
                throw new ArgumentOutOfRangeException("lineNumber", "Line number must be greater or equals to zero.");
            }

            return _formattedLines.TryGetValue(lineNumber, out lineContent);
        }
    }
}
