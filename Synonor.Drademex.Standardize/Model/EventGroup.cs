using System.Collections.Generic;
using Synonor.Drademex.Standardize.Standardization;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Represents a named group of events.
    /// </summary>
    public class EventGroup
    {
        private string _name;
        /// <summary>
        /// The list is exposed directly through Events, so callers add to and remove from it in
        /// place.
        /// </summary>
        private IList<StandardizeEvent> _events;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventGroup"/>.
        /// </summary>
        public EventGroup(string name)
        {
            Name = name;
            _events = new List<StandardizeEvent>();
        }

        /// <summary>
        /// Gets or sets the name of the event group.
        /// </summary>
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// Gets the list of <see cref="StandardizeEvent"/> in this group.
        /// </summary>
        public IList<StandardizeEvent> Events => _events;
    }
}
