using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Contains all the <see cref="DescriptiveEvent"/> that belongs to the same configuration level.
    /// </summary>
    [Serializable]
    public class DescriptiveEventGroup : ModelBase
    {
        /// <summary>
        /// Keyed by the event number assigned in AddEvent, so keys stay unique only while the group
        /// never removes an event.
        /// </summary>
        private IDictionary<uint, DescriptiveEvent> _descriptiveEvents;

        /// <summary>
        /// Initializes a new instance of the <see cref="DescriptiveEventGroup"/> class.
        /// </summary>
        public DescriptiveEventGroup()
        {
            _descriptiveEvents = new Dictionary<uint, DescriptiveEvent>();
        }

        /// <summary>
        /// Gets the maximum number of <see cref="DescriptiveEvent"/>, which can be added in an instance of <see cref="DescriptiveEventGroup"/> class.<br/>
        /// This is by design as each event needs a unique event number.
        /// </summary>
        [CLSCompliant(false)]
        public static uint MaxEventCount => 320;

        /// <summary>
        /// Gets the <see cref="DescriptiveEvent"/>.
        /// </summary>
        [CLSCompliant(false)]
        public ReadOnlyDictionary<uint, DescriptiveEvent> DescriptiveEvents => new ReadOnlyDictionary<uint, DescriptiveEvent>(_descriptiveEvents);

        /// <summary>
        /// Adds the event.
        /// </summary>
        /// <param name="descriptiveEvent">The event.</param>
        public void AddEvent(DescriptiveEvent descriptiveEvent)
        {
            if (descriptiveEvent == null)
            {
                throw new ArgumentNullException(nameof(descriptiveEvent));
            }

            // Numbers are handed out as Count + 1, so events are numbered 1, 2, 3 in insertion
            // order and at most 320 can be held; the 321st call throws.
            if (_descriptiveEvents.Count < MaxEventCount)
            {
                // This overwrites any Number the caller set; the event's number always equals its
                // position in this group.
                descriptiveEvent.Number = (uint)(_descriptiveEvents.Count + 1);
                _descriptiveEvents.Add(descriptiveEvent.Number, descriptiveEvent);
            }
            else
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Not allowed to add more than {0} events.", MaxEventCount));
            }
        }
    }
}
