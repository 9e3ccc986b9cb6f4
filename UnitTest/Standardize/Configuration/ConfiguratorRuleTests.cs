/*
 * Tests that generic, name, organisation and premise-and-street rules can be added, updated,
 * swapped, removed and reverted through the base class's Configurator at global, country and
 * language scope. Rules are built from PatternToken objects, each with its own regex group name.
 * The same token object appears in both the match pattern and the output, which places the matched
 * token in the output. A test usually shows a sample record's result without the rule, adds the
 * rule, shows the result change, and reads back the stored execution order or rule count through
 * Reopen(). Three rules built only to be rejected must throw ValidationException when added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Synonor.Drademex.Standardize;
using Synonor.Drademex.Standardize.Configuration;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Model.Validator;
using Synonor.Drademex.Standardize.Standardization;

namespace UnitTest.Standardize.Configuration
{
    /// <summary>
    /// Manipulation and transformation rules added, updated, swapped, removed and reverted
    /// through a Configurator; an added rule changes the result of a record that it matches.
    /// </summary>
    [TestClass]
    public class ConfiguratorRuleTests : ConfiguratorTestBase
    {
        [TestMethod]
        public void ManageGenericLineManipulations()
        {
            // The street and its number are on separate lines, so there is no PremiseAndStreet
            // result until a manipulation joins them.
            Assert.AreEqual(0, Standardize("Downing Street", "10", "London").GetLine("PremiseAndStreet").Count);

            // A street followed by its number on the next line become one line.
            Manipulation joinNumber = StreetThenNumber(1);
            // Added at country scope for GBR, with execution order 1.
            Configurator.AddGenericManipulationForCountry(joinNumber, "GBR");
            Assert.AreEqual("10 Downing Street", Standardize("Downing Street", "10", "London").GetLine("PremiseAndStreet").Single().Value);

            // A second copy of the same rule at order 2. Swapping it with true moves it to order 1
            // and pushes the first rule from 1 to 2, as the read-back shows.
            Manipulation second = StreetThenNumber(2);
            Configurator.AddGenericManipulationForCountry(second, "GBR");
            Configurator.SwapGenericManipulationForCountry(second, true, "GBR");
            Dictionary<string, Manipulation> swapped = Reopen().GetEffectiveGenericManipulationContainerForCountry("GBR").Manipulations.ToDictionary(m => m.Key, m => m.Value);
            Assert.AreEqual(1, swapped[second.Key].ExecutionOrder);
            Assert.AreEqual(2, swapped[joinNumber.Key].ExecutionOrder);

            // Generic manipulation removal takes the key first and the country second, the reverse
            // of the transformation removals below. Removing one rule leaves one, and reverting
            // GBR leaves none.
            Configurator.RemoveGenericManipulationForCountry(second.Key, "GBR");
            Assert.AreEqual(1, Reopen().GetEffectiveGenericManipulationContainerForCountry("GBR").Manipulations.Count);
            Configurator.RevertGenericManipulationForCountry("GBR");
            Assert.AreEqual(0, Reopen().GetEffectiveGenericManipulationContainerForCountry("GBR").Manipulations.Count);

            // A manipulation whose match and output are the same single Surname token is rejected
            // when added at global scope.
            Assert.ThrowsExactly<ValidationException>(() => Configurator.AddGenericManipulationForGlobal(new Manipulation(new[] { new PatternLine(Token("Surname", "S", "g1")) }, new[] { new PatternLine(Token("Surname", "S", "g1")) }, "Not a contributor", 1)));

            // The ANY operator stands for a token of the line, not for the break to the next line.
            PatternToken type = Token("StreetType", "T", "g1");
            // The output keeps only the type. Anchored with ^ and $, the match pattern must accept
            // the type code T followed by the building-number code N and reject T followed by a
            // comma.
            var anyAfterType = new Manipulation(new[] { new PatternLine(type, PatternOperator.AnyOperator) }, new[] { new PatternLine(type) }, "Type and any token", 1);
            Assert.IsTrue(Regex.IsMatch("TN", "^" + anyAfterType.MatchPattern + "$"));
            Assert.IsFalse(Regex.IsMatch("T,", "^" + anyAfterType.MatchPattern + "$"));
        }

        [TestMethod]
        public void ManageOrganisationTransformations()
        {
            // Without the rule, two company lines raise event 57.
            Assert.IsTrue(Standardize("Acme Ltd", "Beta Ltd").EventList.Any(e => e.TypeId == 57));

            // Two company lines in a row, at the language of the country.
            Configurator.CreateLanguage(new Language("English"));
            // GBR is placed under English, so a rule added for English applies to a GBR record.
            Configurator.MoveCountryToLanguage("GBR", "English");
            // Both captured companies go into the single Company output. The result then holds two
            // Company results and raises event 15.
            Transformation twoCompanies = TwoCompanies(1);
            Configurator.AddOrganisationTransformationForLanguage(twoCompanies, "English");
            IStandardizeResult result = Standardize("Acme Ltd", "Beta Ltd");
            Assert.AreEqual(2, result.GetLine("Company").Count);
            Assert.IsTrue(result.EventList.Any(e => e.TypeId == 15));

            // The same rule object is changed to Ambiguous and updated under its key, and the
            // record then raises event 16.
            twoCompanies.TransformType = TransformType.Ambiguous;
            Configurator.UpdateOrganisationTransformationForLanguage(twoCompanies, "English");
            Assert.IsTrue(Standardize("Acme Ltd", "Beta Ltd").EventList.Any(e => e.TypeId == 16));

            Transformation second = TwoCompanies(2);
            Configurator.AddOrganisationTransformationForLanguage(second, "English");
            Configurator.SwapOrganisationTransformationForLanguage(second, true, "English");
            // Swapping with true puts the second rule, added at order 2, at order 1.
            Assert.AreEqual(1, Reopen().GetEffectiveOrganisationTransformationContainerForLanguage("English").Transformations[second.Key].ExecutionOrder);

            // Transformation removal takes the scope name first and the key second. After the
            // revert, GBR's effective container holds one rule.
            Configurator.RemoveOrganisationTransformationForLanguage("English", second.Key);
            Configurator.RevertOrganisationTransformationForLanguage("English");
            Assert.AreEqual(1, Reopen().GetEffectiveOrganisationTransformationContainerForCountry("GBR").Transformations.Count, "revert falls back to the global rule");
        }

        [TestMethod]
        public void ManageNameTransformations()
        {
            // Before the rule, "Mr Smith" yields no Name.Surname.
            Assert.AreEqual(0, Standardize("Mr Smith", "10 Downing Street").GetItem("Name.Surname").Count);

            // A title and a surname.
            PatternToken title = Token("Title", "L", "g1");
            // The unclassified token captures the word after the title, so in "Mr Smith" Smith
            // fills Surname. The rule is added at execution order 2.
            PatternToken surname = Token(PatternOperator.UnclassifiedPatternName, PatternOperator.UnclassifiedPatternValue, "g2");
            var rule = new Transformation(new[] { new PatternLine(title, surname) }, new[] { new Dictionary<string, PatternLine> { { "Title", new PatternLine(title) }, { "Surname", new PatternLine(surname) } } }, TransformType.Explicit, "Title and surname", 2);
            Configurator.AddNameTransformationForCountry(rule, "GBR");
            IStandardizeResult result = Standardize("Mr Smith", "10 Downing Street");
            Assert.AreEqual("Smith", result.GetItem("Name.Surname").Single().Value);

            // After the swap, the rule's stored order still reads 2.
            Configurator.SwapNameTransformationForCountry(rule, true, "GBR");
            Assert.AreEqual(2, Reopen().GetEffectiveNameTransformationContainerForCountry("GBR").Transformations[rule.Key].ExecutionOrder);
            Configurator.RemoveNameTransformationForCountry("GBR", rule.Key);
            // Once the added rule is removed, GBR's effective container holds two name
            // transformations.
            Assert.AreEqual(2, Reopen().GetEffectiveNameTransformationContainerForCountry("GBR").Transformations.Count);
            Configurator.RevertNameTransformationForCountry("GBR");

            PatternToken position = Token("Position", "P", "g1");
            // A rule that maps a Position token to Title is rejected when added at global scope.
            Assert.ThrowsExactly<ValidationException>(() => Configurator.AddNameTransformationForGlobal(new Transformation(new[] { new PatternLine(position) }, new[] { new Dictionary<string, PatternLine> { { "Title", new PatternLine(position) } } }, TransformType.Explicit, "Not a contributor", 1)));
        }

        [TestMethod]
        public void ManageNameManipulations()
        {
            // A surname on the line before the title and forename.
            PatternToken surname = Token(PatternOperator.UnclassifiedPatternName, PatternOperator.UnclassifiedPatternValue, "g1");
            PatternToken title = Token("Title", "L", "g2");
            PatternToken forename = Token(PatternOperator.UnclassifiedPatternName, PatternOperator.UnclassifiedPatternValue, "g3");
            var manipulation = new Manipulation(new[] { new PatternLine(surname), new PatternLine(title, forename) }, new[] { new PatternLine(title, forename, surname) }, "Surname first", 1);
            Configurator.AddNameManipulationForCountry(manipulation, "GBR");

            // The record is hinted as a name over two lines; Smith must come out as the surname
            // and event 59 must be raised.
            IStandardizeResult result = StandardizeHinted("Name", "Smith", "Mr John");
            Assert.AreEqual("Smith", result.GetItem("Name.Surname").Single().Value);
            Assert.IsTrue(result.EventList.Any(e => e.TypeId == 59));
        }

        [TestMethod]
        public void ManagePremiseAndStreetTransformations()
        {
            // Before the rule, a street with no number gives no PremiseAndStreet result.
            Assert.AreEqual(0, Standardize("Downing Street", "London").GetLine("PremiseAndStreet").Count);

            // A street without a number.
            PatternToken description = Token(PatternOperator.UnclassifiedPatternName, PatternOperator.UnclassifiedPatternValue, "g1");
            // The line is a PremiseAndStreetPatternLine classified as PremiseAndStreet. Its two
            // tokens fill MajorStreet.Description and MajorStreet.Type, so "Downing Street" gives
            // Downing as the description. With TransformType Default the record raises event 14,
            // and after the update to Ambiguous it raises event 13.
            PatternToken type = Token("StreetType", "T", "g2");
            var rule = new Transformation(
                new PatternLine[] { new PremiseAndStreetPatternLine(new PatternItem[] { description, type }) { Classification = "PremiseAndStreet" } },
                new[] { new Dictionary<string, PatternLine> { { "MajorStreet.Description", new PatternLine(description) }, { "MajorStreet.Type", new PatternLine(type) } } },
                TransformType.Default,
                "Description and type",
                1);
            Configurator.AddPremiseAndStreetTransformationForGlobal(rule);
            IStandardizeResult result = Standardize("Downing Street", "London");
            Assert.AreEqual("Downing", result.GetItem("PremiseAndStreet.MajorStreet.Description").Single().Value);
            Assert.IsTrue(result.EventList.Any(e => e.TypeId == 14));

            rule.TransformType = TransformType.Ambiguous;
            Configurator.UpdatePremiseAndStreetTransformationForGlobal(rule);
            Assert.IsTrue(Standardize("Downing Street", "London").EventList.Any(e => e.TypeId == 13));

            Configurator.RemovePremiseAndStreetTransformationForGlobal(rule.Key);
            // Once the added rule is removed, the global container holds two transformations.
            Assert.AreEqual(2, Reopen().GlobalEffectivePremiseAndStreetTransformationContainer.Transformations.Count);
        }

        [TestMethod]
        public void ManagePremiseAndStreetManipulations()
        {
            Manipulation joinNumber = StreetThenNumber(1);
            Configurator.AddPremiseAndStreetManipulationForCountry(joinNumber, "GBR");
            Assert.AreEqual(1, Reopen().GetEffectivePremiseAndStreetManipulationContainerForCountry("GBR").Manipulations.Count);

            // Reverting GBR's premise-and-street containers removes its manipulation, and the
            // country then has two effective transformations.
            Configurator.RevertPremiseAndStreetContainersForCountry("GBR");
            Configurator reopened = Reopen();
            Assert.AreEqual(0, reopened.GetEffectivePremiseAndStreetManipulationContainerForCountry("GBR").Manipulations.Count);
            Assert.AreEqual(2, reopened.GetEffectivePremiseAndStreetTransformationContainerForCountry("GBR").Transformations.Count);

            // The same rule added and then removed at global scope leaves the global manipulation
            // container empty.
            Configurator.AddPremiseAndStreetManipulationForGlobal(joinNumber);
            Configurator.RemovePremiseAndStreetManipulationForGlobal(joinNumber.Key);
            Assert.AreEqual(0, Reopen().GlobalEffectivePremiseAndStreetManipulationContainer.Manipulations.Count);
        }

        /// <summary>
        /// Two single-company lines, each captured in its own group, are merged into one Company
        /// output line with the given execution order.
        /// </summary>
        private static Transformation TwoCompanies(int executionOrder)
        {
            PatternToken first = Token("Company", "Company", "g1");
            PatternToken second = Token("Company", "Company", "g2");
            return new Transformation(
                new[] { new PatternLine(first), new PatternLine(second) },
                new[] { new Dictionary<string, PatternLine> { { "Company", new PatternLine(first, second) } } },
                TransformType.Explicit,
                "Two companies",
                executionOrder);
        }

        /// <summary>
        /// Matches a description-and-type line followed by a line with only a building number and
        /// outputs one line with the number first, so "Downing Street" and "10" become "10 Downing
        /// Street".
        /// </summary>
        private static Manipulation StreetThenNumber(int executionOrder)
        {
            PatternToken description = Token(PatternOperator.UnclassifiedPatternName, PatternOperator.UnclassifiedPatternValue, "g1");
            PatternToken type = Token("StreetType", "T", "g2");
            PatternToken number = Token("BuildingNumber", "N", "g3");
            return new Manipulation(
                new[] { new PatternLine(description, type), new PatternLine(number) },
                new[] { new PatternLine(number, description, type) },
                "Number after the street",
                executionOrder);
        }

        /// <summary>
        /// Every rule in these tests gives each token its own group name, g1, g2 or g3.
        /// </summary>
        private static PatternToken Token(string name, string patternValue, string group)
        {
            return new PatternToken(name, patternValue) { RegexCapturedGroupName = group };
        }
    }
}
