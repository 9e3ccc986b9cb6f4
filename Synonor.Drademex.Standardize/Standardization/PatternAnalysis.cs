namespace Synonor.Drademex.Standardize.Standardization
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using Report;
    using System.Linq;
    using System.Xml;
    using System.Security;

    
    /// <summary>
    /// Builds an XML dump and an HTML report of the name, organisation and premise-and-street
    /// pattern events.
    /// </summary>
    internal class PatternAnalysis
    {
        #region DEFAULTS

        /// <summary>
        /// The default Pattern Analysis Report Style Sheet file path
        /// </summary>
        private const string DefaultPatternAnalysisReportSyleSheet = @"PatternStyleSheet.xslt";

        #endregion

        private IEnumerable<StandardizeEvent> _eventList;

        /// <summary>
        /// The path of the xslt for Pattern Analysis
        /// </summary>
        private string _patternAnalysisStyleSheet;

        /// <summary>
        /// The file path of the XML file for Pattern Analysis
        /// </summary>
        private string _patternAnalysisXmlFilePath;

        /// <summary>
        /// The file path of the report for Pattern Analysis
        /// </summary>
        private string _patternAnalysisReportFilePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="PatternAnalysis"/> class.
        /// </summary>
        /// <param name="eventList">
        /// The list of standardize events to sort
        /// </param>
        public PatternAnalysis(IEnumerable<StandardizeEvent> eventList)
        {
            // Only the three pattern types are kept. The query is deferred, so it runs against the
            // source list each time the events are read, and later additions to that list are
            // included.
            this._eventList = eventList.Where(n => n.TransformPatternType.Equals(TransformationPattern.Name) || n.TransformPatternType.Equals(TransformationPattern.Organisation) || n.TransformPatternType.Equals(TransformationPattern.PremiseAndStreet)).OrderBy(n => n.TransformPatternType).ThenBy(n => n.TypeId);
            this._patternAnalysisStyleSheet = DefaultPatternAnalysisReportSyleSheet;
        }
        
        /// <summary>
        /// Generates a Standardize Patterns Analysis Report in HTML format
        /// </summary>
        /// <param name="filePath">The file path excluding the file name</param>
        /// <param name="fileName">The file name excluding the extension</param>
        /// <returns>The file path of the created report</returns>
        public string GenerateReport(string filePath, string fileName)
        {
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            // Find unique xml and html file paths that share the same file name
            string xmlFileName;
            string reportFileName;
            int fileIndex = 0;
            // The index keeps rising until the xml and html paths share one file name, so the two
            // files always pair up even when earlier names already exist for only one extension.
            do
            {
                this._patternAnalysisXmlFilePath = ReportGenerator.GetUniqueFilePath(filePath, fileName, "xml", fileIndex);
                this._patternAnalysisReportFilePath = ReportGenerator.GetUniqueFilePath(filePath, fileName, "html", fileIndex);
                xmlFileName = Path.GetFileNameWithoutExtension(this._patternAnalysisXmlFilePath);
                reportFileName = Path.GetFileNameWithoutExtension(this._patternAnalysisReportFilePath);
                fileIndex++;
            }
            while (!xmlFileName.Equals(reportFileName));

            // The XML must be written before the transform reads it.
            this.GenerateXMLData(_patternAnalysisXmlFilePath);

            // Generate the Report by transforming the xml using the xslt
            ReportGenerator.GenerateHtmlReport(this._patternAnalysisStyleSheet, this._patternAnalysisXmlFilePath, this._patternAnalysisReportFilePath);

            // Return the path of the report
            return this._patternAnalysisReportFilePath;
        }

        /// <summary>
        /// Generates an XML dump of patterns from standardize events
        /// </summary>
        /// <param name="filePath">The file path excluding the file name</param>
        /// <param name="fileName">The file name excluding the extension</param>
        /// <returns>The file path of the created XML</returns>
        public string GenerateXMLData(string filePath, string fileName)
        {
            // Index 0 is passed, so any numbering comes only from GetUniqueFilePath.
            this._patternAnalysisXmlFilePath = ReportGenerator.GetUniqueFilePath(filePath, fileName, "xml", 0);
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            return this.GenerateXMLData(this._patternAnalysisXmlFilePath);
        }

        /// <summary>
        /// Generates the XML data.
        /// </summary>
        /// <param name="uniqueFilePath">The unique file path.</param>
        /// <returns></returns>
        private string GenerateXMLData(string uniqueFilePath)
        {
            // FileMode.Create overwrites a file already at this path.
            using (Stream fs = File.Open(uniqueFilePath, FileMode.Create))
            using (StreamWriter sw = new StreamWriter(fs))
            {
                sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                sw.WriteLine("<Patterns>");
                
                // Sections are written in a fixed order: names, then organisations, then premise
                // and street.
                var nameEventList = GroupPatternByDecendingCount(_eventList.Where(eventitem => eventitem.TransformPatternType == TransformationPattern.Name));
                var organisationEventList = GroupPatternByDecendingCount(_eventList.Where(eventitem => eventitem.TransformPatternType == TransformationPattern.Organisation));
                var premiseAndStreetEventList = GroupPatternByDecendingCount(_eventList.Where(eventitem => eventitem.TransformPatternType == TransformationPattern.PremiseAndStreet));

                var orderedEventList = new List<StandardizeEvent>();
                orderedEventList.AddRange(nameEventList);
                orderedEventList.AddRange(organisationEventList);
                orderedEventList.AddRange(premiseAndStreetEventList);

                foreach (var eventItem in orderedEventList)
                {
                    // Every attribute value is escaped, because the element is built by string
                    // formatting and not by an XML writer.
                    var element = string.Format(
                        CultureInfo.InvariantCulture,
                        "<Pattern Segment=\"{0}\" Event=\"{1}\" Severity=\"{2}\" Pattern=\"{3}\" MatchedString=\"{4}\"/>",
                        XmlEscapeAndClean(eventItem.TransformPatternType.ToString()),
                        XmlEscapeAndClean(eventItem.Name),
                        XmlEscapeAndClean(eventItem.Severity.ToString()),
                        XmlEscapeAndClean(eventItem.PatternMatched),
                        XmlEscapeAndClean(eventItem.StringMatched));
                           
                    sw.WriteLine(element);
                }

                sw.WriteLine("</Patterns>");
            }

            // Returns the last path stored in the field, which GenerateReport and the public
            // overload set before calling here.
            return this._patternAnalysisXmlFilePath;
        }


        /// <summary>
        /// Groups the patterns by their first event type and then orders by decending count within each event type
        /// </summary>
        /// <param name="events">The events.</param>
        /// <returns></returns>
        private static List<StandardizeEvent> GroupPatternByDecendingCount(IEnumerable<StandardizeEvent> events)
        {
            var orderedEvents = new List<StandardizeEvent>();
            // Events are grouped by description. Within each description, pattern groups come by
            // descending size, e.g. a pattern seen 5 times precedes one seen 2 times. The order of
            // the descriptions themselves follows the order in which they first appear.
            var groupedStandardizeEvents = events.GroupBy(eventItem => eventItem.Name);
            foreach (var eventGroup in groupedStandardizeEvents)
            {
                var patternGroup = eventGroup.GroupBy(e => e.PatternMatched).OrderByDescending(g => g.Count());
                foreach (var matchedPattern in patternGroup)
                {
                    orderedEvents.AddRange(matchedPattern.ToList());
                }
            }

            return orderedEvents;
        }

        /// <summary>
        /// Escapes the XML and removes any character that is not a valid XML character, e.g. control characters.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns></returns>
        private static string XmlEscapeAndClean(string content)
        {
            var xmlEscapedString = SecurityElement.Escape(content);
            // Characters that are invalid in XML, such as most control characters, become '_'
            // after escaping, so the output still parses.
            return new string(xmlEscapedString.Select(ch => XmlConvert.IsXmlChar(ch) ? ch : '_').ToArray());
        }
    }
}
