/*
 * Holds one country's list of format layouts together with the name of its default layout. The
 * constructor rejects null arguments and copies the given layouts into a private list. AddLayout
 * and AddLayouts only append and do not check for duplicate names. FormatLayouts returns a
 * read-only wrapper over that same list, so layouts added later show up in it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Synonor.Drademex.Standardize.Formatting
{
    internal class FormatConfiguration : IFormatConfiguration
    {
        #region Private field
        private List<IFormatLayout> _formatLayouts = new List<IFormatLayout>();
        private string _defaultLayout;
        #endregion
        #region Constructor
        public FormatConfiguration(string country, string defaultLayoutName, IEnumerable<IFormatLayout> layouts)
        {
            if (country == null)
                throw new ArgumentNullException("country");
            if (defaultLayoutName == null)
                throw new ArgumentNullException("defaultLayoutName");
            if (layouts == null)
                throw new ArgumentNullException("layouts");
            // AddRange enumerates the caller's sequence once, so later changes to that sequence
            // are not seen here.
            _formatLayouts.AddRange(layouts);
            this.LayoutCountry = country;
            this.DefaultLayoutName = defaultLayoutName;
        }
        #endregion
        #region Public Method
        #region IFormatConfiguration Member
        public string LayoutCountry { get; private set; }

        /// <summary>
        /// The setter does no checks, so null or a name that matches no layout can be stored.
        /// </summary>
        public string DefaultLayoutName
        {
            get
            {
                return _defaultLayout;
            }
            set
            {
                _defaultLayout = value;
            }
        }

        public ReadOnlyCollection<IFormatLayout> FormatLayouts
        {
            // The result cannot be modified, but it is not a snapshot: it reflects every later
            // AddLayout or AddLayouts call.
            get { return _formatLayouts.AsReadOnly(); }
        }
        #endregion
        public void AddLayout(IFormatLayout layout)
        {
            if (layout == null)
                throw new ArgumentNullException("layout");
            _formatLayouts.Add(layout);
        }

        public void AddLayouts(IEnumerable<IFormatLayout> layouts)
        {
            if (layouts == null)
                throw new ArgumentNullException("layouts");
            _formatLayouts.AddRange(layouts);
        }
        #endregion
    }
}
