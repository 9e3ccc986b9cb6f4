/*
 * Writes format-event and country sampling reports to disk: an HTML table of event frequencies and
 * two XML files of sampled transactions. Each public method gets an output path from
 * ReportGenerator.GetUniqueFilePath, creates the directory if it is missing, and opens the file
 * with FileMode.Create, which overwrites any existing file at that path. The event XML splits
 * samples by severity, groups each severity by EventType in first-seen order, and writes one Event
 * block per group. The country XML groups samples by layout country. Both XML forms render each
 * transaction through AppendElementsSegment and AppendOutputLinesSegment, with every attribute
 * value passed through ReportGenerator.XmlEscapeAndClean.
 */
namespace Synonor.Drademex.Standardize.Formatting
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Synonor.Drademex.Standardize.Report;

    internal class FormatEventAnalysis
    {
        /// <summary>
        /// Country name written in place of a null or empty LayoutCountry group key.
        /// </summary>
        private const string GlobalName = "Global";

        /// <summary>
        /// Writes Errors, Warnings and Information header rows, each followed by one row per
        /// dictionary entry, and returns the written path. Each statistic argument must really be a
        /// Dictionary&lt;string, int&gt;, or the cast throws InvalidCastException. The percentage
        /// is computed in decimal as value divided by totalNumberOfRecords, so a zero total throws
        /// DivideByZeroException once any dictionary has an entry. An empty dictionary writes only
        /// its header row.
        /// </summary>
        public static string GenerateEventStatisticReport(string filePath, string filename, IEnumerable errorEventStatistic, IEnumerable warningEventStatistic, IEnumerable infoEventStatistic, int totalNumberOfRecords)
        {
            string fullUniqueHtmlPath = ReportGenerator.GetUniqueFilePath(filePath, filename, "html", 0);

            // The directory must exist before File.Open runs, because opening a file does not
            // create missing folders.
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            using (StreamWriter sw = new StreamWriter(File.Open(fullUniqueHtmlPath, FileMode.Create)))
            {
                sw.WriteLine("<html>");
                sw.WriteLine("<h1>Format Event Statistic Report</h1>");
                sw.WriteLine("<table border=\"1\">");
                sw.WriteLine("<tr><td>Description</td><td>Frequency</td><td>%</td></tr>");

                sw.WriteLine("<tr><td><strong>Errors</strong></td><td>&nbsp;</td><td>&nbsp;</td></tr>");

                foreach (KeyValuePair<string, int> item in (Dictionary<string, int>)errorEventStatistic)
                {
                    // With the invariant culture, P2 shows the ratio with two decimals and a
                    // spaced percent sign: 3 of 200 records gives 0.015, printed as 1.50 %.
                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "<tr><td>{0}</td><td>{1}</td><td>{2:P2}</td></tr>", item.Key, item.Value, (decimal)item.Value / (decimal)totalNumberOfRecords));
                }

                sw.WriteLine("<tr><td><strong>Warnings</strong></td><td>&nbsp;</td><td>&nbsp;</td></tr>");

                foreach (KeyValuePair<string, int> item in (Dictionary<string, int>)warningEventStatistic)
                {
                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "<tr><td>{0}</td><td>{1}</td><td>{2:P2}</td></tr>", item.Key, item.Value, (decimal)item.Value / (decimal)totalNumberOfRecords));
                }

                sw.WriteLine("<tr><td><strong>Information</strong></td><td>&nbsp;</td><td>&nbsp;</td></tr>");

                foreach (KeyValuePair<string, int> item in (Dictionary<string, int>)infoEventStatistic)
                {
                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "<tr><td>{0}</td><td>{1}</td><td>{2:P2}</td></tr>", item.Key, item.Value, (decimal)item.Value / (decimal)totalNumberOfRecords));
                }

                sw.WriteLine("</table>");
                sw.WriteLine("</html>");
            }

            return fullUniqueHtmlPath;
        }

        /// <summary>
        /// Resolves the path, ensures the directory exists, delegates to the private overload of
        /// the same name, and returns the path that was written.
        /// </summary>
        public static string GenerateEventSamplingXml(string filePath, string filename, IEnumerable<IFormatEvent> eventSampleList)
        {
            string fullUniqueXmlPath = ReportGenerator.GetUniqueFilePath(filePath, filename, "xml", 0);
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            GenerateEventSamplingXml(fullUniqueXmlPath, eventSampleList);
            return fullUniqueXmlPath;
        }

        public static string GenerateCountrySamplingXml(string filePath, string filename, IEnumerable<KeyValuePair<IFormatInput, IFormatResult>> countrySampleList)
        {
            string fullUniqueXmlPath = ReportGenerator.GetUniqueFilePath(filePath, filename, "xml", 0);
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            GenerateCountrySamplingXml(fullUniqueXmlPath, countrySampleList);
            return fullUniqueXmlPath;
        }

        /// <summary>
        /// Filters the samples into three severity lists and writes them under one Events root in
        /// Error, Warning, Informational order. Events with any other severity are left out. The
        /// source is enumerated once for each filter.
        /// </summary>
        private static void GenerateEventSamplingXml(string fullUniqueXmlPath, IEnumerable<IFormatEvent> eventSampleList)
        {
            IList<IFormatEvent> errorEvents = eventSampleList.Where(e => e.Severity == EventSeverity.Error).ToList();
            IList<IFormatEvent> warningEvents = eventSampleList.Where(e => e.Severity == EventSeverity.Warning).ToList();
            IList<IFormatEvent> informationEvents = eventSampleList.Where(e => e.Severity == EventSeverity.Informational).ToList();

            using (StreamWriter sw = new StreamWriter(File.Open(fullUniqueXmlPath, FileMode.Create)))
            {
                sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                sw.WriteLine("<Events>");

                // An empty list is passed through, and PrintEventSegment then writes nothing, so
                // no empty severity element appears.
                if (errorEvents != null)
                    PrintEventSegment(sw, errorEvents);

                if (warningEvents != null)
                    PrintEventSegment(sw, warningEvents);

                if (informationEvents != null)
                    PrintEventSegment(sw, informationEvents);

                sw.WriteLine("</Events>");
            }
        }

        /// <summary>
        /// Writes one severity element that wraps an Event block for each EventType group. The
        /// element name is the first event's Severity text, for example &lt;Error&gt;, so all
        /// events in the list are expected to share that severity, as the caller's filters arrange.
        /// A null writer or an empty list writes nothing.
        /// </summary>
        private static void PrintEventSegment(StreamWriter sw, IList<IFormatEvent> events)
        {
            if (sw == null)
            {
                return;
            }

            if ((events == null) || events.Count == 0)
            {
                return;
            }

            IList<FormatEventGroup> groupedTransactions = GetGroupedTransactions(events);
            string severity = events.First().Severity.ToString();
            string eventSeverityTag = string.Format(CultureInfo.InvariantCulture, "<{0}>", ReportGenerator.XmlEscapeAndClean(severity));
            sw.WriteLine(eventSeverityTag);

            foreach (FormatEventGroup formatEventGroup in groupedTransactions)
            {
                IList<string> eventSegments = GenerateEventSegment(formatEventGroup.Events);
                foreach (string segment in eventSegments)
                {
                    sw.WriteLine(segment);
                }
            }

            string eventSeverityEndTag = string.Format(CultureInfo.InvariantCulture, "</{0}>", ReportGenerator.XmlEscapeAndClean(severity));
            sw.WriteLine(eventSeverityEndTag);
        }

        /// <summary>
        /// Builds the lines for one group: an Event element whose Name and TypeId come from the
        /// first item, then one Transaction per item holding an Input and an Output part. Groups
        /// reaching here come from GetGroupedTransactions and are never empty.
        /// </summary>
        private static IList<string> GenerateEventSegment(IList<IFormatEvent> eventItems)
        {
            IList<string> builder = new List<string>();
            builder.Add(string.Format(CultureInfo.InvariantCulture, "<Event Name=\"{0}\" TypeId=\"{1}\" >", ReportGenerator.XmlEscapeAndClean(eventItems.FirstOrDefault().Description), ReportGenerator.XmlEscapeAndClean(eventItems.FirstOrDefault().TypeId.ToString(CultureInfo.InvariantCulture))));
            builder.Add("<Transactions>");

            // One StringBuilder serves both parts of every transaction. It is cleared after each
            // use so an Output never carries text from the preceding Input.
            StringBuilder stringBuilder = new StringBuilder();

            foreach (IFormatEvent item in eventItems)
            {
                builder.Add("<Transaction>");

                // If the item has no input or no elements, nothing is appended, and the Input
                // element holds only a newline.
                AppendElementsSegment(item.FormatInput, stringBuilder);

                builder.Add(string.Format(CultureInfo.InvariantCulture, "<Input>\n{0}</Input>", stringBuilder.ToString()));
                stringBuilder.Clear();

                AppendOutputLinesSegment(item.FormattedLines, stringBuilder);

                builder.Add(string.Format(CultureInfo.InvariantCulture, "<Output>\n{0}</Output>", stringBuilder.ToString()));
                stringBuilder.Clear();

                builder.Add("</Transaction>");
            }

            builder.Add("</Transactions>");
            builder.Add("</Event>");
            return builder;
        }

        private static void GenerateCountrySamplingXml(string fullUniqueXmlPath, IEnumerable<KeyValuePair<IFormatInput, IFormatResult>> countrySampleList)
        {
            // Grouping ignores case, so "USA" and "usa" form one group keyed by the casing seen
            // first. Groups come out in first-appearance order.
            var groupedResults = countrySampleList.GroupBy(x => x.Key.LayoutCountry, StringComparer.OrdinalIgnoreCase);

            using (StreamWriter sw = new StreamWriter(File.Open(fullUniqueXmlPath, FileMode.Create)))
            {
                sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                sw.WriteLine("<Countries>");
                foreach (var groupedResult in groupedResults)
                {
                    var whiteSpace = GenerateCountrySegment(groupedResult);
                    foreach (string segment in whiteSpace)
                    {
                        sw.WriteLine(segment);
                    }
                }

                sw.WriteLine("</Countries>");
            }
        }

        /// <summary>
        /// Builds one Country element naming the country, or Global, with the AppliedLayout of the
        /// group's first result only. It then writes one Transaction per sample, holding the
        /// input's elements and the result's formatted lines.
        /// </summary>
        private static IList<string> GenerateCountrySegment(IGrouping<string, KeyValuePair<IFormatInput, IFormatResult>> groupedResults)
        {
            IList<string> builder = new List<string>();

            if (groupedResults.Count() < 1)
            {
                return builder;
            }

            string countryName = string.IsNullOrEmpty(groupedResults.Key) ? GlobalName : groupedResults.Key;
            builder.Add(string.Format(CultureInfo.InvariantCulture, "<Country Name=\"{0}\" AppliedLayout=\"{1}\">", ReportGenerator.XmlEscapeAndClean(countryName), ReportGenerator.XmlEscapeAndClean(groupedResults.ElementAt(0).Value.AppliedLayout)));

            builder.Add("<Transactions>");

            StringBuilder stringBuilder = new StringBuilder();

            // Reuses one builder for the input and output text, clearing it after each part.
            foreach (KeyValuePair<IFormatInput, IFormatResult> item in groupedResults)
            {
                builder.Add("<Transaction>");

                AppendElementsSegment(item.Key, stringBuilder);

                builder.Add(string.Format(CultureInfo.InvariantCulture, "<Input>\n{0}</Input>", stringBuilder.ToString()));
                stringBuilder.Clear();

                AppendOutputLinesSegment(item.Value.FormattedLines, stringBuilder);

                builder.Add(string.Format(CultureInfo.InvariantCulture, "<Output>\n{0}</Output>", stringBuilder.ToString()));
                stringBuilder.Clear();

                builder.Add("</Transaction>");
            }

            builder.Add("</Transactions>");
            builder.Add("</Country>");
            return builder;
        }

        /// <summary>
        /// Renders an input as a LayoutCountry element followed by an Elements block. Suppression
        /// flags are built fresh for each input, and SetElementToSuppress must fill them before
        /// ReadElements reads them. In the other order the dictionary would be empty and every
        /// element would be written.
        /// </summary>
        private static void AppendElementsSegment(IFormatInput formatInput, StringBuilder builder)
        {
            if (formatInput != null && formatInput.Elements != null)
            {
                Dictionary<Element, bool> elementSuppressionSetting = new Dictionary<Element, bool>();
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "<LayoutCountry Value=\"{0}\" />", ReportGenerator.XmlEscapeAndClean(formatInput.LayoutCountry)));
                builder.AppendLine("<Elements>");
                SetElementToSuppress(formatInput.Elements, elementSuppressionSetting);
                ReadElements(builder, formatInput.Elements, elementSuppressionSetting);
                builder.AppendLine("</Elements>");
            }
        }

        /// <summary>
        /// Numbers output lines from 1 in enumeration order, so three lines get Line="1", "2" and
        /// "3". An empty sequence appends nothing.
        /// </summary>
        private static void AppendOutputLinesSegment(IEnumerable<string> formattedLines, StringBuilder builder)
        {
            int lineNumber = 1;
            foreach (string line in formattedLines)
            {
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "<Line Line=\"{0}\" Value=\"{1}\" />", ReportGenerator.XmlEscapeAndClean(lineNumber.ToString(CultureInfo.InvariantCulture)), ReportGenerator.XmlEscapeAndClean(line)));
                lineNumber++;
            }
        }

        /// <summary>
        /// Marks each top-level element (Parent null) with an empty Value as suppressed; nested
        /// elements are never added. If an empty element has a direct child with a value, the last
        /// entry the dictionary enumerates is reset to false. Otherwise the method recurses into
        /// the children, so a value found deeper can still reset that entry. Example: an empty
        /// Premise with child Number="12" is added as true, then reset and written. An empty
        /// Premise with no children stays true and is skipped.
        /// </summary>
        private static void SetElementToSuppress(IEnumerable<Element> elements, Dictionary<Element, bool> elementSuppressionSetting)
        {
            foreach (var element in elements)
            {
                if (string.IsNullOrEmpty(element.Value))
                {
                    if (element.Parent == null)
                    {
                        // Add throws ArgumentException if an equal element is added twice in one
                        // pass.
                        elementSuppressionSetting.Add(element, true);
                    }

                    var subelements = element.SubElements;
                    if (subelements.Count() != 0)
                    {
                        // True when at least one direct child has a non-empty Value.
                        bool noValueInSubElementHierarchy = subelements.Any(x => !string.IsNullOrEmpty(x.Value));
                        if (noValueInSubElementHierarchy)
                        {
                            // On an empty dictionary LastOrDefault yields a null key, which the
                            // indexer rejects with ArgumentNullException.
                            Element lastElement = elementSuppressionSetting.LastOrDefault().Key;
                            elementSuppressionSetting[lastElement] = false;
                        }
                        else
                        {
                            SetElementToSuppress(element.SubElements, elementSuppressionSetting);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skips any element flagged true, together with all its descendants. Elements absent from
        /// the dictionary, which includes every nested element, are written even when their Value
        /// is empty. A leaf becomes a self-closing Element. An element with children opens an
        /// Element, wraps the recursive output in SubElements, then closes.
        /// </summary>
        private static void ReadElements(StringBuilder eventInput, IEnumerable<Element> elements, Dictionary<Element, bool> elementSuppressionSetting)
        {
            foreach (var element in elements)
            {
                if (elementSuppressionSetting.ContainsKey(element) && elementSuppressionSetting[element])
                {
                    continue;
                }

                if (element.SubElements.Count() == 0)
                {
                    eventInput.AppendLine(string.Format(CultureInfo.InvariantCulture, "<Element Name=\"{0}\" Value=\"{1}\" />", ReportGenerator.XmlEscapeAndClean(element.Name), ReportGenerator.XmlEscapeAndClean(element.Value)));
                }
                else
                {
                    eventInput.AppendLine(string.Format(CultureInfo.InvariantCulture, "<Element Name=\"{0}\" Value=\"{1}\" >", ReportGenerator.XmlEscapeAndClean(element.Name), ReportGenerator.XmlEscapeAndClean(element.Value)));
                    eventInput.AppendLine("<SubElements>");
                    ReadElements(eventInput, element.SubElements, elementSuppressionSetting);
                    eventInput.AppendLine("</SubElements>");
                    eventInput.AppendLine("</Element>");
                }
            }
        }

        /// <summary>
        /// Buckets events by EventType with a linear search over the groups built so far. Groups,
        /// and the events inside each group, keep their input order.
        /// </summary>
        private static IList<FormatEventGroup> GetGroupedTransactions(IList<IFormatEvent> eventList)
        {
            IList<FormatEventGroup> groupedEvents = new List<FormatEventGroup>();

            foreach (IFormatEvent eventItem in eventList)
            {
                var groupExistingForEventType = groupedEvents.Where(eg => eg.EventType == eventItem.EventType);

                if (groupExistingForEventType.Count() == 0)
                {
                    FormatEventGroup newGroup = new FormatEventGroup(eventItem.EventType);
                    newGroup.Events.Add(eventItem);
                    groupedEvents.Add(newGroup);
                }
                else
                {
                    FormatEventGroup existingGroup = groupExistingForEventType.FirstOrDefault();
                    existingGroup.Events.Add(eventItem);
                }
            }

            return groupedEvents;
        }
    }
}
