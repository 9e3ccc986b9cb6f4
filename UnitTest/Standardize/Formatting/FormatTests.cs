/*
 * Formats a record standardised by the shipped engine through a FormatEngine loaded with the
 * shipped layouts and events, as FormatHelper hands them over. Each test creates a session on that
 * engine, sets the layout dimension (characters per line, number of lines) and formats through a
 * transaction. The dimension must be configured before a transaction is created and cannot be
 * changed afterwards. The tests check which layout is applied, how lines are joined or truncated
 * to fit, which events are raised and what the session's reports contain.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Synonor.Drademex.Standardize;
using Synonor.Drademex.Standardize.Dal;
using Synonor.Drademex.Standardize.Formatting;
using Synonor.Drademex.Standardize.Report;
using Synonor.Drademex.Standardize.Standardization;

namespace UnitTest.Standardize.Formatting
{
    /// <summary>
    /// Formatting a standardised record into the layouts and events of the shipped knowledgebase,
    /// as a caller of the library joins FormatHelper and FormatEngine.
    /// </summary>
    [TestClass]
    public class FormatTests
    {
        private static readonly string[] Record = { "Mr John Smith", "Acme Ltd", "10 Downing Street", "London", "SW1A 2AA", "UK" };

        private FormatEngine _engine;
        private IFormatInput _record;

        [TestInitialize]
        public void CreateEngine()
        {
            // Standardisation runs on the shared knowledgebase with no default country set, unlike
            // ConfiguratorTestBase.
            StandardizeEngine standardizeEngine = Knowledgebase.CreateEngine();
            using (StandardizeSession session = standardizeEngine.CreateSession())
            {
                StandardizeTransaction transaction = session.CreateTransaction();
                foreach (string line in Record)
                {
                    transaction.AddLine(line);
                }

                IStandardizeResult result = transaction.Process();
                // DeriveGazetteerBestFit is called before CreateFormatInput, so the format input
                // is built from the result after that step.
                result.DeriveGazetteerBestFit();
                _record = FormatHelper.CreateFormatInput(result);
            }

            // Layouts and events are read from the same shared folder through a new provider.
            DalProvider provider = Knowledgebase.OpenProvider(Knowledgebase.Folder);
            _engine = new FormatEngine();
            foreach (IFormatConfiguration configuration in FormatHelper.GetFormatLayouts(provider))
            {
                // @GLOBAL@ marks the configuration that holds the global layouts; every other
                // configuration is registered under its LayoutCountry with its default layout
                // name.
                if (configuration.LayoutCountry == "@GLOBAL@")
                {
                    _engine.AddGlobalLayouts(configuration.DefaultLayoutName, configuration.FormatLayouts);
                }
                else
                {
                    _engine.AddCountryLayouts(configuration.LayoutCountry, configuration.DefaultLayoutName, configuration.FormatLayouts);
                }
            }

            // The full shipped event list is added; AnIncompleteEventListIsRefused shows that a
            // list lacking event 74 makes CreateSession throw.
            _engine.AddEventList(FormatHelper.GetFormatEvents(provider));
        }

        [TestMethod]
        public void FormatAStandardisedRecordByItsCountryLayout()
        {
            // Forty characters by six lines holds the GBR output without joining or truncation,
            // hence no events.
            FormatSession session = CreateSession(40, 6);
            // Another engine and its session leave this session's engine and layouts alone.
            new FormatEngine().CreateSession();
            IFormatResult result = Format(session, _record);

            Assert.AreEqual("GBR", result.AppliedLayout);
            // The GBR layout leaves out the input line UK and outputs Greater London, which is not
            // an input line.
            CollectionAssert.AreEqual(new[] { "Mr John Smith", "Acme Ltd", "10 Downing Street", "London", "Greater London", "SW1A 2AA" }, result.FormattedLines.ToArray());
            Assert.AreEqual(0, result.EventList.Count());
        }

        [TestMethod]
        public void InputForACountryWithoutLayoutsIsFormattedByTheGlobalLayout()
        {
            // FRA has no layouts of its own, so the global layout is applied and an event reports
            // it.
            var input = new FormatInput("FRA");
            input.AddElement("Locality.0", "Paris");
            input.AddElement("Country.0", "France");

            IFormatResult result = Format(CreateSession(40, 6), input);

            Assert.AreEqual("Global", result.AppliedLayout);
            CollectionAssert.AreEqual(new[] { "Paris", "France" }, result.FormattedLines.ToArray());
            // This wording comes from the knowledgebase's event list; an engine without one uses
            // different text, as AnEngineWithoutEventsUsesItsDefaultEvents shows.
            Assert.AreEqual("Formatting data under the global layout.", result.EventList.Single().Description);
        }

        [TestMethod]
        public void NominatedLayoutsAreUsed()
        {
            FormatSession session = CreateSession(40, 8);
            // SetCountryLayout nominates the Global layout for GBR within this session.
            session.SetCountryLayout("Global", "GBR");
            Assert.AreEqual("Global", Format(session, _record).AppliedLayout);

            FormatSession allCountries = CreateSession(40, 8);
            // SetLayout nominates one layout for all countries; the name given in lower case still
            // selects the layout reported as Global.
            allCountries.SetLayout("global");
            IFormatResult result = Format(allCountries, _record);
            Assert.AreEqual("Global", result.AppliedLayout);
            // Under the global layout UK is kept as the last line, whereas the GBR layout drops
            // it.
            Assert.AreEqual("UK", result.FormattedLines.Last());

            // Unknown layout names are refused by both kinds of nomination.
            Assert.ThrowsExactly<FormatOperationException>(() => CreateSession(40, 8).SetLayout("Missing"));
            Assert.ThrowsExactly<FormatOperationException>(() => CreateSession(40, 8).SetCountryLayout("Missing", "GBR"));
            // Once this session uses one layout for all countries, nominating the GBR layout
            // through SetLayout is refused.
            Assert.ThrowsExactly<FormatOperationException>(() => allCountries.SetLayout("GBR"));
        }

        [TestMethod]
        public void LinesAreJoinedOrTruncatedToFitTheDimension()
        {
            // Five lines cannot hold the six GBR lines, so London and Greater London share one
            // line, joined by a space, and event 74 is raised.
            IFormatResult joined = Format(CreateSession(40, 5), _record);
            CollectionAssert.AreEqual(new[] { "Mr John Smith", "Acme Ltd", "10 Downing Street", "London Greater London", "SW1A 2AA" }, joined.FormattedLines.ToArray());
            CollectionAssert.AreEqual(new[] { 74 }, joined.EventList.Select(e => e.TypeId).ToArray());

            // At 10 characters by 4 lines, long lines are cut to 10 characters (Mr John Smith
            // becomes Mr John Sm), only four lines are kept, and events 73 and 75 are raised in
            // that order.
            IFormatResult truncated = Format(CreateSession(10, 4), _record);
            CollectionAssert.AreEqual(new[] { "Mr John Sm", "Acme Ltd", "10 Downing", "London" }, truncated.FormattedLines.ToArray());
            CollectionAssert.AreEqual(new[] { 73, 75 }, truncated.EventList.Select(e => e.TypeId).ToArray());
        }

        [TestMethod]
        public void LayoutDimensionIsChecked()
        {
            FormatSession session = _engine.CreateSession();
            // The session has no dimension yet, so creating a transaction is refused.
            Assert.ThrowsExactly<FormatOperationException>(() => session.CreateTransaction());
            // 151 characters, 16 lines and 0 characters are refused, and 150 by 15 is accepted, so
            // those are the largest values allowed.
            Assert.ThrowsExactly<FormatOperationException>(() => session.ConfigureLayoutDimension(151, 6));
            Assert.ThrowsExactly<FormatOperationException>(() => session.ConfigureLayoutDimension(40, 16));
            Assert.ThrowsExactly<FormatOperationException>(() => session.ConfigureLayoutDimension(0, 6));
            session.ConfigureLayoutDimension(150, 15);
            // Once a dimension is configured it cannot be changed, even to values that would
            // otherwise be accepted.
            Assert.ThrowsExactly<FormatOperationException>(() => session.ConfigureLayoutDimension(40, 6));
            _engine.RemoveSession(session);
        }

        [TestMethod]
        public void AnEngineWithoutEventsUsesItsDefaultEvents()
        {
            var engine = new FormatEngine();
            // Only the global layouts are added, with no event list, so the engine uses its own
            // event texts.
            engine.AddGlobalLayouts("Global", FormatHelper.GetFormatLayouts(Knowledgebase.OpenProvider(Knowledgebase.Folder)).Single(c => c.LayoutCountry == "@GLOBAL@").FormatLayouts);
            FormatSession session = engine.CreateSession();
            session.ConfigureLayoutDimension(40, 6);
            var input = new FormatInput();
            input.AddElement("Locality.0", "Paris");

            Assert.AreEqual("Formatting data under 'global' layout.", Format(session, input).EventList.Single().Description);
        }

        [TestMethod]
        public void AnIncompleteEventListIsRefused()
        {
            var engine = new FormatEngine();
            // AddEventList accepts the shipped list without event 74; the refusal comes only when
            // a session is created.
            engine.AddEventList(FormatHelper.GetFormatEvents(Knowledgebase.OpenProvider(Knowledgebase.Folder)).Where(e => e.TypeId != 74));

            Assert.ThrowsExactly<FormatOperationException>(() => engine.CreateSession());
        }

        [TestMethod]
        public void SessionEventsAndReports()
        {
            FormatSession session = CreateSession(10, 4);
            // Reports go to a folder unique to this run, under the shared knowledgebase folder.
            session.ReportOutputPath = Path.Combine(Knowledgebase.Folder, "format-reports-" + Guid.NewGuid().ToString("N"));
            session.IsCollectEventDetail = true;
            Format(session, _record);

            // The one formatted record raised two events, 73 and 75, at this 10 by 4 dimension.
            Assert.AreEqual(2, session.GetEventList().Length);
            // GenerateEventStatisticReport returns the path of the written file, which carries the
            // text of event 73.
            StringAssert.Contains(File.ReadAllText(session.GenerateEventStatisticReport()), "One or more lines have been truncated.");

            // GenerateReport applies the shipped XSLT to the sampling data and returns the path of
            // the written file, which is read back here.
            string eventReport = File.ReadAllText(session.GenerateReport(DefaultXslt.FormatEventSampling, session.GenerateEventSamplingData()));
            StringAssert.Contains(eventReport, "73: One or more lines have been truncated.");
            // The sample shows the record's first line in its truncated form, Mr John Sm.
            StringAssert.Contains(eventReport, "1: Mr John Sm");

            string countryReport = File.ReadAllText(session.GenerateReport(DefaultXslt.FormatCountrySampling, session.GenerateCountrySamplingData(), "Countries"));
            // The country sample lists GBR together with the layout applied to it, and the
            // record's elements such as the surname Smith.
            StringAssert.Contains(countryReport, "GBR (layout GBR)");
            StringAssert.Contains(countryReport, "Surname = Smith");
        }

        /// <summary>
        /// Sessions on the shared engine get their dimension here, before any transaction is
        /// created.
        /// </summary>
        private FormatSession CreateSession(int length, int numberOfLines)
        {
            FormatSession session = _engine.CreateSession();
            session.ConfigureLayoutDimension(length, numberOfLines);
            return session;
        }

        /// <summary>
        /// Each call formats through a new transaction, so the result covers only this one input.
        /// </summary>
        private static IFormatResult Format(FormatSession session, IFormatInput input)
        {
            return session.CreateTransaction().Format(input);
        }
    }
}
