/*
 * Exercises the Configurator's write operations on a knowledgebase built fresh for each test. Each
 * test changes one kind of setting and checks it through Reopen, a second Configurator on the same
 * folder, so a pass shows the change was saved rather than only held in memory. Country-level
 * changes are checked against the global values they extend, and revert calls are expected to
 * bring those global values back. Most tests also feed one invalid value and expect a
 * ValidationException, and ManageGazetteerSettings runs the engine over the saved setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Synonor.Drademex.Standardize;
using Synonor.Drademex.Standardize.Configuration;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Model.Validator;
using Synonor.Drademex.Standardize.Standardization;

namespace UnitTest.Standardize.Configuration
{
    /// <summary>
    /// Knowledge, rules, events, patterns and settings changed through a Configurator and read
    /// back by a new Configurator or the engine.
    /// </summary>
    [TestClass]
    public class ConfiguratorSettingsTests : ConfiguratorTestBase
    {
        /// <summary>
        /// Adds a definition, changes Confidence on the same instance and saves it again with
        /// UpdateUserKnowledge; the reopened value of 60 rather than 30 shows that the update
        /// reached storage under the same Key.
        /// </summary>
        [TestMethod]
        public void ManageUserKnowledgeDefinitions()
        {
            var definition = new UserKnowledgeDefinition { Classification = "Position", InfluenceTarget = "Company", InfluenceLevel = InfluenceLevel.Hint, TargetLine = TargetLine.Next, Confidence = 30 };
            Configurator.AddUserKnowledgeDefinition(definition);
            definition.Confidence = 60;
            Configurator.UpdateUserKnowledge(definition);
            Assert.AreEqual(60, Reopen().UserKnowledge.UserKnowledgeDefinitions[definition.Key].Confidence);

            // This definition matches the saved one in every field but Confidence and is still
            // refused, so Confidence does not make two definitions distinct.
            Assert.ThrowsExactly<ValidationException>(() => Configurator.AddUserKnowledgeDefinition(new UserKnowledgeDefinition { Classification = "Position", InfluenceTarget = "Company", InfluenceLevel = InfluenceLevel.Hint, TargetLine = TargetLine.Next, Confidence = 10 }));

            // Removal goes by Key, the same value the lookup after Reopen uses.
            Configurator.RemoveUserKnowledgeDefinition(definition.Key);
            Assert.IsFalse(Reopen().UserKnowledge.UserKnowledgeDefinitions.ContainsKey(definition.Key));
        }

        [TestMethod]
        public void ManageInitialLineContexts()
        {
            // The country takes the global contexts as its own, with one more.
            var context = new InitialLineContext();
            // Line rule 1 of the country's extra context gives Locality an initial score of 90.
            context.AddLineContext(1, new LineContextRule(new Dictionary<string, int?> { { "Locality", 90 } }));
            Configurator.AddInitialLineContextForCountry(context, "GBR");
            // 11 is the 10 global contexts counted in ReadTheConfigurationTree plus the 1 added
            // here.
            Assert.AreEqual(11, Reopen().GetEffectiveInitialLineContextContainerForCountry("GBR").InitialLineContexts.Count);

            Configurator.RevertInitialLineContextForCountry("GBR");
            Assert.AreEqual(10, Reopen().GetEffectiveInitialLineContextContainerForCountry("GBR").InitialLineContexts.Count, "revert falls back to the global contexts");

            // Group 1 is taken from the live global container; Single throws if the shipped set
            // has no group 1, or more than one.
            InitialLineContext global = Configurator.GlobalEffectiveInitialLineContextContainer.InitialLineContexts.Values.Single(c => c.Group == 1);
            // Line rule 1 is replaced with a Name score of 90, which the reopened container must
            // show.
            global.UpdateLineContext(1, new LineContextRule(new Dictionary<string, int?> { { "Name", 90 } }));
            Configurator.UpdateInitialLineContextForGlobal(global);
            Assert.AreEqual(90, Reopen().GlobalEffectiveInitialLineContextContainer.InitialLineContexts.Values.Single(c => c.Group == 1).LineContextRules[1].InitialScores["Name"].Score);

            var tooMany = new InitialLineContext();
            for (uint line = 1; line <= 11; line++)
            {
                tooMany.AddLineContext(line, new LineContextRule(new Dictionary<string, int?> { { "Name", 10 } }));
            }

            Assert.ThrowsExactly<ValidationException>(() => Configurator.UpdateInitialLineContextForGlobal(tooMany));
        }

        [TestMethod]
        public void ManageTokenContextAndDerivedInfluenceRules()
        {
            // A building number at the start of a line makes the line less likely to be a name.
            var tokenRule = new TokenContextRuleSet { TokenName = "BuildingNumber", TokenPosition = TokenPosition.Start, ActionClassification = "Name", ProbabilityImpact = -50, ProbabilityImpactType = ProbabilityImpactType.Influenced };
            // The rule goes to GBR only; the count of 1 after Reopen shows that GBR's effective
            // container holds no other token context rules.
            Configurator.AddTokenContextRuleForCountry(tokenRule, "GBR");
            Assert.AreEqual(1, Reopen().GetEffectiveTokenContextRuleContainerForCountry("GBR").TokenContextRuleSets.Count);
            // The refused rule differs from the accepted one in scope, in leaving TokenPosition
            // unset and in using ProbabilityImpactType.Integer; the test only pins down that this
            // combination is invalid.
            Assert.ThrowsExactly<ValidationException>(() => Configurator.AddTokenContextRuleForGlobal(new TokenContextRuleSet { TokenName = "BuildingNumber", ActionClassification = "Name", ProbabilityImpact = -50, ProbabilityImpactType = ProbabilityImpactType.Integer }));

            Configurator.RevertTokenContextRuleForCountry("GBR");
            // After the revert GBR has no token context rules, as before the add.
            Assert.AreEqual(0, Reopen().GetEffectiveTokenContextRuleContainerForCountry("GBR").TokenContextRuleSets.Count);

            var derivedRule = new DerivedInfluenceRuleSet { TokenName = "Title", ActionClassification = "Company", RelativeLine = RelativeLine.Next, ProbabilityImpact = 20, ProbabilityImpactType = ProbabilityImpactType.Integer };
            // Derived influence rules sit in the same container as token context rules, and they
            // are added and removed by Key at global level.
            Configurator.AddDerivedInfluenceRuleForGlobal(derivedRule);
            Assert.AreEqual(1, Reopen().GlobalEffectiveTokenContextRuleContainer.DerivedInfluenceRuleSets.Count);
            Configurator.RemoveDerivedInfluenceRuleForGlobal(derivedRule.Key);
            Assert.AreEqual(0, Reopen().GlobalEffectiveTokenContextRuleContainer.DerivedInfluenceRuleSets.Count);
        }

        [TestMethod]
        public void ManageDescriptiveEvents()
        {
            var added = new DescriptiveEvent(DescriptiveEventSeverity.Warning, "Raised by a rule of this test.");
            Configurator.AddDescriptiveEvent(added);
            // The shipped group holds 140 events, including number 140; AddDescriptiveEvent gives
            // the new one 141 and sets that number on the passed instance.
            Assert.AreEqual(141u, added.Number);

            // Update picks the event by the Number set here, so it changes the severity and text
            // of the existing event 140 instead of adding an event.
            var updated = new DescriptiveEvent(DescriptiveEventSeverity.Error, "Country not supported by the licence.") { Number = 140 };
            Configurator.UpdateDescriptiveEvent(updated);
            // The added event and the updated event are read from one reopened group, so neither
            // write undid the other.
            DescriptiveEventGroup events = Reopen().DescriptiveEventGroup;
            Assert.AreEqual("Raised by a rule of this test.", events.DescriptiveEvents[141].Description);
            Assert.AreEqual("Country not supported by the licence.", events.DescriptiveEvents[140].Description);

            // A description of 141 characters is refused.
            Assert.ThrowsExactly<ValidationException>(() => Configurator.AddDescriptiveEvent(new DescriptiveEvent(DescriptiveEventSeverity.Warning, new string('x', 141))));
        }

        [TestMethod]
        public void ManagePatternDefinitions()
        {
            var premiseAndStreet = new PatternDefinition { Name = "PremiseAndStreet" };
            premiseAndStreet.AddPatternContributor("BuildingNumber");
            // The country's PremiseAndStreet definition is set to a single contributor,
            // BuildingNumber.
            Configurator.UpdatePatternDefinitionForCountry(premiseAndStreet, "GBR");
            Assert.AreEqual(1, Reopen().GetEffectivePatternDefinitionContainerForCountry("GBR").PatternDefinitions["PremiseAndStreet"].PatternContributors.Count);

            Configurator.RevertPatternDefinitionForCountry("GBR");
            // Reverting drops the country's own definition; the 2 contributors seen afterwards
            // belong to the definition GBR falls back to.
            Assert.AreEqual(2, Reopen().GetEffectivePatternDefinitionContainerForCountry("GBR").PatternDefinitions["PremiseAndStreet"].PatternContributors.Count);

            // A global definition named Name with no contributors is refused.
            Assert.ThrowsExactly<ValidationException>(() => Configurator.UpdatePatternDefinitionForGlobal(new PatternDefinition { Name = "Name" }));
        }

        [TestMethod]
        public void ManageGazetteerSettings()
        {
            var settings = new GazetteerSettings { BestFitThreshold = 40 };
            // StandardizeHinted builds its engine on the same folder after this save, so the
            // standardisation below runs with the threshold of 40.
            Configurator.UpdateGazetteerSettingsForCountry(settings, "GBR");
            Assert.AreEqual(40, Reopen().GetEffectiveGazetteerSettingsForCountry("GBR").BestFitThreshold);

            // London now scores below the threshold.
            Assert.IsTrue(Standardize("10 Downing Street", "London").EventList.Any(e => e.TypeId == 79));
            // 10000 is refused where 40 was accepted.
            Assert.ThrowsExactly<ValidationException>(() => Configurator.UpdateGazetteerSettingsForCountry(new GazetteerSettings { BestFitThreshold = 10000 }, "GBR"));
        }

        [TestMethod]
        public void ManageLayoutFormats()
        {
            // A two-line layout: major street and locality on the first line, postcode on the
            // second.
            var compact = new LayoutFormat("Compact", "Street, town and postcode", new LayoutLine(null, new LayoutClassificationItem("MajorStreet", 0), new LayoutClassificationItem("Locality", 0)), new LayoutLine(null, new LayoutClassificationItem("Postcode", 0)));
            Configurator.AddLayoutFormatForCountry("GBR", compact);
            // The default is set by name, naming the layout added just before.
            Configurator.SetDefaultLayoutFormatForCountry("GBR", "Compact");
            Configurator reopened = Reopen();
            Assert.AreEqual("Compact", reopened.GetDefaultLayoutFormatForCountry("GBR").Name);
            // The country's effective layouts still include the global layout named Global beside
            // its own.
            Assert.IsTrue(reopened.GetEffectiveLayoutFormatForCountry("GBR").ContainsKey("Global"));

            // A global layout made only of a single Locality line is refused.
            Assert.ThrowsExactly<ValidationException>(() => Configurator.AddLayoutFormatForGlobal(new LayoutFormat("Towns", "No street", new LayoutLine(null, new LayoutClassificationItem("Locality", 0)))));

            Configurator.RemoveLayoutFormatForCountry("GBR", "Compact");
            // Removing the layout that was the country's default leaves GBR with no default at all
            // (null), not the GBR layout it named before.
            Assert.IsNull(Reopen().GetDefaultLayoutFormatForCountry("GBR"));
        }

        [TestMethod]
        public void ManageTheEventRaisingLevel()
        {
            // The level is reported as the configuration type that governs event raising, and it
            // is GlobalConfiguration until the country has a definition of its own.
            Assert.AreEqual(typeof(GlobalConfiguration), Configurator.GetEffectiveEventRaisingLevelForCountry("GBR"));
            Configurator.SetEventRaisingDefinitionForCountry("GBR", true);
            // Passing true gives GBR its own event-raising definition, which the reopened
            // Configurator reports as CountryConfiguration.
            Assert.AreEqual(typeof(CountryConfiguration), Reopen().GetEffectiveEventRaisingLevelForCountry("GBR"));
        }
    }
}
