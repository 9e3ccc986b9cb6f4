using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Security;
using System.Linq;
using log4net;
using System.IO;
using System.Globalization;
using Synonor.Drademex.Standardize.Properties;
using Synonor.Drademex.Standardize.Report;

namespace Synonor.Drademex.Standardize.Formatting
{
    /// <summary>
    /// Represents a format session.
    /// </summary>
    public class FormatSession
    {
        #region private constants

        /// <summary>
        /// The default output file
        /// </summary>
        private const string DEFAULT_OUTPUT_FILE = "FormatReportFile";

        /// <summary>
        /// The default event sampling XML file
        /// </summary>
        private const string DEFAULT_EVENT_SAMPLING_XML_FILE = "FormatEventSampling.xml";

        /// <summary>
        /// The default country sampling XML file
        /// </summary>
        private const string DEFAULT_COUNTRY_SAMPLING_XML_FILE = "FormatCountrySampling.xml";

        /// <summary>
        /// The default event statistic report file
        /// </summary>
        private const string DEFAULT_EVENT_STATISTIC_REPORT_FILE = "FormatEventStatistic.html";
        
        /// <summary>
        /// The default number of event samples
        /// </summary>
        private const int DEFAULT_NUMBER_OF_EVENT_SAMPLES = 20;

        #endregion

        #region private variables

        /// <summary>
        /// The format engine
        /// </summary>
        private FormatEngine _engine;

        /// <summary>
        /// The is collect event detail
        /// </summary>
        private bool _isCollectEventDetail;

        /// <summary>
        /// The report output path
        /// </summary>
        private string _reportOutputPath;

        /// <summary>
        /// The number of records
        /// </summary>
        private int _numberOfRecords;

        /// <summary>
        /// The event list
        /// </summary>
        private List<IFormatEvent> _eventList;

        /// <summary>
        /// The event sample list
        /// </summary>
        private List<IFormatEvent> _eventSampleList;

        /// <summary>
        /// The event sample count list
        /// </summary>
        private Dictionary<EventType, int> _eventSampleCountList;

        /// <summary>
        /// The error event statistic list
        /// </summary>
        private Dictionary<string, int> _errorEventStatisticList;

        /// <summary>
        /// The warning event statistic list
        /// </summary>
        private Dictionary<string, int> _warningEventStatisticList;

        /// <summary>
        /// The information event statistic list
        /// </summary>
        private Dictionary<string, int> _infoEventStatisticList;

        /// <summary>
        /// The country sample list
        /// </summary>
        private List<KeyValuePair<IFormatInput, IFormatResult>> _countrySampleList;

        /// <summary>
        /// The country sample count list
        /// </summary>
        private Dictionary<string, int> _countrySampleCountList;

        /// <summary>
        /// The log
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger(typeof(FormatSession));

        #pragma warning disable 1591
        /// <summary>
        /// Guards the event list, statistics, samples and record count that AddMultipleEvents
        /// updates.
        /// </summary>
        private object eventListLock = new object();

