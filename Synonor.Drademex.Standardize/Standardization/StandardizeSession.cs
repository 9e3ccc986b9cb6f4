using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System;
using System.Linq;
using System.Security.Permissions;
using System.Globalization;
using Synonor.Drademex.Standardize.Model;

using Synonor.Drademex.Standardize.Report;



namespace Synonor.Drademex.Standardize.Standardization
{
	using log4net;

    /// <summary>
    /// Owns the per-session rule lists, the event statistics and samples and the report settings.
    /// Disposing it removes the session from its engine; the finalizer does not.
    /// </summary>
    public class StandardizeSession : IDisposable
    {
        /// <summary>
        /// Influence used by SetDefaultCountry when none is given; it must lie within
        /// MIN_COUNTRY_INFLUENCE..MAX_COUNTRY_INFLUENCE (0..999).
        /// </summary>
        const int DEFAULT_COUNTRY_INFLUENCE = 40;
        const int MAX_COUNTRY_INFLUENCE = 999;
        const int MIN_COUNTRY_INFLUENCE = 0;
        /// <summary>
        /// Per event name, at most this many events are kept as samples; later ones still count in
        /// the statistics but are not sampled.
        /// </summary>
        const int DEFAULT_NUMBER_OF_EVENT_SAMPLES = 20;
        const string DEFAULT_OUTPUT_FILE = "ReportFile";
        const string DEFAULT_EVENT_STATISTIC_REPORT_FILE = "EventStatistic.html";
        const string DEFAULT_EVENT_SAMPLING_XML_FILE = "EventSampling.xml";
        const string DEFAULT_EVENT_SAMPLING_REPORT_FILE = "EventSampling.html";
        const CountryInputFormat DEFAULT_COUNTRY_FORMAT = CountryInputFormat.Iso3;

        StandardizeEngine _engine;
        List<StandardizeTransaction> _transactionList;
        private string[] _validCountries;
        CountryDetail _defaultCountry;
        int _defaultCountryProbability;
        readonly ILog _log = LogManager.GetLogger(typeof(StandardizeSession));
        private bool _isCollectEventDetail = false;


        /// <summary>
        /// Guards _eventList, the three statistic dictionaries, the sample lists and
        /// _numberOfRecords, because transactions may add events from several threads.
        /// </summary>
        private object eventListLock = new object();

        // analytics variable/list

        int _numberOfRecords;
        List<StandardizeEvent> _eventList, _eventSampleList;
        int _numberOfEventSamples;
        Dictionary<string, int> _eventSampleCountList;
        Dictionary<string, int> _errorEventStatisticList, _warningEventStatisticList, _infoEventStatisticList;

        string _reportOutputPath, _reportOutputFile, _eventStatisticReportFile, _eventSamplingXmlFile;

        List<RegexModificationRule> _classificationRules;
        List<RegexModificationRule> _transformationRules;
        List<DateTransformationRule> _dateTransformationRules;

        public StandardizeSession(StandardizeEngine engine)
        {
            if (engine == null)
                throw new ArgumentNullException("engine");

            // Every country known to the engine context is taken by its Iso3 code; an empty list
            // makes the constructor throw below.
            var allCountries = engine.EngineContext.CountryDetailList.Select(x => x.Iso3);
            this._validCountries = GetAvailableCountries(allCountries).ToArray();

            if (_validCountries.Length.Equals(0))
                throw new StandardizeException("No valid license found");

            _engine = engine;


            _eventList = new List<StandardizeEvent>();
            _eventSampleList = new List<StandardizeEvent>();
            _eventSampleCountList = new Dictionary<string, int>();

            _reportOutputFile = DEFAULT_OUTPUT_FILE;
            // Reports go to the system temp folder until ReportOutputPath is set to a path that
            // passes the write-permission check.
            _reportOutputPath = Path.GetTempPath();

            _eventStatisticReportFile = DEFAULT_EVENT_STATISTIC_REPORT_FILE;
            _eventSamplingXmlFile = DEFAULT_EVENT_SAMPLING_XML_FILE;



            _numberOfRecords = 0;
            _numberOfEventSamples = DEFAULT_NUMBER_OF_EVENT_SAMPLES;
            _errorEventStatisticList = new Dictionary<string, int>();
            _warningEventStatisticList = new Dictionary<string, int>();
            _infoEventStatisticList = new Dictionary<string, int>();

            _classificationRules = new List<RegexModificationRule>();
            _transformationRules = new List<RegexModificationRule>();
            _dateTransformationRules = new List<DateTransformationRule>();
        }

