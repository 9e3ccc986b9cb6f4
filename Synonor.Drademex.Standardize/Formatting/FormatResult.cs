using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;
using System.Linq;

namespace Synonor.Drademex.Standardize.Formatting
{
    /// <summary>
    /// Represents a result of the format process.
    /// </summary>
    public class FormatResult : IFormatResult
    {
        #region private members

        /// <summary>
        /// List of format events
        /// </summary>
        private List<IFormatEvent> _eventList;

        /// <summary>
        /// List of formatted lines
        /// </summary>
        private List<string> _formattedLines;

        private int _numberOfLines;

        private int _length;
        private string _formattedLayoutName;
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="FormatResult"/> class.
        /// </summary>
        public FormatResult()
        {
            _formattedLines = new List<string>();
            _eventList = new List<IFormatEvent>();
        }

        #region public methods

        /// <summary>
        /// Gets the event list.
        /// </summary>
        /// <value>The event list.</value>
        public ReadOnlyCollection<IFormatEvent> EventList
        {
            get
            {
                return _eventList.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the formatted lines.
        /// </summary>
        /// <value>The formatted lines.</value>
        public ReadOnlyCollection<string> FormattedLines
        {
            get
            {
                return _formattedLines.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the line.
        /// </summary>
        /// <value>The line.</value>
        public int FormatMaxLine
        {
            get
            {
                return _numberOfLines;
            }
            internal set
            {
                _numberOfLines = value;
            }
        }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>The length.</value>
        public int FormatMaxLength
        {
            get
            {
                return _length;
            }
            internal set
            {
                _length = value;
            }
        }

        /// <summary>
        /// Gets the applied layout.
        /// </summary>
        /// <value>The applied layout.</value>
        public string AppliedLayout
        {
            get
            {
                return _formattedLayoutName;
            }
            internal set { _formattedLayoutName = value; }

        }

        #endregion 

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            StringBuilder resultBuilder = new StringBuilder();
            resultBuilder.AppendLine();
            resultBuilder.AppendLine("[Format result Dimension]");
            resultBuilder.AppendFormat("Line = {0}", _numberOfLines);
            resultBuilder.AppendLine();
            resultBuilder.AppendFormat("Length = {0}", _length);
            resultBuilder.AppendLine();
            resultBuilder.AppendFormat("Applied layout = {0}", _formattedLayoutName);
            resultBuilder.AppendLine();
            resultBuilder.AppendLine();
            resultBuilder.AppendLine("[Format result]");
            foreach(var line in _formattedLines)
            {
                resultBuilder.AppendLine(line);
            }
            resultBuilder.AppendLine();
            resultBuilder.AppendLine("[FormatProcess raise events]");
            // Events are listed in TypeId order, not in the order they were inserted.
            foreach (var result in _eventList.OrderBy(item => item.TypeId))
            {
                resultBuilder.AppendLine(result.EventType.ToString());
            }

            return resultBuilder.ToString();
        }

        #region internal methods

        /// <summary>
        /// Inserts the formatted line.
        /// </summary>
        /// <param name="formattedLine">The formatted line.</param>
        internal void InsertFormattedLine(string formattedLine)
        {
            _formattedLines.Add(formattedLine);
        }

        /// <summary>
        /// Inserts the event.
        /// </summary>
        /// <param name="eventToAdd">The event to add.</param>
        internal void InsertEvent(IFormatEvent eventToAdd)
        {
            // Only one event per TypeId is kept; a later event of the same type is dropped, even
            // if its severity or description differs.
            if(_eventList.Any(e => e.TypeId == eventToAdd.TypeId))
            {
                return;
            }

            _eventList.Add(eventToAdd);
        }

        /// <summary>
        /// Inserts the events.
        /// </summary>
        /// <param name="eventList">The event list.</param>
        internal void InsertEvents(IEnumerable<IFormatEvent> eventList)
        {
            foreach (var eventToAdd in eventList)
			{
                // Duplicates are found by EventType here rather than TypeId; both come from the
                // same enum value in FormatEvent. Duplicates within the passed list are also
                // removed because each one is checked against the growing list.
                if(!_eventList.Any(e => e.EventType.Equals(eventToAdd.EventType)))
                {
                    _eventList.Add(eventToAdd);
                }
			}
        }

        #endregion
    }
}