        /// <summary>
        /// A separate lock for country samples, so recording samples doesn't wait on event
        /// bookkeeping.
        /// </summary>
        private object resultListLock = new object();        
        #pragma warning restore 1591
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatSession"/> class.
        /// </summary>
        /// <param name="engine">The engine.</param>
        /// <exception cref="System.ArgumentNullException">engine</exception>
        public FormatSession(FormatEngine engine)
        {
            if(engine == null)
            {
                throw new ArgumentNullException("engine");
            }
            // Each session keeps its own engine, which its members and helpers read.
            _engine = engine;
            // Country codes used as nomination keys match case-insensitively; the "@ALL@" key
            // shares this dictionary.
            LayoutNominations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Reports go to the user's temp folder until a path that passes the write check is
            // set.
            _reportOutputPath = Path.GetTempPath();
            _eventList = new List<IFormatEvent>();
            _errorEventStatisticList = new Dictionary<string, int>();
            _warningEventStatisticList = new Dictionary<string, int>();
            _infoEventStatisticList = new Dictionary<string, int>();
            _eventSampleList = new List<IFormatEvent>();
            _eventSampleCountList = new Dictionary<EventType, int>();
            _countrySampleList = new List<KeyValuePair<IFormatInput, IFormatResult>>();
            // Sample counts per country ignore case, so "de" and "DE" share the same sample limit.
            _countrySampleCountList = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is collect event detail.
        /// </summary>
        /// <value><c>true</c> if this instance is collect event detail; otherwise, <c>false</c>.</value>
        public bool IsCollectEventDetail
        {
            get
            {
                return _isCollectEventDetail;
            }
            set
            {
                _isCollectEventDetail = value;
            }
        }

        /// <summary>
        /// Gets or sets the report output path.
        /// </summary>
        /// <value>The report output path.</value>
        public string ReportOutputPath
        {
            get
            {
                return _reportOutputPath;
            }
            set
            {
                // A path that fails the permission demand is ignored without any error, and the
                // previous path stays in use.
                if (VerifyAccessRight(value))
                {
                    _reportOutputPath = value;
                }
            }
        }

        /// <summary>
        /// Gets the format layout nominations.
        /// </summary>
        /// <value>The format layout nominations.</value>
        public Dictionary<string, string> LayoutNominations { get; private set; }

        /// <summary>
        /// Gets the format severity events.
        /// </summary>
        /// <value>The format severity events.</value>
        public IDictionary<int, IFormatEvent> FormatSeverityEvents
        {
            get
            {
                return _engine.FormatSeverityEvents;
            }
        }

        /// <summary>
        /// Gets the format configurations.
        /// </summary>
        /// <value>The format configurations.</value>
        public IDictionary<string, IFormatConfiguration> FormatConfigurations
        {
            get
            {
                return _engine.FormatConfigurations;
            }
        }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>The length.</value>
        public int Length
        {
            get; private set;
        }

        /// <summary>
        /// Gets the number of line.
        /// </summary>
        /// <value>The number of line.</value>
        public int NumberOfLine
        {
            get; private set;
        }

        /// <summary>
        /// Configures the layout dimension.
        /// </summary>
        /// <param name="length">The length.</param>
        /// <param name="numberOfLine">The number of line.</param>
        /// <exception cref="Synonor.Drademex.Standardize.Formatting.FormatOperationException">
        /// Format Session: Layout dimensions has been set.
        /// or
        /// Format Session: Length must not less than one.
        /// or
        /// Format Session: Number of lines must not less than one.
        /// or
        /// Format Session: Length exceeds maximum value {0}.
        /// or
        /// Format Session: Number of lines exceeds maximum value {0}.</exception>
        public void ConfigureLayoutDimension(int length, int numberOfLine)
        {
            // The dimensions can be set only once; zero means not configured, which works because
            // the accepted range starts at 1.
            if (Length != 0 || NumberOfLine != 0)
            {
                throw new FormatOperationException("Format Session: Layout dimensions has been set.");
            }
            if (length < 1)
            {
                throw new FormatOperationException("Format Session: Length must not less than one.");
            }
            if (numberOfLine < 1)
            {
                throw new FormatOperationException("Format Session: Number of lines must not less than one.");
            }
            // Allowed range: length 1 to 150, lines 1 to 15.
            if (length > 150)
            {
                throw new FormatOperationException(string.Format(CultureInfo.InvariantCulture, "Format Session: Length exceeds maximum value {0}.", 150));
            }
            if (numberOfLine > 15)
            {
                throw new FormatOperationException(string.Format(CultureInfo.InvariantCulture, "Format Session: Number of lines exceeds maximum value {0}.", 15));
            }
            Length = length;
            NumberOfLine = numberOfLine;
        }

        /// <summary>
        /// Adds the layout using layout name.
        /// </summary>
        /// <param name="layoutName">Name of the layout.</param>
        /// <exception cref="System.ArgumentNullException">layoutName</exception>
        /// <exception cref="Synonor.Drademex.Standardize.Formatting.FormatOperationException">Format Session: [All Countries] is already set with layout.</exception>
        public void SetLayout(string layoutName)
        {
            if (string.IsNullOrEmpty(layoutName))
            {
                throw new ArgumentNullException("layoutName");
            }

            // Only one all-countries nomination is allowed; it sits in the same dictionary as the
            // per-country entries under a reserved key.
            if (LayoutNominations.ContainsKey("@ALL@"))
            {
                throw new FormatOperationException("Format Session: [All Countries] is already set with layout.");
            }

            // The stored value is the layout name as it is written in the configuration, not as
            // the caller typed it.
            string nominatedLayout = GetLayoutForAllCountries(layoutName);

            LayoutNominations.Add("@ALL@", nominatedLayout);
        }

        /// <summary>
        /// Adds the layout using layout name for specified country.
        /// </summary>
        /// <param name="layoutName">Name of the layout.</param>
        /// <param name="countryCode">The country code.</param>
        /// <exception cref="System.ArgumentNullException">
        /// layoutName
        /// or
        /// countryCode
        /// </exception>
        /// <exception cref="Synonor.Drademex.Standardize.Formatting.FormatOperationException">Format Session: [{0}] country code is already set with layout.</exception>
        public void SetCountryLayout(string layoutName, string countryCode)
        {
            if (string.IsNullOrEmpty(layoutName))
            {
                throw new ArgumentNullException("layoutName");
            }

            if (string.IsNullOrEmpty(countryCode))
            {
                throw new ArgumentNullException("countryCode");
            }

            if (LayoutNominations.ContainsKey(countryCode))
            {
                throw new FormatOperationException("Format Session: [" + countryCode + "] country code is already set with layout.");
            }

            string nominatedLayout = string.Empty;

            // A country without its own configuration falls back to the "@GLOBAL@" configuration.
            // If the country is configured but doesn't have the layout, this throws and doesn't
            // fall back.
            if (IsCountryConfigAvailable(countryCode))
            {
                nominatedLayout = GetLayoutFormat(countryCode, layoutName);
            }
            else
            {
                nominatedLayout = GetLayoutFormat("@GLOBAL@", layoutName);
            }

            LayoutNominations.Add(countryCode, nominatedLayout);
        }

        /// <summary>
        /// Creates a transaction.
        /// </summary>
        /// <returns>New instance of Transaction.</returns>
        /// <exception cref="Synonor.Drademex.Standardize.Formatting.FormatOperationException">Layout Dimension is not configured.</exception>
        public FormatTransaction CreateTransaction()
        {
            _log.Debug("Format Session: CreateTransaction");

            // Transactions need ConfigureLayoutDimension to have been called first.
            if(Length < 1 || NumberOfLine < 1)
            {
                throw new FormatOperationException("Layout Dimension is not configured.");
            }

            return new FormatTransaction(this);
        }

        /// <summary>
        /// Gets the list of format events captured from format process.
        /// </summary>
        /// <returns>
        /// The array of format events.
        /// </returns>
        public IFormatEvent[] GetEventList()
        {
            // The snapshot is taken without eventListLock, so it can race with AddMultipleEvents
            // on other threads.
            return _eventList.AsReadOnly().ToArray();
        }

        /// <summary>
        /// Generates the event statistic report.
        /// </summary>
        /// <returns>Absolute path of generated file</returns>
        public string GenerateEventStatisticReport()
        {
            return FormatEventAnalysis.GenerateEventStatisticReport(_reportOutputPath,
                                                                        DEFAULT_EVENT_STATISTIC_REPORT_FILE,
                                                                        _errorEventStatisticList, _warningEventStatisticList,
                                                                        _infoEventStatisticList, _numberOfRecords);
        }

        /// <summary>
        /// Generates the event sampling data.
        /// </summary>
        /// <returns>Absolute path of generated file</returns>
        public string GenerateEventSamplingData()
        {
            return FormatEventAnalysis.GenerateEventSamplingXml(_reportOutputPath, DEFAULT_EVENT_SAMPLING_XML_FILE,
                                                                    _eventSampleList);
        }

        /// <summary>
        /// Generates the country sampling data.
        /// </summary>
        /// <returns>Absolute path of generated file</returns>
        public string GenerateCountrySamplingData()
        {
            return FormatEventAnalysis.GenerateCountrySamplingXml(_reportOutputPath, DEFAULT_COUNTRY_SAMPLING_XML_FILE,
                                                                  _countrySampleList);
        }

        /// <summary>
        /// Generates the report.
        /// </summary>
        /// <param name="xsltType">Type of the XSLT.</param>
        /// <param name="xmlDataFilePath">The XML data file path.</param>
        /// <param name="reportName">Name of the report.</param>
        /// <returns>Absolute path of generated file</returns>
        public string GenerateReport(DefaultXslt xsltType, string xmlDataFilePath, string reportName)
        {
            string filepath = ReportGenerator.GetDefaultXSLT(xsltType);

            return GenerateReport(filepath, xmlDataFilePath, reportName);
        }

        /// <summary>
        /// Generates the report.
        /// </summary>
        /// <param name="xsltFilePath">The XSLT file path.</param>
        /// <param name="xmlDataFilePath">The XML data file path.</param>
        /// <param name="reportName">Name of the report.</param>
        /// <returns>Absolute path of generated file</returns>
        public string GenerateReport(string xsltFilePath, string xmlDataFilePath, string reportName)
        {
            return ReportGenerator.GenerateHtmlReport(xsltFilePath, xmlDataFilePath, _reportOutputPath, reportName);
        }

        /// <summary>
        /// Generates the report using custom XSLT.
        /// </summary>
        /// <param name="xsltFilePath">The XSLT file path.</param>
        /// <param name="xmlDataFilePath">The XML data file path.</param>
        /// <returns>Absolute path of generated file</returns>
        public string GenerateReport(string xsltFilePath, string xmlDataFilePath)
        {
            return GenerateReport(xsltFilePath, xmlDataFilePath, DEFAULT_OUTPUT_FILE);
        }

        /// <summary>
        /// Generates the report using a default XSLT.
        /// </summary>
        /// <param name="xsltType">Type of the XSLT.</param>
        /// <param name="xmlDataFilePath">The XML data file path.</param>
        /// <returns>Absolute path of generated file</returns>
        public string GenerateReport(DefaultXslt xsltType, string xmlDataFilePath)
        {
            return GenerateReport(xsltType, xmlDataFilePath, DEFAULT_OUTPUT_FILE);
        }

        /// <summary>
        /// Adds the multiple events.
        /// </summary>
        /// <param name="eventsToAdd">The events to add.</param>
        /// <param name="formattedLines">The formatted lines.</param>
        /// <returns>Number of events added</returns>
        internal int AddMultipleEvents(IEnumerable<IFormatEvent> eventsToAdd, IList<string> formattedLines)
        {
            int eventsAdded = 0;
            lock (eventListLock)
            {
                foreach (var eventItem in eventsToAdd)
                {
                    // The lines are attached to every event, whether or not event detail is being
                    // collected.
                    eventItem.AddFormattedLines(formattedLines);
                    // The detailed event list grows only when IsCollectEventDetail is set, but
                    // statistics and samples are always updated.
                    if (_isCollectEventDetail)
                    {
                        _eventList.Add(eventItem);
                        eventsAdded++;
                    }
                    UpdateEventStatistic(eventItem);
                    UpdateEventSample(eventItem);
                }
                // Each call counts as one record, including calls with no events; the statistic
                // report uses this as its total.
                _numberOfRecords++;
            }

            return eventsAdded;
        }

        /// <summary>
        /// Adds the country sample.
        /// </summary>
        /// <param name="formatInput">The format input.</param>
        /// <param name="formatResult">The format result.</param>
        internal void AddSamplingResult(IFormatInput formatInput, IFormatResult formatResult)
        {
            lock (resultListLock)
            {
                UpdateCountrySample(formatInput, formatResult);
            }
        }

        /// <summary>
        /// Determines whether [is country configuration available] [the specified country code].
        /// </summary>
        /// <param name="countryCode">The country code.</param>
        /// <returns>True if available; false otherwise</returns>
        private bool IsCountryConfigAvailable(string countryCode)
        {
            return _engine.FormatConfigurations.ContainsKey(countryCode);
        }

        /// <summary>
        /// Gets the layout format.
        /// </summary>
        /// <param name="countryCode">The country code.</param>
        /// <param name="layoutName">Name of the layout.</param>
        /// <returns>Associated layout</returns>
        /// <exception cref="Synonor.Drademex.Standardize.Formatting.FormatOperationException">
        /// Format Session:  + Resources.NominatedGlobalLayoutNotFoundMessage
        /// or
        /// Format Session:  + Resources.NominatedLocalLayoutNotFoundMessage
        /// </exception>
        private string GetLayoutFormat(string countryCode, string layoutName)
        {
            IFormatConfiguration configuration;

            if (_engine.FormatConfigurations.TryGetValue(countryCode, out configuration))
            {
                // The first layout whose name matches case-insensitively wins.
                var layout = configuration.FormatLayouts.FirstOrDefault(x => x.Name.Equals(layoutName, StringComparison.OrdinalIgnoreCase));

                if (layout != null)
                {
                    return layout.Name;
                }
            }

            if (countryCode.Equals("@GLOBAL@"))
            {
                throw new FormatOperationException("Format Session: " + Resources.NominatedGlobalLayoutNotFoundMessage);
            }

            throw new FormatOperationException("Format Session: " + Resources.NominatedLocalLayoutNotFoundMessage);
        }

        /// <summary>
        /// Gets the layout for all countries.
        /// </summary>
        /// <param name="layoutName">Name of the layout.</param>
        /// <returns>Assiciated layout</returns>
        /// <exception cref="Synonor.Drademex.Standardize.Formatting.FormatOperationException">Format Session:  + Resources.NominatedLayoutNotFoundMessage</exception>
        private string GetLayoutForAllCountries(string layoutName)
        {
            // Takes the first configuration that has a matching layout name; the order depends on
            // how the engine's dictionary enumerates.
            foreach (var item in _engine.FormatConfigurations.Values)
            {
                IFormatLayout layout =
                    item.FormatLayouts.FirstOrDefault(x => x.Name.Equals(layoutName, StringComparison.OrdinalIgnoreCase));

                if (layout != null)
                {
                    return layout.Name;
                }
            }
            throw new FormatOperationException("Format Session: " + Resources.NominatedLayoutNotFoundMessage);
        }
       
        /// <summary>
        /// Verifies the access rights.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>True - if successful; False otherwise.</returns>
        private static bool VerifyAccessRight(string filePath)
        {
            FileIOPermission filePermission = new FileIOPermission(FileIOPermissionAccess.Write | FileIOPermissionAccess.Append, filePath);
            try
            {
                // Demand throws SecurityException when the permission is refused; any other
                // exception, such as one for an invalid path, escapes to the caller.
                filePermission.Demand();
            }
            catch (SecurityException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Updates the event statistic.
        /// </summary>
        /// <param name="eventToAdd">The event to add.</param>
        private void UpdateEventStatistic(IFormatEvent eventToAdd)
        {
            // Statistics are keyed by description per severity, so different event types with the
            // same description share a count. Other severity values aren't counted.
            switch (eventToAdd.Severity)
            {
                case EventSeverity.Error:
                    if (!_errorEventStatisticList.ContainsKey(eventToAdd.Description))
                    {
                        _errorEventStatisticList.Add(eventToAdd.Description, 1);
                    }
                    else
                    {
                        _errorEventStatisticList[eventToAdd.Description]++;
                    }
                    break;
                case EventSeverity.Warning:
                    if (!_warningEventStatisticList.ContainsKey(eventToAdd.Description))
                    {
                        _warningEventStatisticList.Add(eventToAdd.Description, 1);
                    }
                    else
                    {
                        _warningEventStatisticList[eventToAdd.Description]++;
                    }
                    break;
                case EventSeverity.Informational:
                    if (!_infoEventStatisticList.ContainsKey(eventToAdd.Description))
                    {
                        _infoEventStatisticList.Add(eventToAdd.Description, 1);
                    }
                    else
                    {
                        _infoEventStatisticList[eventToAdd.Description]++;
                    }
                    break;
            }
        }

        /// <summary>
        /// Updates the event sample.
        /// </summary>
        /// <param name="eventToAdd">The event to add.</param>
        private void UpdateEventSample(IFormatEvent eventToAdd)
        {
            // Add event list if it is less than maximum number of samples
            if (!_eventSampleCountList.ContainsKey(eventToAdd.EventType))
            {
                // The count starts at 0 and is raised below, so the first event of each type is
                // always sampled.
                _eventSampleCountList.Add(eventToAdd.EventType, 0);
            }
            else
            {
                // At most 20 samples are kept per event type; later events of that type are
                // counted in the statistics but not sampled.
                if (_eventSampleCountList[eventToAdd.EventType] >= DEFAULT_NUMBER_OF_EVENT_SAMPLES)
                {
                    return;
                }
            }

            _eventSampleList.Add(eventToAdd);
            _eventSampleCountList[eventToAdd.EventType]++;

        }

        /// <summary>
        /// Updates the country sample.
        /// </summary>
        /// <param name="formatInput">The format input.</param>
        /// <param name="formatResult">The format result.</param>
        private void UpdateCountrySample(IFormatInput formatInput, IFormatResult formatResult)
        {
            // Add input and result if it is less than maximum number of samples
            if (!_countrySampleCountList.ContainsKey(formatInput.LayoutCountry))
            {
                _countrySampleCountList.Add(formatInput.LayoutCountry, 0);
            }
            else
            {
                // Keeps at most 20 input/result pairs per layout country, using the same limit as
                // the event samples.
                if (_countrySampleCountList[formatInput.LayoutCountry] >= DEFAULT_NUMBER_OF_EVENT_SAMPLES)
                {
                    return;
                }
            }

            _countrySampleList.Add(new KeyValuePair<IFormatInput, IFormatResult>(formatInput, formatResult));
            _countrySampleCountList[formatInput.LayoutCountry]++;

        }
    }
}
