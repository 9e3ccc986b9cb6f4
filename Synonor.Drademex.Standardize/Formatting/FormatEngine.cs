using Synonor.Drademex.Standardize.Formatting.Validators;
using Synonor.Drademex.Standardize.Properties;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Synonor.Drademex.Standardize.Formatting
{
    /// <summary>
    /// Provides methods to format an ordered set of data through customizable
    /// format layout and line definitions. Also, allow creation of sessions
    /// handlers with configured events that triggered on a specific action.
    /// </summary>
    /// <example>
    /// <para>
    /// This example starts off creating the addresses into a sequence of
    /// elements, a test address will be use for this example.
    /// </para>
    /// <code>
    /// FormatEngine engine = new FormatEngine();
    /// 
    /// Element address = new Element("ADDRESS", "");
    /// address.AddSubElement("ADDRESSLINE1", "6th Floor");
    /// address.AddSubElement("ADDRESSLINE2", "3 Second Street");
    /// address.AddSubElement("ADDRESSLINE3", "London");
    /// address.AddSubElement("ADDRESSLINE4", "SW1 3YQ");
    /// address.AddSubElement("ADDRESSLINE5", "United Kingdom");
    /// </code>
    /// <para>
    /// Say we have a layout that looks like:
    /// </para>
    /// <para>
    /// ADDRESSLINE1 (empty line)
    /// </para>
    /// <para><![CDATA[ADDRESSLINE2 (Using + Indentation)]]></para>
    /// <para><![CDATA[ADDRESSLINE3]]></para>
    /// <para>
    /// ADDRESSLINE4 ADDRESSLINE5 (Using + Concatenation)
    /// </para>
    /// </example>
    /// <example>
    /// <para>
    /// In order to format the address, the element that was created above will
    /// be passed on to a session created through CreateSession. This will
    /// produce an array of strings, called "output" below.
    /// </para>
    /// <para>
    /// <b>
    /// Remarks: Format output count is equal to the number of lines in the
    /// given layout.
    /// </b>
    /// </para>
    /// </example>
    /// <example>
    /// <para>Using the output that produce from the example above:</para>
    /// <p>FormatOutput[0] = "";</p>
    /// <p>
    /// // Due to the indentation settings applied to this line array
    /// length (20).
    /// </p>
    /// <para>FormatOutput[1] = "     3 Second Street";</para>
    /// <para>FormatOutput[2] = "London";</para>
    /// <para>FormatOutput[3] = "SW1 3YQ United Kingdom";</para>
    /// <para>
    /// Again, the amount of lines inside the formatOutput are the same with
    /// the amount lines being provided in the layout list.
    /// </para>
    /// </example>
    public class FormatEngine
    {
        /// <summary>
        /// Each of the five event types has one default event. Every engine must have an event for
        /// each of these types before a session can be created.
        /// </summary>
        private static readonly List<IFormatEvent> _defaultEvents = GetDefaultEventList();
        /// <summary>
        /// Created by the engine constructor; each engine has its own event lookup.
        /// </summary>
        private Dictionary<int, IFormatEvent> _eventLookUp;
        private static readonly FormatLayoutValidator _validator = new FormatLayoutValidator();
        private readonly ILog _log = LogManager.GetLogger(typeof(FormatEngine));
        private List<FormatSession> _sessions = new List<FormatSession>();
        /// <summary>
        /// Created by the engine constructor with case-insensitive country keys; each engine has
        /// its own layouts.
        /// </summary>
        private Dictionary<string, FormatConfiguration> _defaultLayoutList;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the FormatEngine class.
        /// </summary>
        public FormatEngine()
            : this(new IFormatConfiguration[] { }, new IFormatEvent[] { })
        {

        }

        /// <summary>
        /// Creates a new instance of FormateEngine from the provided format
        /// configurations and format event.
        /// </summary>
        /// <param name="formatConfigurations">
        /// The global and/or country format layouts.
        /// </param>
        /// <param name="events">
        /// A list of <see cref="IFormatEvent"/>.
        /// </param>
        internal FormatEngine(IEnumerable<IFormatConfiguration> formatConfigurations, IEnumerable<IFormatEvent> events)
        {
            if (formatConfigurations == null)
            {
                _log.Error("formatConfigurations is null.");
                throw new ArgumentNullException("formatConfigurations");
            }
            if (events == null)
            {
                _log.Error("events is null.");
                throw new ArgumentNullException("events");
            }
            // Layouts are converted before events. A layout that fails validation stops
            // construction before any events are registered.
            ConvertToConfigurations(formatConfigurations);
            ConvertToEventList(events);
        }
        #endregion

        #region Internal
        /// <summary>
        /// Returns the engine's dictionary itself, not a copy, so adding through this property
        /// changes the lookup for this engine.
        /// </summary>
        internal IDictionary<int, IFormatEvent> FormatSeverityEvents
        {
            get
            {
                return _eventLookUp;
            }
        }

        internal IDictionary<string, IFormatConfiguration> FormatConfigurations
        {
            get
            {
                // Builds a new dictionary on each call. Entries are the same configuration
                // objects, and lookups on the copy are case-sensitive.
                return _defaultLayoutList.ToDictionary(x => x.Key, y => (IFormatConfiguration)y.Value);
            }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Creates <see cref="FormatSession"/>. The returned object should be
        /// store in the calling class to allow access.
        /// </summary>
        /// <returns>
        /// A new instance of <see cref="FormatSession"/>.
        /// </returns>
        public FormatSession CreateSession()
        {
            // When no events were supplied, the defaults are filled in on the first session so an
            // engine built with the parameterless constructor can still format.
            if (FormatSeverityEvents.Count.Equals(0))
            {
                _defaultEvents.ForEach(x =>
                    {
                        FormatSeverityEvents.Add(x.TypeId, x);
                    });
            }
            var triggeredEvents = FormatSeverityEvents.Select(x => x.Value.EventType);
            var remainingEventTypes = _defaultEvents.Select(x => x.EventType).Except(triggeredEvents);
            // Each default event type must be covered by some registered event, whatever its
            // TypeId. Types missing from the list are named in the exception.
            if (remainingEventTypes.Count() > 0)
                throw new FormatOperationException("Event list is incomplete for the following type: " + string.Join("; ", remainingEventTypes));

            FormatSession session = new FormatSession(this);
            // The engine keeps every session until RemoveSession is called.
            _sessions.Add(session);
            return session;
        }
        /// <summary>
        /// Dispose the format session.
        /// </summary>
        /// <param name="session"><see cref="FormatSession"/> to be disposed.</param>
        /// <remarks>
        /// The <see cref="FormatEngine"/> will not be able to profide additional format layout after the operation.
        /// </remarks>
        public void RemoveSession(FormatSession session)
        {
            if (session == null)
                throw new ArgumentNullException("session", "Session object should not be null.");
            // Removing a session the engine never created, or one already removed, is ignored.
            _sessions.Remove(session);
        }

        /// <summary>
        /// Add a global layout to the library. This will be use before any
        /// country-specific formatting if none match is found.
        /// </summary>
        /// <param name="defaultLayout">
        /// The name of the default layout.
        /// </param>
        /// <param name="layouts">
        /// A list of <see cref="IFormatLayout"/>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// defaultLayout or layouts is null.
        /// </exception>
        /// <exception cref="FormatOperationException">
        /// formatCountry, defaultLayout or layouts is empty. Or if layout's
        /// name conflict with an existing layout in the global layouts.
        /// </exception>
        public void AddGlobalLayouts(string defaultLayout, IEnumerable<IFormatLayout> layouts)
        {
           // Global layouts are stored under a reserved pseudo-country key, which country lookups
           // can fall back to.
           AddCountryLayouts("@GLOBAL@", defaultLayout, layouts);
        }

        /// <summary>
        /// Add a new country layout by providing a set of rules and the list
        /// of lines.
        /// </summary>
        /// <param name="formatCountry">
        /// The three-letter ISO country code pertains to the provided layouts.
        /// </param>
        /// <param name="defaultLayout">
        /// The name of the default layout.
        /// </param>
        /// <param name="layouts">
        /// A list of <see cref="IFormatLayout"/>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// defaultLayout or layouts is null.
        /// </exception>
        /// <exception cref="FormatOperationException">
        /// formatCountry, defaultLayout or layouts is empty. Or if layout's
        /// name conflict with an existing layout in other country layouts.
        /// </exception>
        public void AddCountryLayouts(string formatCountry, string defaultLayout, IEnumerable<IFormatLayout> layouts)
        {
            if (defaultLayout == null)
                throw new ArgumentNullException("defaultLayout");
            if (layouts == null)
                throw new ArgumentNullException("layouts");
            // Whitespace-only country codes are rejected as well as null and empty ones. The
            // defaultLayout and layouts arguments, by contrast, only have to be non-null.
            if (string.IsNullOrWhiteSpace(formatCountry))
                throw new ArgumentException("Format country is null or empty.","formatCountry");
            UpdateDefaultLayout(formatCountry, defaultLayout, layouts);
        }

        /// <summary>
        /// Adds a list of event type when any error or infos are return back for
        /// the given event arguments.
        /// </summary>
        /// <param name="events">
        /// A list of <see cref="IFormatEvent"/>.
        /// </param>
        public void AddEventList(IEnumerable<IFormatEvent> events)
        {
            if (events == null)
                throw new ArgumentNullException("events");
            
            // The sequence is copied first, so a lazy sequence is enumerated only once.
            foreach (IFormatEvent e in events.ToArray())
            {
                // A duplicate TypeId throws, but events added before it in the same call stay
                // registered.
                if (FormatSeverityEvents.ContainsKey(e.TypeId))
                    throw new FormatOperationException("Event Type Id already exist.");
                FormatSeverityEvents.Add(e.TypeId, e);
            }
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Messages come from resources, so their text can change without changing the event types.
        /// </summary>
        private static List<IFormatEvent> GetDefaultEventList()
        {
            return new List<IFormatEvent>
            {
                new FormatEvent(Resources.FormatEngineOutputLinesTruncated, EventType.OutputLinesTruncated, EventSeverity.Error),
                new FormatEvent(Resources.FormatEngineOutputLinesJoined, EventType.OutputLinesJoined, EventSeverity.Informational),
                new FormatEvent(Resources.FormatEngineOutputLinesExceedDimension, EventType.OutputLinesExceedDimension, EventSeverity.Error),
                new FormatEvent(Resources.FormatEngineOutputLinesIsEmpty, EventType.OutputLinesIsEmpty, EventSeverity.Error),
                new FormatEvent(Resources.FormatEngineFormattingDataUnderGlobal, EventType.FormattingDataUnderGlobal, EventSeverity.Warning)
            };
        }

        private void UpdateDefaultLayout(string formatCountry, string defaultLayout,
            IEnumerable<IFormatLayout> layouts)
        {
            // Every layout is validated before anything is stored, so one invalid layout leaves
            // the country's configuration unchanged.
            foreach (IFormatLayout item in layouts)
                _validator.Validate(item);
            FormatConfiguration lineLayout;
            // Country keys are compared case-insensitively, so codes differing only in case, for
            // example "gbr" and "GBR", refer to the same configuration.
            if (_defaultLayoutList.TryGetValue(formatCountry, out lineLayout))
            {
                // Names are compared case-sensitively here, while the default-layout lookup below
                // ignores case.
                IEnumerable<string> layoutNames = layouts.Select(x => x.Name);
                IEnumerable<string> existingLayouts = lineLayout.FormatLayouts.Select(x => x.Name);
                IEnumerable<string> result = layoutNames.Intersect(existingLayouts);
                if(result.Count() > 0)
                    throw new FormatOperationException("The following layout/s already exist: " + string.Join(";",result));
                // The new layouts are added before the default layout is checked. If that check
                // fails, the exception is thrown but the added layouts remain.
                lineLayout.AddLayouts(layouts);
                // For an existing country, an empty or unmatched default name throws instead of
                // keeping the previous default.
                if (lineLayout.FormatLayouts.Any(x => x.Name.Equals(defaultLayout, StringComparison.OrdinalIgnoreCase)))
                {
                    lineLayout.DefaultLayoutName = defaultLayout;
                    return;
                }
            }
            else
            {
                /*When default layout is not an empty string, the layout should be inside the given layouts.*/
                if (string.IsNullOrEmpty(defaultLayout))
                {
                    // For a new country, an empty default name is accepted without any layout
                    // being chosen as default.
                    lineLayout = new FormatConfiguration(formatCountry, string.Empty, layouts);
                    _defaultLayoutList.Add(formatCountry, lineLayout);
                    return;
                }
                else if (layouts.Any(x => x.Name.Equals(defaultLayout, StringComparison.OrdinalIgnoreCase)))
                {
                    lineLayout = new FormatConfiguration(formatCountry, defaultLayout, layouts);
                    _defaultLayoutList.Add(formatCountry, lineLayout);
                    return;
                }
            }
            throw new FormatOperationException("The selected default layout does not exist in the configured layout list.");
        }

        private void ConvertToConfigurations(IEnumerable<IFormatConfiguration> formatConfigurations)
        {
            _defaultLayoutList = new Dictionary<string, FormatConfiguration>(StringComparer.OrdinalIgnoreCase);
            foreach (IFormatConfiguration layouts in formatConfigurations.ToArray())
            {
                AddCountryLayouts(layouts.LayoutCountry, layouts.DefaultLayoutName, layouts.FormatLayouts);
            }
        }

        private void ConvertToEventList(IEnumerable<IFormatEvent> events)
        {
            _eventLookUp = new Dictionary<int, IFormatEvent>();
            AddEventList(events);
        }
        #endregion
    }
}
