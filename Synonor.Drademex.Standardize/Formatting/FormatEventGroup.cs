/*
 * Holds the events that share one EventType. GetGroupedTransactions creates one group per type and
 * appends to Events, and the sampling XML writer reads the groups in that order.
 */
namespace Synonor.Drademex.Standardize.Formatting
{
    using System.Collections.Generic;

    public class FormatEventGroup
    {
        #region Fields

        private EventType _eventType;
        private IList<IFormatEvent> _events;

        #endregion

        #region Constructor

        public FormatEventGroup(EventType eventType)
        {
            _eventType = eventType;
            _events = new List<IFormatEvent>();
        }

        #endregion

        #region Properties

        public EventType EventType
        {
            get
            {
                return this._eventType;
            }

            set
            {
                this._eventType = value;
            }
        }

        /// <summary>
        /// There is no setter, so the constructor's list stays the same instance and callers add to
        /// it directly.
        /// </summary>
        public IList<IFormatEvent> Events
        {
            get
            {
                return this._events;
            }
        }
        #endregion
    }
}