        ~StandardizeSession()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets the default country.
        /// </summary>
        /// <value>The default country.</value>
        public CountryDetail DefaultCountry
        {
            get
            {
                return _defaultCountry;
            }
        }

        /// <summary>
        /// All events will be logged if this is true
        /// </summary>
        public bool IsCollectEventDetail
        {
            get { return _isCollectEventDetail; }
            set { _isCollectEventDetail = value; }
        }

        /// <summary>
        /// Gets the default country probability.
        /// </summary>
        /// <value>The default country probability.</value>
        public int DefaultCountryProbability
        {
            get
            {
                return _defaultCountryProbability;
            }
        }


        /// <summary>
        /// Gets or sets the output path.
        /// </summary>
        /// <value>The output path.</value>
        public string ReportOutputPath
        {
            get
            {
                return _reportOutputPath;
            }
            set
            {
                // A path that fails the write/append demand is ignored without any error, so the
                // previous path stays in effect.
                if (VerifyAccessRight(value))
                {
                    _reportOutputPath = value;
                }

            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether [enable analysis output].
        /// </summary>
        /// <value><c>true</c> if [enable analysis output]; otherwise, <c>false</c>.</value>

        public bool EnableAnalysisOutput { get; set; }

        /// <summary>
        /// Standardize Engine Context
        /// </summary>
        public IContext EngineContext
        {
            get
            {
                return _engine.EngineContext;
            }
        }

        /// <summary>
        /// Classification rules
        /// </summary>
        internal IEnumerable<RegexModificationRule> ClassificationRules
        {
            get { return _classificationRules; }
        }

        /// <summary>
        /// Transformation rules
        /// </summary>
        internal IEnumerable<RegexModificationRule> TransformationRules
        {
            get { return _transformationRules; }
        }

        /// <summary>
        /// Date Transformation rules.
        /// </summary>
        internal IEnumerable<DateTransformationRule> DateTransformationRules
        {
            get { return _dateTransformationRules; }
        }


        /// <summary>
        /// Creates new StandardizeTransaction
        /// </summary>
        /// <returns></returns>
        public StandardizeTransaction CreateTransaction()
        {
            _log.Debug("StandardizeTransaction : CreateTransaction");

            // The list is only created here and no transaction is added to it.
            if (_transactionList == null)
            {
                _transactionList = new List<StandardizeTransaction>();
            }

            return new StandardizeTransaction(this);
        }


        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Sets the default country.
        /// </summary>
        /// <param name="defaultCountry">The default country.</param>
        /// <returns></returns>
        public bool SetDefaultCountry(string defaultCountry)
        {
            return SetDefaultCountry(defaultCountry, DEFAULT_COUNTRY_INFLUENCE);
        }

        /// <summary>
        /// Sets the default country.
        /// </summary>
        /// <param name="defaultCountry">The default country.</param>
        /// <param name="influence">The country influence</param>
        /// <returns></returns>
        public bool SetDefaultCountry(string defaultCountry, int influence)
        {
            return SetDefaultCountry(defaultCountry, influence, CountryInputFormat.Iso3);
        }

        /// <summary>
        /// Sets the default country.
        /// </summary>
        /// <param name="defaultCountry">The default country.</param>
        /// <param name="influence">The country influence</param>
        /// <param name="countryFormat">Format of the country input</param>
        /// <returns></returns>
        public bool SetDefaultCountry(string defaultCountry, int influence, CountryInputFormat countryFormat)
        {
            bool isCountryExist = false;

            // Both bounds are inclusive, so 0 and 999 are accepted and -1 or 1000 throw.
            if (influence < MIN_COUNTRY_INFLUENCE || influence > MAX_COUNTRY_INFLUENCE)
                throw new StandardizeException(string.Format(CultureInfo.InvariantCulture, "Country influence should be from {0} to {1}",
                                               MIN_COUNTRY_INFLUENCE, MAX_COUNTRY_INFLUENCE));

            // VerifyCountryCode throws ArgumentException on a null, empty or malformed code, so
            // only a well-formed code that no country matches gets here to the event 39 path.
            if (VerifyCountryCode(defaultCountry, countryFormat))
            {
                _defaultCountry = GetCountryByDifferentFormat(defaultCountry, countryFormat);
                if (_defaultCountry != null)
                {
                    _defaultCountryProbability = influence;
                    isCountryExist = true;
                }
                else
                {
                    _log.Warn("Country not supported: " + defaultCountry);
                    // Raises event 39 before throwing, so the failure still shows in the
                    // statistics even though the caller gets an exception.
                    AddEvent(39, null);
                    throw new StandardizeException("Country not supported: " + defaultCountry);
                }
            }
            else
            {
                _log.Warn("Country not supported: " + defaultCountry);
                AddEvent(39, null);
                throw new StandardizeException("Country not supported: " + defaultCountry);
            }

            // Every failure throws, so this never returns false.
            return isCountryExist;
        }


        /// <summary>
        /// Gets the event list.
        /// </summary>
        /// <returns></returns>
        public StandardizeEvent[] GetEventList()
        {
            // Returns a copy, so callers cannot change the session's list. The copy is taken
            // outside the event lock.
            var result = new StandardizeEvent[_eventList.Count()];
            _eventList.CopyTo(result, 0);

            return result;
        }

        /// <summary>
        /// Generates the pattern analysis data.
        /// </summary>
        /// <returns></returns>
        public string GeneratePatternAnalysisData()
        {
            var patternAnalysis = new PatternAnalysis(GetEventList());
            // The pattern analysis only sees events collected while IsCollectEventDetail was true.
            return patternAnalysis.GenerateXMLData(_reportOutputPath, _reportOutputFile);
        }

        /// <summary>
        /// Generate the html report from event detail xml file
        /// </summary>
        /// <param name="xsltFilePath">the xslt file path</param>
        /// <param name="xmlDataFilePath">the xmlData as input for generating the html report</param>
        /// <returns>the html report file path</returns>
        public string GenerateReport(string xsltFilePath, string xmlDataFilePath)
        {
            // Uses the fixed default name and ignores _reportOutputFile.
            return ReportGenerator.GenerateHtmlReport(xsltFilePath, xmlDataFilePath, _reportOutputPath, DEFAULT_OUTPUT_FILE);
        }

        /// <summary>
        /// Generate the html report from event detail xml file
        /// </summary>
        /// <param name="xsltFilePath">the xslt file path</param>
        /// <param name="xmlDataFilePath">the xmlData as input for generating the html report</param>
        /// <param name="reportName">The filename of generated report</param>
        /// <returns>the html report file path</returns>
        public string GenerateReport(string xsltFilePath, string xmlDataFilePath, string reportName)
        {
            return ReportGenerator.GenerateHtmlReport(xsltFilePath, xmlDataFilePath, _reportOutputPath, reportName);
        }

        /// <summary>
        /// Generate the html report from event detail xml file
        /// </summary>
        /// <param name="xsltType">the default xslt type</param>
        /// <param name="xmlDataFilePath">the xmlData as input for generating the html report</param>
        /// <returns>The html report file path.</returns>
        public string GenerateReport(DefaultXslt xsltType, string xmlDataFilePath)
        {
            return GenerateReport(xsltType, xmlDataFilePath, DEFAULT_OUTPUT_FILE);
        }

        /// <summary>
        /// Generate the html report from event detail xml file
        /// </summary>
        /// <param name="xsltType">the default xslt type</param>
        /// <param name="xmlDataFilePath">the xmlData as input for generating the html report</param>
        /// <param name="reportName">The filename of generated report</param>
        /// <returns>The html report file path.</returns>
        public string GenerateReport(DefaultXslt xsltType, string xmlDataFilePath, string reportName)
        {
            var xsltFilePath = ReportGenerator.GetDefaultXSLT(xsltType);
            return GenerateReport(xsltFilePath, xmlDataFilePath, reportName);
        }

        /// <summary>
        /// Generates the event statistic report.
        /// </summary>
        /// <returns></returns>
        public string GenerateEventStatisticReport()
        {
            var eventAnalysis = new EventAnalysis();
            var result = eventAnalysis.GenerateEventStatisticReport(_reportOutputPath, _eventStatisticReportFile,
                                                 _errorEventStatisticList, _warningEventStatisticList, _infoEventStatisticList,
                                                 _numberOfRecords);

            return result;
        }

        /// <summary>
        /// Generates the event sampling data in xml and returns the file path
        /// </summary>
        /// <returns></returns>
        public string GenerateEventSamplingData()
        {
            var eventAnalysis = new EventAnalysis();
            var result = eventAnalysis.GenerateEventSamplingXml(_reportOutputPath, _eventSamplingXmlFile, _eventSampleList);

            return result;
        }



        /// <summary>
        /// Adds the classification rule.
        /// </summary>
        /// <param name="classificationName">Name of the classification.</param>
        /// <param name="patternToClassifyLine">The pattern to classify line.</param>
        public void AddClassificationRule(string classificationName, string patternToClassifyLine)
        {
            // An empty array is passed, so classification rules are only checked for a blank name
            // and not for clashes with date rules.
            ValidateClassificationName(classificationName, new DateTransformationRule[] { });
            AddModificationRule(classificationName, patternToClassifyLine, RegexOptions.None, ref _classificationRules);
        }

        /// <summary>
        /// Adds the classification rule.
        /// </summary>
        /// <param name="classificationName">Name of the classification.</param>
        /// <param name="patternToClassifyLine">The pattern to classify line.</param>
        /// <param name="regexOptions"></param>
        public void AddClassificationRule(string classificationName, string patternToClassifyLine, RegexOptions regexOptions)
        {
            ValidateClassificationName(classificationName, new DateTransformationRule[] { });
            AddModificationRule(classificationName, patternToClassifyLine, regexOptions, ref _classificationRules);
        }


        /// <summary>
        /// Add generic transformation rule.
        /// </summary>
        /// <param name="classificationName">Generic transformation classification name.</param>
        /// <param name="patternToTransformLine">The new pattern</param>
        public void AddTransformationRule(string classificationName, string patternToTransformLine)
        {
            // A transformation name may not match any date transformation name, ignoring case.
            ValidateClassificationName(classificationName, _dateTransformationRules);
            AddModificationRule(classificationName, patternToTransformLine, RegexOptions.None, ref _transformationRules);
        }

        /// <summary>
        /// Add generic transformation rule.
        /// </summary>
        /// <param name="classificationName">Generic transformation classification name.</param>
        /// <param name="patternToTransformLine">The new pattern.</param>
        /// <param name="regexOptions">The regex options.</param>
        public void AddTransformationRule(string classificationName, string patternToTransformLine, RegexOptions regexOptions)
        {
            ValidateClassificationName(classificationName, _dateTransformationRules);
            AddModificationRule(classificationName, patternToTransformLine, regexOptions, ref _transformationRules);
        }

        /// <summary>
        /// Adds the date transformation rule.
        /// </summary>
        /// <param name="classificationName">Generic classification name.</param>
        /// <param name="dateInputFormat">Input date format.</param>
        /// <param name="dateOutputFormat">Output date format.</param>
        public void AddDateTransformationRule(string classificationName, string dateInputFormat, string dateOutputFormat)
        {
            // A date rule name may not match any transformation rule name. int.MinValue tells
            // AddDateModificationRule to use the current century.
            ValidateClassificationName(classificationName, _transformationRules);
            AddDateModificationRule(classificationName, dateInputFormat, dateOutputFormat, int.MinValue, ref _dateTransformationRules);
        }

        /// <summary>
        /// Adds the date transformation rule.
        /// </summary>
        /// <param name="classificationName">Generic classification name.</param>
        /// <param name="dateInputFormat">Input date format.</param>
        /// <param name="dateOutputFormat">Output date format.</param>
        /// <param name="centuryBreak">Century Break</param>
        public void AddDateTransformationRule(string classificationName, string dateInputFormat, string dateOutputFormat, int centuryBreak)
        {
            ValidateClassificationName(classificationName, _transformationRules);
            AddDateModificationRule(classificationName, dateInputFormat, dateOutputFormat, centuryBreak, ref _dateTransformationRules);
        }

        /// <summary>
        /// Adds the date transformation rule.
        /// </summary>
        /// <param name="classificationName">Generic classification name.</param>
        /// <param name="dateInputFormat">Input date format.</param>
        /// <param name="dateOutputFormat">Output date format.</param>
        /// <param name="countryCode">Country code.</param>
        public void AddDateTransformationRule(string classificationName, string dateInputFormat, string dateOutputFormat, string countryCode)
        {
            AddDateTransformationRule(classificationName, dateInputFormat, dateOutputFormat, countryCode, CountryInputFormat.Iso3);
        }

        /// <summary>
        /// Adds the date transformation rule.
        /// </summary>
        /// <param name="classificationName">Generic classification name.</param>
        /// <param name="dateInputFormat">Input date format.</param>
        /// <param name="dateOutputFormat">Output date format.</param>
        /// <param name="countryCode">Country code.</param>
        /// <param name="countryFormat">Country format.</param>
        public void AddDateTransformationRule(string classificationName, string dateInputFormat, string dateOutputFormat, string countryCode, CountryInputFormat countryFormat)
        {
            ValidateClassificationName(classificationName, _transformationRules);
            AddDateModificationRule(classificationName, dateInputFormat, dateOutputFormat, int.MinValue, ref _dateTransformationRules, countryCode, countryFormat);
        }

        /// <summary>
        /// Adds the date transformation rule.
        /// </summary>
        /// <param name="classificationName">Generic classification name.</param>
        /// <param name="dateInputFormat">Input date format.</param>
        /// <param name="dateOutputFormat">Output date format.</param>
        /// <param name="centuryBreak">Century Break.</param>
        /// <param name="countryCode">Country code.</param>
        public void AddDateTransformationRule(string classificationName, string dateInputFormat, string dateOutputFormat, int centuryBreak, string countryCode)
        {
            AddDateTransformationRule(classificationName, dateInputFormat, dateOutputFormat, centuryBreak, countryCode, CountryInputFormat.Iso3);
        }

        /// <summary>
        /// Adds the date transformation rule.
        /// </summary>
        /// <param name="classificationName">Generic classification name.</param>
        /// <param name="dateInputFormat">Input date format.</param>
        /// <param name="dateOutputFormat">Output date format.</param>
        /// <param name="centuryBreak">Century Break.</param>
        /// <param name="countryCode">Country code.</param>
        /// <param name="countryFormat">Country format.</param>
        public void AddDateTransformationRule(string classificationName, string dateInputFormat, string dateOutputFormat, int centuryBreak, string countryCode, CountryInputFormat countryFormat)
        {
            ValidateClassificationName(classificationName, _transformationRules);
            AddDateModificationRule(classificationName, dateInputFormat, dateOutputFormat, centuryBreak, ref _dateTransformationRules, countryCode, countryFormat);
        }


        /// <summary>
        /// Determine if a license file is available for specific country code.
        /// </summary>
        /// <param name="countryCode"> Country to check licence.</param>
        internal bool IsLicenseAvailable(string countryCode)
        {
            // The comparison ignores case, so "deu" and "DEU" are treated as the same code.
            return this._validCountries.Contains(countryCode, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determine if a config file is available for specific country code.
        /// </summary>
        /// <param name="countryCode"> Country to check config.</param>
        internal bool IsCountryConfigAvailable(string countryCode)
        {
            return _engine.IsCountryConfigAvailable(countryCode);
        }



        /// <summary>
        /// Creates an standardization transaction.
        /// </summary>
        /// <param name="processManager">The process manager.</param>
        /// <returns></returns>
        internal StandardizeTransaction CreateTransaction(IProcessManager processManager)
        {
            if (_transactionList == null)
            {
                _transactionList = new List<StandardizeTransaction>();
            }

            return new StandardizeTransaction(this, processManager);

        }


        /// <summary>
        /// Loads the country config set.
        /// </summary>
        /// <param name="countryCode">The country.</param>
        internal EffectiveConfiguration LoadCountryConfigSet(string countryCode)
        {
            _log.DebugFormat("StandardizeTransaction : LoadCountryConfigSet CountryCode {0}", countryCode);

            // Countries without a license fall back to the engine's global configuration instead
            // of failing.
            if (!IsLicenseAvailable(countryCode))
            {
                return _engine.GlobalConfiguration;
            }
            return _engine.LoadCountryConfig(countryCode);
        }

        /// <summary>
        /// Treats each call as one record: _numberOfRecords is incremented once even when
        /// eventsToAdd is empty. The return value counts only events stored in detail, so it is 0
        /// when collection is off.
        /// </summary>
        internal int AddMultipleEvents(IEnumerable<StandardizeEvent> eventsToAdd, IList<ClassifiedLineItem> resultLines)
        {
            var eventAdded = 0;

            lock (eventListLock)
            {
                foreach (var e in eventsToAdd)
                {
                    if (_isCollectEventDetail == true)
                    {
                        _eventList.Add(e);
                        ++eventAdded;
                    }

                    // Statistics and samples are updated whether or not event detail is being
                    // collected.
                    this.UpdateEventStatistic(e);
                    this.UpdateEventSample(e, resultLines);
                }

                ++_numberOfRecords;
            }
            return eventAdded;
        }

        /// <summary>
        /// Adds the event.
        /// </summary>
        /// <param name="eventNumber">Event Number</param>
        /// <param name="transactionInput">Transaction input that associated with the event.</param>
        internal void AddEvent(uint eventNumber, IStandardizeTransactionInput transactionInput = null)
        {
            lock (eventListLock)
            {
                // Unknown event numbers are logged and dropped, so they are not counted.
                if (!EngineContext.DescriptiveEventGroup.DescriptiveEvents.ContainsKey(eventNumber))
                {
                    _log.Warn("Application trying to raise an event that does not exists! ID: " + eventNumber);
                    return;
                }

                var descriptiveEvent = EngineContext.DescriptiveEventGroup.DescriptiveEvents[eventNumber];

                var standardizeEvent = new StandardizeEvent { TransactionInput = transactionInput, Name = descriptiveEvent.Description, TypeId = (int)descriptiveEvent.Number, Severity = descriptiveEvent.Severity };

                if (_isCollectEventDetail == true)
                    _eventList.Add(standardizeEvent);

                // Unlike AddMultipleEvents, this adds no sample and does not increase the record
                // count.
                this.UpdateEventStatistic(standardizeEvent);
            }
        }

        internal CountryDetail GetCountryByDifferentFormat(string country, CountryInputFormat countryFormat)
        {
            switch (countryFormat)
            {
                case CountryInputFormat.Iso2:
                    return _engine.EngineContext.CountryDetailList.FirstOrDefault(c => c.Iso2.Equals(country, StringComparison.OrdinalIgnoreCase));
                case CountryInputFormat.Iso3:
                    return _engine.EngineContext.CountryDetailList.FirstOrDefault(c => c.Iso3.Equals(country, StringComparison.OrdinalIgnoreCase));
                case CountryInputFormat.IsoNumericCode:
                    // int.Parse throws on a value that is empty or too large; digits-only input
                    // such as "276" parses to 276.
                    return _engine.EngineContext.CountryDetailList.FirstOrDefault(c => c.NumericCode.Equals(int.Parse(country, CultureInfo.InvariantCulture)));
                default:
                    return null;
            }
        }


        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the explicit Dispose path unregisters the session, because the engine is a
                // managed object that may already be finalized.
                _engine.RemoveSession(this);
            }
        }

        private static IEnumerable<string> GetAvailableCountries(IEnumerable<string> allCountries)
        {
            return allCountries;
        }

        private void UpdateEventStatistic(StandardizeEvent eventToAdd)
        {
            // Events with any other severity are left out of every statistic.
            switch (eventToAdd.Severity)
            {
                case DescriptiveEventSeverity.Error:
                    if (!_errorEventStatisticList.ContainsKey(eventToAdd.Name))
                    { _errorEventStatisticList.Add(eventToAdd.Name, 1); }
                    else _errorEventStatisticList[eventToAdd.Name]++;
                    break;
                case DescriptiveEventSeverity.Warning:
                    if (!_warningEventStatisticList.ContainsKey(eventToAdd.Name))
                    { _warningEventStatisticList.Add(eventToAdd.Name, 1); }
                    else _warningEventStatisticList[eventToAdd.Name]++;
                    break;

                case DescriptiveEventSeverity.Informational:
                    if (!_infoEventStatisticList.ContainsKey(eventToAdd.Name))
                    { _infoEventStatisticList.Add(eventToAdd.Name, 1); }
                    else _infoEventStatisticList[eventToAdd.Name]++;
                    break;
            }

        }

        private void UpdateEventSample(StandardizeEvent eventToAdd, IList<ClassifiedLineItem> resultLines)
        {
            // The count is increased before the limit check, so it keeps growing past the limit.
            // With a limit of 20, the 21st event of one name is not sampled.
            if (!_eventSampleCountList.ContainsKey(eventToAdd.Name))
            {
                _eventSampleCountList.Add(eventToAdd.Name, 1);
            }
            else
            {
                _eventSampleCountList[eventToAdd.Name]++;
            }

            if (_eventSampleCountList[eventToAdd.Name] > _numberOfEventSamples) // too many then no need
                return;

            // Copies the lines into new items so later changes to resultLines do not change stored
            // samples.
            var tempList = new List<ClassifiedLineItem>();
            foreach (var line in resultLines)
            {
                tempList.Add(new ClassifiedLineItem(line.Name, line.Value));
            }
            eventToAdd.ClassifiedLines = tempList.AsReadOnly();
            _eventSampleList.Add(eventToAdd);
        }


        private void AddModificationRule(string classificationName, string regularExpressionToClassifyLine, RegexOptions regexOptions, ref List<RegexModificationRule> modificationRuleContainer)
        {
            // Validation
            if (string.IsNullOrWhiteSpace(regularExpressionToClassifyLine))
            {
                throw new StandardizeException("Empty regular expression is not allowed.");
            }

            // A custom name must not clash, ignoring case, with any classification in the global
            // configuration.
            if (_engine.EngineContext.GlobalConfiguration.LineClassifications.Any(classification => classification.Value.Name.Equals(classificationName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new StandardizeException("Classification name conflicts with generic classification name.");
            }

            // ECMAScript is rejected because .NET only allows it with IgnoreCase and Multiline,
            // and ExplicitCapture is always added below.
            if (regexOptions.HasFlag(RegexOptions.ECMAScript))
            {
                throw new StandardizeException("Regex option of ECMAScript is not supported.");
            }

            Regex regEx = null;
            try
            {
                // ExplicitCapture means only named groups capture. Compiled makes building each
                // rule slower but matching faster.
                var compiledRegexOptions = RegexOptions.ExplicitCapture | RegexOptions.Compiled;
                regEx = new Regex(regularExpressionToClassifyLine, regexOptions | compiledRegexOptions);
            }
            catch (ArgumentOutOfRangeException e)
            {
                throw new StandardizeException("Invalid regex options.", e);
            }
            catch (ArgumentException e)
            {
                throw new StandardizeException("Invalid classification regular expression pattern.", e);
            }
            var newModificationRule = new RegexModificationRule(classificationName, regEx);
            modificationRuleContainer.Add(newModificationRule);
        }

        private void AddDateModificationRule(string classificationName, string dateInputFormat, string dateOutputFormat, int centuryBreak, ref List<DateTransformationRule> modificationRuleContainer, string countryCode = null, CountryInputFormat countryFormat = CountryInputFormat.Iso3)
        {
            if (centuryBreak.Equals(int.MinValue))
            {
                centuryBreak = DateTransformationRule.GetCurrentCentury;
            }

            if (string.IsNullOrEmpty(countryCode))
            {
                // Rules without a country are treated as duplicates only of other rules without a
                // country, so one name can have one rule without a country plus one rule per
                // country.
                if (modificationRuleContainer.Any(x => x.ClassificationName.Equals(classificationName, StringComparison.OrdinalIgnoreCase) && string.IsNullOrEmpty(x.Iso3)))
                {
                    throw new StandardizeException("Date transformation rule (" + classificationName + ") already exists.");
                }

                modificationRuleContainer.Add(new DateTransformationRule(classificationName, dateInputFormat, dateOutputFormat, centuryBreak));
            }
            else
            {
                if (!VerifyCountryCode(countryCode, countryFormat))
                {
                    throw new StandardizeException("Provided country ISO (" + countryCode + ") is invalid.");
                }

                var country = GetCountryByDifferentFormat(countryCode, countryFormat);
                if (country == null)
                {
                    throw new StandardizeException("Provided country ISO (" + countryCode + ") is not supported.");
                }

                var assemblyCountryCode = country.Iso3;
                // For a rule without a country, x.Iso3 may be null or empty; Equals on a null Iso3
                // would throw here.
                if (modificationRuleContainer.Any(x => x.ClassificationName.Equals(classificationName, StringComparison.OrdinalIgnoreCase) && x.Iso3.Equals(assemblyCountryCode)))
                {
                    throw new StandardizeException("Date transformation rule (" + classificationName + ") for " + assemblyCountryCode + " already exists.");
                }
                modificationRuleContainer.Add(new DateTransformationRule(classificationName, dateInputFormat, dateOutputFormat, assemblyCountryCode, centuryBreak));
            }
        }

        private static void ValidateClassificationName(string classificationName, IEnumerable<DateTransformationRule> dateTransformationRules)
        {
            if (string.IsNullOrWhiteSpace(classificationName))
            {
                throw new StandardizeException("Invalid classification name.");
            }

            if (dateTransformationRules.Any(x => x.ClassificationName.Equals(classificationName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new StandardizeException("Date transformation rule classification for " + classificationName + " already exists in Date Transformation Rules.");
            }
        }

        private static bool VerifyCountryCode(string countryCode, CountryInputFormat countryFormat)
        {
            if (string.IsNullOrEmpty(countryCode))
            {
                // The second argument is the parameter name, so the code value itself is reported
                // as that name.
                throw new ArgumentException("Country Code should not be blank or null", countryCode);
            }

            switch (countryFormat)
            {
                case CountryInputFormat.Iso2:
                    if (countryCode.Length.Equals(2) && countryCode.All(char.IsLetter))
                    {
                        return true;
                    }
                    else
                    {
                        throw new ArgumentException("Country code for type ISO3166-1alpha-2 should be 2 alpha characters", countryCode);
                    }

                case CountryInputFormat.Iso3:
                    if (countryCode.Length.Equals(3) && countryCode.All(char.IsLetter))
                    {
                        return true;
                    }
                    else
                    {
                        throw new ArgumentException("Country code for type ISO3166-1alpha-3 should be 3 alpha characters", countryCode);
                    }

                case CountryInputFormat.IsoNumericCode:
                    // An empty string passes All, but the null or empty check above already
                    // rejects it. The digit check does not limit the length.
                    if (countryCode.All(char.IsDigit))
                    {
                        return true;
                    }
                    else
                    {
                        throw new ArgumentException("Country code for type ISO3166-1NumericCode should be all digit", countryCode);
                    }

                default:
                    // An unknown format returns false instead of throwing, which the callers turn
                    // into an unsupported or invalid country error.
                    return false;
            }
        }

        private static bool VerifyAccessRight(string filePath)
        {
            var filePermission = new FileIOPermission(FileIOPermissionAccess.Write | FileIOPermissionAccess.Append, filePath);

            try
            {
                // Demand succeeds under full trust, so in that case every path is accepted,
                // including paths that do not exist.
                filePermission.Demand();
                return true;
            }
            catch (System.Security.SecurityException)
            {
                return false;
            }
        }

        private static void ValidateClassificationName(string classificationName, IEnumerable<RegexModificationRule> transformationRules)
        {
            if (string.IsNullOrWhiteSpace(classificationName))
            {
                throw new StandardizeException("Invalid classification name.");
            }

            if (transformationRules.Any(x => x.ClassificationName.Equals(classificationName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new StandardizeException("Date transformation rule classification for " + classificationName + " already exists in Transformation Rules.");
            }
        }
    }

}
