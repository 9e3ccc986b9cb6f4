using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Formatting
{
    /// <summary>
    /// Represents a format event, which will become a success or failure event report during the format process.
    /// </summary>
    public class FormatEvent : IFormatEvent
    {
        #region privated member

        private List<string> _formattedLines;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatEvent"/> class.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="eventSeverity">The event severity.</param>
        /// <exception cref="System.ArgumentException">Description is null or empty. - description</exception>
        public FormatEvent(string description,
            EventType eventType,
            EventSeverity eventSeverity)
        {
            // A description is required because the session uses it as the key for its statistics.
            if (String.IsNullOrEmpty(description))
            {
                throw new ArgumentException("Description is null or empty.", "description");
            }
            
            Description = description;
            EventType = eventType;
            Severity = eventSeverity;
            _formattedLines = new List<string>();
        }

        #region public members

        /// <summary>
        /// Gets or sets the type of the format event.
        /// </summary>
        /// <value>
        /// The type of the event.
        /// </value>
        public EventType EventType
        {
            get; private set;
        }

        /// <summary>
        /// Gets the type id.
        /// </summary>
        /// <value>The type id.</value>
        public int TypeId
        {
            get
            {
                return (int)EventType;
            }
        }

        /// <summary>
        /// Gets or sets the format event description.
        /// </summary>
        /// <value>
        /// The format event description.
        /// </value>
        public string Description
        {
            get; private set;
        }

        /// <summary>
        /// The event severity
        /// </summary>
        /// <value>The severity.</value>
        public EventSeverity Severity
        {
            // Severity is settable after construction, which changes the statistic bucket the
            // session chooses if it is changed before AddMultipleEvents.
            get; set;
        }

        /// <summary>
        /// The format input
        /// </summary>
        /// <value>The format input.</value>
        public IFormatInput FormatInput
        {
            get; set;
        }

        /// <summary>
        /// Gets the lines formatted.
        /// </summary>
        /// <value>The lines formatted.</value>
        public ReadOnlyCollection<string> FormattedLines
        {
            get
            {
                return _formattedLines.AsReadOnly();
            }
        }

        /// <summary>
        /// Adds the formatted lines.
        /// </summary>
        /// <param name="formattedLines">The formatted lines.</param>
        /// <exception cref="System.ArgumentNullException">formattedLines</exception>
        public void AddFormattedLines(IEnumerable<string> formattedLines)
        {
            if (formattedLines == null)
            {
                throw new ArgumentNullException("formattedLines");
            }
            
            // Lines are appended, so calling this more than once accumulates lines rather than
            // replacing them.
            _formattedLines.AddRange(formattedLines);
        }
        #endregion
    }
}
