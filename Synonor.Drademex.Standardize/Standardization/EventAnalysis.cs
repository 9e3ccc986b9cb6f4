using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Report;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal class EventAnalysis
    {
        private const string DefaultEventSamplingSyleSheet = "EventSamplingStyleSheet.xslt";

        private string _statisticFilePath = null;

        private string _samplingXmlFilePath = null;

        private string _samplingReportFilePath = null;

        private string _eventSamplingStyleSheet;

        #region Constructors

        /// <summary>
        /// Default constructor. Initializes the event analyzer with the default event sampling Style Sheet
        /// (EventSamplingStyleSheet.xslt)
        /// </summary>
        public EventAnalysis()
        {
            _eventSamplingStyleSheet = DefaultEventSamplingSyleSheet;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the file name of the EventSampling Style sheet that is used for generating
        /// the event sampling report.
        /// The file name can be an absolute/complete path if the stylesheet does not reside in the
        /// executing directory of the process
        /// </summary>
        public string EventSamplingStyleSheet
        {
            get { return _eventSamplingStyleSheet; }
            set { _eventSamplingStyleSheet = value; }
        }

        #endregion

        /// <summary>
        /// Generates the event statistic report
        /// </summary>
        /// <param name="filePath">The file path of the html file</param>
        /// <param name="filename">The name of the html file</param>
        /// <param name="errorEventStatistic">The error event names with frequency</param>
        /// <param name="warningEventStatistic">The warning event names with frequency</param>
        /// <param name="infoEventStatistic">The information event names with frequency</param>
        /// <param name="totalNumberOfRecords">Total number of records processed</param>
        /// <returns>The full file path to the generated HTML file.</returns>
        public string GenerateEventStatisticReport(string filePath, string filename, IEnumerable errorEventStatistic,
            IEnumerable warningEventStatistic, IEnumerable infoEventStatistic, int totalNumberOfRecords)
        {
            // The unique name is chosen before the directory is created, so a missing directory
            // simply yields the plain name.
            _statisticFilePath = ReportGenerator.GetUniqueFilePath(filePath, filename, "html");

            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            using (var fs = File.Open(_statisticFilePath, FileMode.Create))
            using (StreamWriter sw = new StreamWriter(fs))
            {
                sw.WriteLine("<html>");
                sw.WriteLine("<h1>Event Statistic Report</h1>");
                sw.WriteLine("<table border=\"1\">");
                sw.WriteLine("<tr><td>Description</td><td>Frequency</td><td>%</td></tr>");
                sw.WriteLine("<tr><td><strong>Errors</strong></td><td>&nbsp;</td><td>&nbsp;</td></tr>");
                // The statistics must be Dictionary<string,int>; any other IEnumerable fails this
                // cast. The percentage divides by totalNumberOfRecords, so 3 of 200 prints as 1.50
                // %. A zero total with any entry throws DivideByZeroException.
                foreach (KeyValuePair<string, int> statistic in (Dictionary<string, int>)errorEventStatistic)
                {
                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture,
                        "<tr><td>{0}</td><td>{1}</td><td>{2:P2}</td></tr>", statistic.Key, statistic.Value,
                        (decimal)statistic.Value / totalNumberOfRecords));
                }

                sw.WriteLine("<tr><td><strong>Warnings</strong></td><td>&nbsp;</td><td>&nbsp;</td></tr>");
                foreach (KeyValuePair<string, int> statistic in (Dictionary<string, int>)warningEventStatistic)
                {
                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture,
                        "<tr><td>{0}</td><td>{1}</td><td>{2:P2}</td></tr>", statistic.Key, statistic.Value,
                        (decimal)statistic.Value / totalNumberOfRecords));
                }

                sw.WriteLine("<tr><td><strong>Information</strong></td><td>&nbsp;</td><td>&nbsp;</td></tr>");
                foreach (KeyValuePair<string, int> statistic in (Dictionary<string, int>)infoEventStatistic)
                {
                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture,
                        "<tr><td>{0}</td><td>{1}</td><td>{2:P2}</td></tr>", statistic.Key, statistic.Value,
                        (decimal)statistic.Value / totalNumberOfRecords));
                }

                sw.WriteLine("</table>");
                sw.WriteLine("</html>");
            }

            return _statisticFilePath;
        }

        /// <summary>
        /// Generates the event sample report.
        /// </summary>
        /// <param name="filePath">The path relative to executing directory </param>
        /// <param name="filename">The html file name of the sampling report. </param>
        /// <param name="eventSampleList">A set of object containing the information of the events</param>
        /// <returns>The full file path to the generated HTML file.</returns>
        public string GenerateEventSamplingReport(string filePath, string filename,
            IEnumerable<StandardizeEvent> eventSampleList)
        {
            // The xml and html paths are fixed as a pair first, so the report and its source share
            // one base name.
            SetCommonReportFilePaths(filePath, filename);

            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            GenerateEventSamplingXml(_samplingXmlFilePath, eventSampleList);
            // The html is rendered from the xml just written, using the stylesheet path as set on
            // this instance.
            ReportGenerator.GenerateHtmlReport(_eventSamplingStyleSheet, _samplingXmlFilePath, _samplingReportFilePath);
            return _samplingReportFilePath;
        }

        /// <summary>
        /// Creates a sampling xml file for a given collection of events.
        /// </summary>
        /// <param name="filePath">The directory of the file</param>
        /// <param name="filename">The full name of the file</param>
        /// <param name="eventSampleList">The collection of standardize events</param>
        /// <returns>The full file path.</returns>
        public string GenerateEventSamplingXml(string filePath, string filename,
            IEnumerable<StandardizeEvent> eventSampleList)
        {
            _samplingXmlFilePath = ReportGenerator.GetUniqueFilePath(filePath, filename, "xml");

            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            GenerateEventSamplingXml(_samplingXmlFilePath, eventSampleList);
            return _samplingXmlFilePath;
        }

        /// <summary>
        /// Segments are written in the order errors, warnings, information. Events of any other
        /// severity are left out of the file.
        /// </summary>
        private static void GenerateEventSamplingXml(string fullUniqueXmlPath, IEnumerable<StandardizeEvent> eventSampleList)
        {
            IList<StandardizeEvent> errorEvents = eventSampleList
                .Where(e => e.Severity == DescriptiveEventSeverity.Error)
                .ToList();

            IList<StandardizeEvent> warningEvents = eventSampleList
                .Where(e => e.Severity == DescriptiveEventSeverity.Warning)
                .ToList();

            IList<StandardizeEvent> infoEvents = eventSampleList
                .Where(e => e.Severity == DescriptiveEventSeverity.Informational)
                .ToList();

            using (var fs = File.Open(fullUniqueXmlPath, FileMode.Create))
            using (StreamWriter sw = new StreamWriter(fs))
            {
                sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                sw.WriteLine("<Events>");

                if (errorEvents != null)
                {
                    PrintEventSegment(sw, errorEvents);
                }

                if (warningEvents != null)
                {
                    PrintEventSegment(sw, warningEvents);
                }

                if (infoEvents != null)
                {
                    PrintEventSegment(sw, infoEvents);
                }

                sw.WriteLine("</Events>");
            }
        }

        /// <summary>
        /// All items in a group share a name, so the first item supplies the Event header. An empty
        /// list is never passed here.
        /// </summary>
        private static IList<string> GenerateEventSegment(IList<StandardizeEvent> eventItems)
        {
            IList<string> events = new List<string>();
            events.Add(string.Format(CultureInfo.InvariantCulture, "<Event Name=\"{0}\" Type=\"{1}\" >",
                ReportGenerator.XmlEscapeAndClean(eventItems.FirstOrDefault().Name),
                ReportGenerator.XmlEscapeAndClean(eventItems.FirstOrDefault().TypeId.ToString(CultureInfo.InvariantCulture))));
            events.Add("<Transactions>");
            foreach (StandardizeEvent item in eventItems)
            {
                var input = new StringBuilder();
                var output = new StringBuilder();
                if (item.TransactionInput != null && item.TransactionInput.Lines != null)
                {
                    foreach (StandardizeInputLine myLine in item.TransactionInput.Lines)
                    {
                        var lineClassification = myLine.Name;
                        if (string.IsNullOrEmpty(lineClassification))
                        {
                            lineClassification = "Unclassified";
                        }

                        input.AppendLine(string.Format(CultureInfo.InvariantCulture,
                            "<Line Classification=\"{0}\" Value=\"{1}\" InfluenceType=\"{2}\" />",
                            ReportGenerator.XmlEscapeAndClean(lineClassification),
                            ReportGenerator.XmlEscapeAndClean(myLine.Value),
                            ReportGenerator.XmlEscapeAndClean(myLine.InfluenceType.ToString())));
                    }
                }

                // Sort the classified lines by their natural order for report readability
                var orderedClassifiedLines =
                    SortClassifiedLinesByNaturalOrder(new List<ClassifiedLineItem>(item.ClassifiedLines)).ToList();

                foreach (ClassifiedLineItem myLine in orderedClassifiedLines)
                {
                    output.AppendLine(string.Format(CultureInfo.InvariantCulture,
                        "<Line Classification=\"{0}\" Value=\"{1}\" />",
                        ReportGenerator.XmlEscapeAndClean(myLine.Name),
                        ReportGenerator.XmlEscapeAndClean(myLine.Value)));
                }

                events.Add("<Transaction>");
                events.Add(string.Format(CultureInfo.InvariantCulture, "<Input>\n{0}</Input>", input));
                events.Add(string.Format(CultureInfo.InvariantCulture, "<Output>\n{0}</Output>", output));
                events.Add("</Transaction>");
            }

            events.Add("</Transactions>");
            events.Add("</Event>");
            return events;
        }

        private static IEnumerable<ClassifiedLineItem> SortClassifiedLinesByNaturalOrder(
            IEnumerable<ClassifiedLineItem> classifiedLines)
        {
            var orderedClassifiedLines =
                classifiedLines.OrderBy(line => line.Name, new ClassificationNaturalOrderComparer());
            return orderedClassifiedLines;
        }

        /// <summary>
        /// Groups keep the order in which each event name is first seen, and events keep their
        /// input order within a group.
        /// </summary>
        private static IList<EventGroup> GetGroupedTransactions(IEnumerable<StandardizeEvent> eventList)
        {
            IList<EventGroup> groups = new List<EventGroup>();

            foreach (var eventItem in eventList)
            {
                var foundGroup = groups.Where(eg => eg.Name == eventItem.Name);
                if (foundGroup.Count() == 0)
                {
                    var eventGroup = new EventGroup(eventItem.Name);
                    eventGroup.Events.Add(eventItem);
                    groups.Add(eventGroup);
                }
                else
                {
                    foundGroup.FirstOrDefault().Events.Add(eventItem);
                }
            }

            return groups;
        }

        private static void PrintEventSegment(StreamWriter sw, IList<StandardizeEvent> events)
        {
            if (sw == null)
            {
                return;
            }

            if (events == null || events.Count == 0)
            {
                return;
            }

            var groupedTransactions = GetGroupedTransactions(events);

            // The list was filtered to one severity, so the first event's severity names the whole
            // segment.
            var severity = events.First().Severity.ToString();

            string segmentStart = string.Format(CultureInfo.InvariantCulture, "<{0}>",
                ReportGenerator.XmlEscapeAndClean(severity));
            sw.WriteLine(segmentStart);
            foreach (var group in groupedTransactions)
            {
                foreach (var eventLine in GenerateEventSegment(group.Events))
                {
                    sw.WriteLine(eventLine);
                }
            }

            string segmentEnd = string.Format(CultureInfo.InvariantCulture, "</{0}>",
                ReportGenerator.XmlEscapeAndClean(severity));
            sw.WriteLine(segmentEnd);
        }

        /// <summary>
        /// Helper function to set common file paths for both xml and html sampling files
        /// </summary>
        /// <param name="filePath">directory file path location</param>
        /// <param name="htmlFileName">intended file name with .html extension. xml file name will share the same root</param>
        private void SetCommonReportFilePaths(string filePath, string htmlFileName)
        {
            // Loops until the xml and html names carry the same postfix and the adopted name is
            // not already taken.
            var bFoundFilePath = false;
            var postFix = 0;
            var xmlFileName = Path.GetFileNameWithoutExtension(htmlFileName) + ".xml";

            do
            {
                // Finds a pair of file paths that share the same name, including any extra
                // postfix character added to one of them.
                // Example results: "filename.xml" --> "filename0.xml"
                //							        "filename.html"  "filename0.html" and
                var xmlFilePath = ReportGenerator.GetUniqueFilePath(filePath, xmlFileName, "xml", postFix);
                var htmlFilePath = ReportGenerator.GetUniqueFilePath(filePath, htmlFileName, "html", postFix);

                var xmlFilename = Path.GetFileNameWithoutExtension(xmlFilePath);
                var htmlFilename = Path.GetFileNameWithoutExtension(htmlFilePath);
                var lengthResult = string.Compare(xmlFilename, htmlFilename, StringComparison.OrdinalIgnoreCase);

                // When the names differ, the one with an added postfix sorts after the other, and
                // its postfix is copied to the partner. Example: "report0.xml" with "report.html"
                // tries "report0.html".
                if (lengthResult > 0) //the xml file path path is longer
                {
                    htmlFilename = xmlFilename; //add the same extra character
                    htmlFilePath = Path.Combine(filePath, htmlFilename + ".html");
                    if (File.Exists(htmlFilePath))
                    {
                        // If the adopted name exists, the next round starts from the number after
                        // the name's last underscore, so the counter moves past it.
                        postFix = int.Parse(htmlFilename.Substring(htmlFilename.LastIndexOf('_') + 1), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        _samplingReportFilePath = htmlFilePath;
                        _samplingXmlFilePath = xmlFilePath;
                        bFoundFilePath = true;
                    }
                }
                else if (lengthResult < 0) //the html file path is longer
                {
                    xmlFilename = htmlFilename; //add the same extra character
                    xmlFilePath = Path.Combine(filePath, xmlFilename + ".xml");
                    if (File.Exists(xmlFilePath))
                    {
                        postFix = int.Parse(xmlFilename.Substring(xmlFilename.LastIndexOf('_') + 1), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        _samplingReportFilePath = htmlFilePath;
                        _samplingXmlFilePath = xmlFilePath;
                        bFoundFilePath = true;
                    }
                }
                else
                {
                    _samplingReportFilePath = htmlFilePath;
                    _samplingXmlFilePath = xmlFilePath;
                    bFoundFilePath = true;
                }
            } while (!bFoundFilePath);
        }
    }
}
