/*
 * Runs address standardisation end to end against the knowledgebase: before each test a new engine
 * and session are built, lines are fed to a transaction in the order given, and the processed
 * result is checked by line type, by dotted item path and by the ordered list of event type ids.
 * Session settings such as the default country, classification, transformation and date rules,
 * event detail collection and the report path are set on the shared session and then shape the
 * transactions it creates afterwards. The session is disposed after each test, so each test starts
 * from a fresh one.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Synonor.Drademex.Standardize;
using Synonor.Drademex.Standardize.Dal.Serializer;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Report;
using Synonor.Drademex.Standardize.Standardization;

namespace UnitTest.Standardize.Standardization
{
    /// <summary>
    /// Standardisation through StandardizeEngine, session, transaction and result, on the shipped
    /// knowledgebase.
    /// </summary>
    [TestClass]
    public class StandardizeTests
    {
        /// <summary>
        /// Both are replaced before each test, so rules and default countries set on the session
        /// last for one test only.
        /// </summary>
        private StandardizeEngine _engine;
        private StandardizeSession _session;

        [TestInitialize]
        public void CreateSession()
        {
            _engine = Knowledgebase.CreateEngine();
            _session = _engine.CreateSession();
        }

        [TestCleanup]
        public void DisposeSession()
        {
            _session.Dispose();
        }

        [TestMethod]
        public void StandardiseARecord()
        {
            // No default country is set, so the country here comes from the third line, and that
            // line is still kept under the Country line type with its raw value.
            IStandardizeResult result = Process("10 Downing Street", "London", "GBR");

            Assert.AreEqual("GBR", result.Country.Iso3);
            Assert.AreEqual("United Kingdom", result.Country.Name);
            // GetLine returns the values classified under a line type, while GetItem takes a
            // dotted path of line type, component and part, here splitting 10 Downing Street into
            // number, description and type.
            Assert.AreEqual("10 Downing Street", result.GetLine("PremiseAndStreet").Single().Value);
            Assert.AreEqual("London", result.GetLine("Locality").Single().Value);
            Assert.AreEqual("GBR", result.GetLine("Country").Single().Value);
            Assert.AreEqual("10", result.GetItem("PremiseAndStreet.Building.Number").Single().Value);
            Assert.AreEqual("Downing", result.GetItem("PremiseAndStreet.MajorStreet.Description").Single().Value);
            Assert.AreEqual("Street", result.GetItem("PremiseAndStreet.MajorStreet.Type").Single().Value);
            // AssertEvents demands this exact sequence of event type ids, so an added, dropped or
            // reordered event fails the test.
            AssertEvents(result, 33, 12, 48);
        }

        [TestMethod]
        public void NameAndOrganisationLinesAreTransformed()
        {
            // Name and company lines come first, and no line gives a country.
            IStandardizeResult result = Process("Mr John Smith", "Acme Ltd", "10 Downing Street", "London");

            Assert.AreEqual("Mr John Smith", result.GetLine("Name").Single().Value);
            Assert.AreEqual("Mr", result.GetItem("Name.Title").Single().Value);
            Assert.AreEqual("John", result.GetItem("Name.Forenames").Single().Value);
            Assert.AreEqual("Smith", result.GetItem("Name.Surname").Single().Value);
            Assert.AreEqual("Acme Ltd", result.GetLine("Company").Single().Value);
            // The list is compared in order, not as a set, and is four ids long here against three
            // in StandardiseARecord.
            AssertEvents(result, 35, 9, 15, 12);
        }

        [TestMethod]
        public void LinesLeftUnclassifiedAfterTransformationAreReported()
        {
            // The third line fits no line type, so it is kept under Unclassified and event 46 is
            // expected.
            IStandardizeResult result = Process("10 Downing Street", "London", "xyzzy");

            Assert.AreEqual("xyzzy", result.GetLine("Unclassified").Single().Value);
            Assert.IsTrue(result.EventList.Any(e => e.TypeId == 46));
        }

        [TestMethod]
        public void SetDefaultCountryTakesEachCodeFormat()
        {
            // With no probability or format given, the code is read as ISO 3166 alpha-3; the call
            // returns true when it is accepted.
            Assert.IsTrue(_session.SetDefaultCountry("GBR"));
            Assert.AreEqual("GBR", _session.DefaultCountry.Iso3);
            // The same country as an alpha-2 code, now with probability 60, which the session
            // keeps.
            Assert.IsTrue(_session.SetDefaultCountry("GB", 60, CountryInputFormat.Iso2));
            Assert.AreEqual(60, _session.DefaultCountryProbability);
            // The numeric code 826 resolves to the same country, GBR, and the probability becomes
            // 70.
            Assert.IsTrue(_session.SetDefaultCountry("826", 70, CountryInputFormat.IsoNumericCode));
            Assert.AreEqual("GBR", _session.DefaultCountry.Iso3);

            // With a default country set and no country line, the sequence starts with 31 instead
            // of the 33 seen when the country comes from a line.
            AssertEvents(Process("10 Downing Street", "London"), 31, 12, 48);
        }

        [TestMethod]
        public void SetDefaultCountryRejectsBadInput()
        {
            // Collected session events are read back through GetEventList after the failing call
            // below.
            _session.IsCollectEventDetail = true;
            // FRA is not in the shipped country resource: the call throws yet still leaves a
            // warning event of type 39 on the session.
            Assert.ThrowsExactly<StandardizeException>(() => _session.SetDefaultCountry("FRA"));
            Assert.AreEqual(DescriptiveEventSeverity.Warning, _session.GetEventList().Single(e => e.TypeId == 39).Severity);
            // A probability of 1000 is out of range and throws StandardizeException, while a
            // four-letter code given as Iso3 is refused with ArgumentException instead.
            Assert.ThrowsExactly<StandardizeException>(() => _session.SetDefaultCountry("GBR", 1000));
            Assert.ThrowsExactly<ArgumentException>(() => _session.SetDefaultCountry("GBRX", 50, CountryInputFormat.Iso3));
        }

        [TestMethod]
        public void TransactionCountryIsForcedOrInfluenced()
        {
            // SetIso3166 forces the transaction's country; the lines here name none and the
            // session has no default country.
            StandardizeTransaction forced = _session.CreateTransaction();
            forced.AddLine("10 Downing Street");
            forced.SetIso3166("GBR");
            IStandardizeResult forcedResult = forced.Process();
            Assert.AreEqual("GBR", forcedResult.Country.Iso3);
            // Forcing the country gives a sequence of its own, beginning with 41 and 62 and ending
            // with 50.
            AssertEvents(forcedResult, 41, 62, 12, 48, 50);

            StandardizeTransaction influenced = _session.CreateTransaction();
            influenced.AddLine("10 Downing Street");
            // InfluenceIso3166 takes a code, a probability and the code's format, here alpha-2 at
            // 100, and a single street line still gives GBR.
            influenced.InfluenceIso3166("GB", 100, CountryInputFormat.Iso2);
            Assert.AreEqual("GBR", influenced.Process().Country.Iso3);
        }

        [TestMethod]
        public void AnUnknownTransactionCountryRaisesAnEvent()
        {
            StandardizeTransaction transaction = _session.CreateTransaction();
            transaction.AddLine("10 Downing Street");
            transaction.AddLine("London");
            transaction.SetIso3166("FRA");

            // Forcing an unknown country does not throw; the transaction still processes and
            // reports event 39, the same type the session raises for an unknown default country.
            IStandardizeResult result = transaction.Process();

            Assert.IsTrue(result.EventList.Any(e => e.TypeId == 39));
            // The arguments are still checked after Process: a probability of 1000 throws here
            // just as it does for SetDefaultCountry.
            Assert.ThrowsExactly<StandardizeException>(() => transaction.InfluenceIso3166("GBR", 1000, CountryInputFormat.Iso3));
        }

        [TestMethod]
        public void ACountryWithoutConfigurationRaisesAnEvent()
        {
            // France is in the country resource, but has no configuration.
            string folder = Knowledgebase.BuildNew();
            // Opens the new folder's serialised resources, adds France to the country resource
            // only and saves it, so an engine built on this folder knows the country but has no
            // configuration for it.
            var resources = new BinarySerializationHelper(folder, null);
            CountryResource countries = resources.GetConfiguration<CountryResource>();
            countries.AddCountryDetail(new CountryDetail("France", "FR", "FRA", "French Republic", 250));
            resources.SaveConfiguration(countries);

            // A separate session on the modified folder, disposed by the using block; the shared
            // _session is not used in this test.
            using (StandardizeSession session = Knowledgebase.CreateEngine(folder).CreateSession())
            {
                session.SetDefaultCountry("GBR");
                StandardizeTransaction transaction = session.CreateTransaction();
                transaction.AddLine("10 Downing Street");
                transaction.SetIso3166("FRA");

                // The forced country is known but unconfigured, which gives a warning event of
                // type 44 rather than the 39 raised for an unknown country.
                Assert.AreEqual(DescriptiveEventSeverity.Warning, transaction.Process().EventList.Single(e => e.TypeId == 44).Severity);
            }
        }

        [TestMethod]
        public void LinesAreCheckedWhenTheyAreAdded()
        {
            StandardizeTransaction transaction = _session.CreateTransaction();
            // Department is refused as a line type name at once, at AddLine rather than at
            // Process.
            Assert.ThrowsExactly<ArgumentException>(() => transaction.AddLine("Acme Ltd", "Department"));
            // The lower-case name company is accepted when given as a suggested line type.
            transaction.AddLine("Acme Ltd", "company", UserInfluenceType.Suggested);
            // Ten more lines make eleven in all; processing keeps ten classified lines and raises
            // a warning event of type 40.
            for (int line = 0; line < 10; line++)
            {
                transaction.AddLine("line " + line);
            }

            IStandardizeResult result = transaction.Process();

            Assert.AreEqual(DescriptiveEventSeverity.Warning, result.EventList.Single(e => e.TypeId == 40).Severity);
            Assert.AreEqual(10, result.ClassifiedLines.Count);
        }

        [TestMethod]
        public void NormaliseAnElementWithEachOperation()
        {
            IStandardizeResult result = Process("10 Downing St", "London");
            // Reads the street type afresh on each call, because Normalize changes the result in
            // place.
            Func<string> streetType = () => result.GetItem("PremiseAndStreet.MajorStreet.Type").Single().Value;

            // St is first spelt out as STREET, then put into the primary language as STRYD, then
            // abbreviated to ST; each call starts from the value the previous one left.
            result.Normalize("StreetType", NormalizationOperation.StandardSpelling);
            Assert.AreEqual("STREET", streetType());
            Assert.IsTrue(result.EventList.Any(e => e.TypeId == 80));
            result.Normalize("StreetType", NormalizationOperation.PrimaryLanguage);
            Assert.AreEqual("STRYD", streetType());
            result.Normalize("StreetType", NormalizationOperation.StandardAbbreviation);
            Assert.AreEqual("ST", streetType());
            Assert.IsTrue(result.EventList.Any(e => e.TypeId == 81));
            // After the abbreviation only event 81 remains for the element; event 80 from the
            // first call is gone.
            Assert.IsFalse(result.EventList.Any(e => e.TypeId == 80), "the latest normalisation of an element decides its event");
        }

        [TestMethod]
        public void NormaliseAnElementToAState()
        {
            IStandardizeResult result = Process("Dr John Smith", "10 Downing Street", "London");
            Func<string> title = () => result.GetItem("Name.Title").Single().Value;

            // Normalises to a state rather than by an operation: FULL gives DOCTOR, and
            // CASE_ADJUSTED_FULL gives Doctor.
            result.Normalize("Title", NormalizationState.FULL);
            Assert.AreEqual("DOCTOR", title());
            result.Normalize("Title", NormalizationState.CASE_ADJUSTED_FULL);
            Assert.AreEqual("Doctor", title());
        }

        [TestMethod]
        public void NormaliseRejectsWhatItCannotDo()
        {
            IStandardizeResult result = Process("10 Downing Street", "London");

            // Postcode with StandardSpelling throws, and so does naming the same operation twice
            // for StreetType.
            Assert.ThrowsExactly<StandardizeException>(() => result.Normalize("Postcode", NormalizationOperation.StandardSpelling));
            Assert.ThrowsExactly<StandardizeException>(() => result.Normalize("StreetType", NormalizationOperation.StandardSpelling, NormalizationOperation.StandardSpelling));
        }

        [TestMethod]
        public void DeriveTheGazetteerBestFit()
        {
            // The country line here is UK, not GBR.
            IStandardizeResult result = Process("10 Downing Street", "Whitehall", "UK");

            // Naming only Postcode fills the postcode line and item with SW1A 2AA but leaves
            // Province empty.
            result.DeriveGazetteerBestFit("Postcode");
            Assert.AreEqual("SW1A 2AA", result.GetLine("Postcode").Single().Value);
            Assert.AreEqual("SW1A 2AA", result.GetItem("Postcode.Postcode").Single().Value);
            Assert.AreEqual(0, result.GetLine("Province").Count);

            // With no element named, the best fit also fills the other elements, here Province as
            // Greater London.
            result.DeriveGazetteerBestFit();
            Assert.AreEqual("Greater London", result.GetLine("Province").Single().Value);
            // The four events after the base sequence come as 136, 139, 138, 137, not in sorted
            // order.
            AssertEvents(result, 33, 12, 48, 136, 139, 138, 137);
        }

        [TestMethod]
        public void ClassificationRulesClassifyLines()
        {
            // Adds a new line type, Reference, matched by a regular expression.
            _session.AddClassificationRule("Reference", "^REF[0-9]+$");
            // A rule for an existing line type such as Locality throws, and so does a pattern that
            // does not compile.
            Assert.ThrowsExactly<StandardizeException>(() => _session.AddClassificationRule("Locality", "^L"));
            Assert.ThrowsExactly<StandardizeException>(() => _session.AddClassificationRule("Account", "(unclosed"));

            IStandardizeResult result = Process("10 Downing Street", "London", "REF123");

            // The third line matches the Reference rule and is classified by it, raising event 67.
            Assert.AreEqual("REF123", result.GetLine("Reference").Single().Value);
            Assert.IsTrue(result.EventList.Any(e => e.TypeId == 67));
        }

        [TestMethod]
        public void TransformationRulesSplitLinesIntoComponents()
        {
            // The named groups in the pattern become the line's items, Account.Bank and
            // Account.Number.
            _session.AddTransformationRule("Account", "^(?<Bank>[0-9]{2})-(?<Number>[0-9]{4})$");
            StandardizeTransaction transaction = _session.CreateTransaction();
            transaction.AddLine("10 Downing Street");
            // TransformLine adds a line already assigned to a line type; a type with no rule, such
            // as Unknown, throws at once.
            transaction.TransformLine("12-3456", "Account");
            Assert.ThrowsExactly<StandardizeException>(() => transaction.TransformLine("12-3456", "Unknown"));

            IStandardizeResult result = transaction.Process();

            Assert.AreEqual("12", result.GetItem("Account.Bank").Single().Value);
            Assert.AreEqual("3456", result.GetItem("Account.Number").Single().Value);
            Assert.IsTrue(result.EventList.Any(e => e.TypeId == 68));
        }

        [TestMethod]
        public void DateTransformationRulesFormatDates()
        {
            // Two rules for Birthday, a general one and one for GB with a century break of 20, and
            // one for Anniversary with a break of 21.
            _session.AddDateTransformationRule("Birthday", "dd/MM/yyyy", "yyyy-MM-dd");
            _session.AddDateTransformationRule("Birthday", "MM/dd/yy", "dd.MM.yyyy", 20, "GB", CountryInputFormat.Iso2);
            _session.AddDateTransformationRule("Anniversary", "d/M/y", "dd.MM.yyyy", 21);
            // Once Birthday has date rules, adding a plain transformation rule for it throws.
            Assert.ThrowsExactly<StandardizeException>(() => _session.AddTransformationRule("Birthday", "^x$"));

            StandardizeTransaction transaction = _session.CreateTransaction();
            transaction.AddLine("10 Downing Street");
            transaction.AddLine("London");
            transaction.TransformLine("12/25/60", "Birthday");
            transaction.TransformLine("1/7/60", "Anniversary");
            IStandardizeResult result = transaction.Process();

            // 12/25/60 read as MM/dd/yy is month 12, day 25, year 60, which with break 20 becomes
            // 1960 and is written as 25.12.1960; 1/7/60 read as d/M/y with break 21 becomes
            // 01.07.2060.
            Assert.AreEqual("25.12.1960", result.GetLine("Birthday").Single().Value);
            Assert.AreEqual("01.07.2060", result.GetLine("Anniversary").Single().Value, "a one-letter year takes the rule's century break");
            Assert.AreEqual("1960", result.GetItem("Birthday.Year").Single().Value);
            // 25 December 1960 was a Sunday; the date is also split into items such as Year and
            // DayOfWeek.
            Assert.AreEqual("Sunday", result.GetItem("Birthday.DayOfWeek").Single().Value);
            Assert.IsTrue(result.EventList.Any(e => e.TypeId == 71));
        }

        [TestMethod]
        public void ADateThatDoesNotParseFailsItsTransformation()
        {
            _session.AddDateTransformationRule("Birthday", "dd/MM/yyyy", "yyyy-MM-dd", 21);
            StandardizeTransaction transaction = _session.CreateTransaction();
            transaction.AddLine("10 Downing Street");
            // 31 February does not exist, so dd/MM/yyyy cannot parse it; event 72 is raised
            // instead of an exception.
            transaction.TransformLine("31/02/1990", "Birthday");

            IStandardizeResult result = transaction.Process();

            Assert.IsTrue(result.EventList.Any(e => e.TypeId == 72));
        }

        [TestMethod]
        public void SessionEventsAndReports()
        {
            // A folder name with a new GUID keeps each run's reports apart.
            string reportFolder = Path.Combine(Knowledgebase.Folder, "reports-" + Guid.NewGuid().ToString("N"));
            _session.ReportOutputPath = reportFolder;
            _session.IsCollectEventDetail = true;
            Process("10 Downing Street", "London", "GBR");
            Process("1 Unknown Way");

            Assert.IsTrue(_session.GetEventList().Any(e => e.TypeId == 12));
            // GenerateEventStatisticReport returns the path of the written report, whose text
            // includes event descriptions.
            StringAssert.Contains(File.ReadAllText(_session.GenerateEventStatisticReport()), "Explicit transformation rule applied to premise and street.");

            // Data is generated into a file first, then rendered by GenerateReport through a
            // built-in or a custom XSLT, which returns the output file's path.
            string samplingData = _session.GenerateEventSamplingData();
            string samplingReport = File.ReadAllText(_session.GenerateReport(DefaultXslt.EventSampling, samplingData));
            StringAssert.Contains(samplingReport, "1 Unknown Way");
            StringAssert.Contains(samplingReport, "PremiseAndStreet: 10 Downing Street");

            string patternData = _session.GeneratePatternAnalysisData();
            string patternReport = File.ReadAllText(_session.GenerateReport(DefaultXslt.PatternAnalysis, patternData, "Patterns"));
            // The rendered pattern table is expected to hold a NUT cell.
            StringAssert.Contains(patternReport, "<td>NUT</td>");

            // The custom stylesheet counts the Pattern elements in the data, of which there are
            // two here.
            string stylesheet = Path.Combine(reportFolder, "count.xslt");
            File.WriteAllText(stylesheet, "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:output method=\"text\"/><xsl:template match=\"/\">patterns: <xsl:value-of select=\"count(//Pattern)\"/></xsl:template></xsl:stylesheet>");
            Assert.AreEqual("patterns: 2", File.ReadAllText(_session.GenerateReport(stylesheet, patternData)).Trim());
        }

        [TestMethod]
        public void AReportPathThatCannotBeWrittenFails()
        {
            // The report path is placed under an existing file, so no folder can be created there.
            string file = Path.Combine(Knowledgebase.Folder, "GlobalConfiguration.bin");
            _session.ReportOutputPath = Path.Combine(file, "reports");
            Process("10 Downing Street", "London");

            // Throws, unlike ThrowsExactly, also accepts any subtype of IOException; a missing
            // data file for GenerateReport must give FileNotFoundException itself.
            Assert.Throws<IOException>(() => _session.GenerateEventSamplingData());
            Assert.ThrowsExactly<FileNotFoundException>(() => _session.GenerateReport(DefaultXslt.EventSampling, Path.Combine(file, "missing.xml")));
        }

        /// <summary>
        /// Adds each line in order to a new transaction on the shared session and processes it, so
        /// settings made earlier in a test apply.
        /// </summary>
        private IStandardizeResult Process(params string[] lines)
        {
            StandardizeTransaction transaction = _session.CreateTransaction();
            foreach (string line in lines)
            {
                transaction.AddLine(line);
            }

            return transaction.Process();
        }

        /// <summary>
        /// Compares the ordered event type ids; the failure message lists the actual ids, so a
        /// changed sequence can be read straight from the test output.
        /// </summary>
        private static void AssertEvents(IStandardizeResult result, params int[] expected)
        {
            CollectionAssert.AreEqual(expected, result.EventList.Select(e => e.TypeId).ToArray(), string.Join(", ", result.EventList.Select(e => e.TypeId)));
        }
    }
}
