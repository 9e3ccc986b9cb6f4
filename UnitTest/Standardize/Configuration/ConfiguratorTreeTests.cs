/*
 * Checks the configuration tree of a freshly built knowledgebase and the Configurator calls that
 * reshape it. Languages and countries are created, renamed, moved and removed, and token
 * definitions and line classifications are added, updated and removed. Each change is read back
 * through Reopen on the same folder, or through the engine via Standardize. Duplicates, names with
 * a slash, missing entries and definitions left without contributors are expected to throw
 * ValidationException. A save that fails on the file system is expected to leave neither the
 * binding change nor temporary files behind.
 */
using System;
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
    /// The configuration tree, definitions and settings, changed through a Configurator on a
    /// knowledgebase of the test's own and read back by a new Configurator or the engine.
    /// </summary>
    [TestClass]
    public class ConfiguratorTreeTests : ConfiguratorTestBase
    {
        [TestMethod]
        public void ReadTheConfigurationTree()
        {
            // The shipped knowledgebase binds exactly one country, GBR; Single throws if there are
            // more.
            Assert.AreEqual("GBR", Configurator.CountryBinding.AllCountries.Single().Name);
            Assert.AreEqual("GBR", Configurator.Countries.CountryDetails.Single().Iso3);
            Assert.AreEqual(0, Configurator.CountriesAvailable.Count, "GBR is configured");
            // 140 shipped events; ConfiguratorSettingsTests relies on the same count when it
            // expects a new event to be numbered 141.
            Assert.AreEqual(140, Configurator.DescriptiveEventGroup.DescriptiveEvents.Count);
            Assert.IsTrue(Configurator.UserKnowledge.UserKnowledgeDefinitions.ContainsKey("Name"));
            Assert.IsTrue(Configurator.GlobalEffectiveTokenDefinition.ContainsKey("StreetType"));
            Assert.IsTrue(Configurator.GlobalEffectiveLineClassification.ContainsKey("Locality"));
            Assert.IsTrue(Configurator.GlobalEffectivePatternDefinitionContainer.PatternDefinitions.ContainsKey("Organisation"));
            // 10 global initial line contexts, the base of the 11 counted after a country adds
            // one.
            Assert.AreEqual(10, Configurator.GlobalEffectiveInitialLineContextContainer.InitialLineContexts.Count);
            Assert.AreEqual(2, Configurator.GlobalEffectivePremiseAndStreetTransformationContainer.Transformations.Count);
            Assert.AreEqual("Global", Configurator.GlobalEffectiveDefaultLayoutFormat.Name);
            // GBR names its own layout, GBR, as its default, while the global default is named
            // Global.
            Assert.AreEqual("GBR", Configurator.GetCountryConfiguration("GBR").DefaultLayoutName);
            Assert.IsTrue(Configurator.IsCountryConfigurationAvailable("GBR"));
            // FRA has no configuration, which AFailedSaveIsRolledBack relies on when it tries to
            // create it.
            Assert.IsFalse(Configurator.IsCountryConfigurationAvailable("FRA"));
        }

        [TestMethod]
        public void ManageLanguagesAndCountries()
        {
            // English is created first so that the recreated GBR can name it as its language; GBR
            // is removed before it is recreated, because creating an existing GBR is refused.
            Configurator.CreateLanguage(new Language("English"));
            Configurator.RemoveCountry("GBR");
            Configurator.CreateCountry(new Country("GBR", "English", "Welsh"));
            // Renaming English to British carries the country binding with it, as the parent key
            // checked below shows.
            Configurator.RenameLanguage("English", "British");
            Configurator.RenameAlternateLanguage("GBR", "Gaelic");

            Configurator reopened = Reopen();
            Assert.AreEqual("Gaelic", reopened.GetCountryConfiguration("GBR").AlternateLanguage);
            // Binding keys carry a prefix, L_ for languages and C_ for countries, and Find is
            // called with those prefixed keys.
            Assert.AreEqual("L_British", reopened.CountryBinding.Find("C_GBR").Parent.Key);
            Assert.IsNotNull(reopened.GetLanguageConfiguration("British"));

            // Removing the country removed its gazetteer with it, so the recreated country leaves
            // London unverified.
            IStandardizeResult result = Standardize("10 Downing Street", "London", "GBR");
            // The country line GBR and the session's default country agree, so the result's
            // country is GBR.
            Assert.AreEqual("GBR", result.Country.Iso3);
            // GetLine takes a classification name, so London is looked for among the Unclassified
            // lines.
            Assert.IsTrue(result.GetLine("Unclassified").Any(line => line.Value == "London"));
            Assert.IsTrue(result.EventList.Any(e => e.TypeId == 62));

            // The moves run on the first reopened Configurator: GBR goes to global, back under
            // British, and to global again, leaving British with no country before it is removed.
            reopened.MoveCountryToGlobal("GBR");
            reopened.MoveCountryToLanguage("GBR", "British");
            reopened.MoveCountryToGlobal("GBR");
            reopened.RemoveLanguage("British");
            Configurator last = Reopen();
            // After Reopen GBR has no parent, and no languages remain in the binding.
            Assert.IsNull(last.CountryBinding.Find("C_GBR").Parent);
            Assert.AreEqual(0, last.CountryBinding.Languages.Count);
        }

        [TestMethod]
        public void LanguagesAndCountriesAreValidated()
        {
            Configurator.CreateLanguage(new Language("English"));
            // A second English is refused as a duplicate.
            Assert.ThrowsExactly<ValidationException>(() => Configurator.CreateLanguage(new Language("English")));
            // A language name containing a slash is refused.
            Assert.ThrowsExactly<ValidationException>(() => Configurator.CreateLanguage(new Language("Bad/Name")));
            // GBR already exists in the shipped knowledgebase.
            Assert.ThrowsExactly<ValidationException>(() => Configurator.CreateCountry(new Country("GBR")));
            // FRA was never created, so removing it is refused.
            Assert.ThrowsExactly<ValidationException>(() => Configurator.RemoveCountry("FRA"));
            // A rename target containing a slash is refused as well.
            Assert.ThrowsExactly<ValidationException>(() => Configurator.RenameLanguage("English", "English/2"));
        }

        [TestMethod]
        public void AFailedSaveIsRolledBack()
        {
            // A file where the new country's folder should go makes saving its configuration fail
            // after the binding was written in the same transaction.
            File.WriteAllText(Path.Combine(Folder, "Country", "FRA"), string.Empty);

            // The file-system failure surfaces as an IOException, not a ValidationException;
            // Assert.Throws also accepts a derived exception type.
            Assert.Throws<IOException>(() => Configurator.CreateCountry(new Country("FRA")));

            Configurator reopened = Reopen();
            // The C_FRA binding, written earlier in the same transaction, is absent after Reopen,
            // so the transaction was rolled back.
            Assert.IsNull(reopened.CountryBinding.Find("C_FRA"));
            // No *.tmp file is left anywhere under the knowledgebase after the failed save.
            Assert.IsFalse(Directory.GetFiles(Folder, "*.tmp", SearchOption.AllDirectories).Any());
        }

        [TestMethod]
        public void ManageTokenDefinitions()
        {
            var flat = new TokenDefinition("FlatType", "F", "Flat type") { IdentificationType = IdentificationType.Regex, RegexPattern = "FLAT", ConfidenceDefault = 40 };
            // The definition is added, then the same instance is changed and saved with
            // UpdateTokenDefinitionForCountry.
            Configurator.AddTokenDefinitionForCountry("GBR", flat);
            flat.ConfidenceDefault = 45;
            Configurator.UpdateTokenDefinitionForCountry("GBR", flat);

            // 45 after Reopen shows that the update replaced the added definition.
            Assert.AreEqual(45, Reopen().GetEffectiveTokenDefinitionForCountry("GBR")["FlatType"].ConfidenceDefault);
            // This definition is refused, while FlatType, whose second argument has one character,
            // was accepted.
            Assert.ThrowsExactly<ValidationException>(() => Configurator.AddTokenDefinitionForCountry("GBR", new TokenDefinition("Level", "LV", "Pattern value of two characters") { IdentificationType = IdentificationType.Regex, RegexPattern = "L", ConfidenceDefault = 40 }));

            // Removal goes by country and name.
            Configurator.RemoveTokenDefinitionForCountry("GBR", "FlatType");
            Assert.IsFalse(Reopen().GetEffectiveTokenDefinitionForCountry("GBR").ContainsKey("FlatType"));
        }

        [TestMethod]
        public void ManageLineClassifications()
        {
            var name = Configurator.GlobalEffectiveLineClassification["Name"];
            // The new LineClassification replaces the global Name classification, so the reopened
            // one has only the 2 contributors added here.
            var updated = new LineClassification("Name") { ClassificationType = ClassificationType.TokenRecognition };
            updated.AddProbabilityContributor("Title");
            updated.AddProbabilityContributor("Company");
            Configurator.UpdateLineClassificationForGlobal(updated);
            Assert.AreEqual(2, Reopen().GlobalEffectiveLineClassification["Name"].ProbabilityContributors.Count);
            // A contributor that no token definition is named for is passed over in standardisation.
            updated.AddProbabilityContributor("Honorific");
            // The same instance, now with a third contributor, is saved again before the engine
            // runs.
            Configurator.UpdateLineClassificationForGlobal(updated);
            // The Name line still comes out as Mr John Smith, so standardisation completes with
            // the unmatched contributor in place.
            Assert.AreEqual("Mr John Smith", Standardize("Mr John Smith", "10 Downing Street", "London").GetLine("Name").Single().Value);

            // A Hint classification is accepted for the country without any contributors.
            var department = new LineClassification("Department") { ClassificationType = ClassificationType.Hint };
            Configurator.AddLineClassificationForCountry(department, "GBR");
            Assert.IsTrue(Reopen().GetEffectiveLineClassificationForCountry("GBR").ContainsKey("Department"));
            // A TokenRecognition classification without contributors is refused for the country.
            Assert.ThrowsExactly<ValidationException>(() => Configurator.AddLineClassificationForCountry(new LineClassification("Team") { ClassificationType = ClassificationType.TokenRecognition }, "GBR"));

            // Removal goes by country and name, and the reopened effective set no longer holds
            // Department.
            Configurator.RemoveLineClassificationForCountry("GBR", "Department");
            Assert.IsFalse(Reopen().GetEffectiveLineClassificationForCountry("GBR").ContainsKey("Department"));
        }
    }
}
