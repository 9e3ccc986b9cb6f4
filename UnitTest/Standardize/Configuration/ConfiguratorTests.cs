/*
 * MSTest tests for Configurator's name-manipulation operations at global, country and language
 * scope. Each test creates a fresh Configurator after the initializer has called
 * Knowledgebase.GiveNameManipulationContainers. Arrange steps add the contributor "PATTERN" to the
 * global Name pattern definition and plant rules straight into a configuration with
 * AddNameManipulationRule, which skips the configurator's validation. Guard tests rely on
 * ExpectedException, which passes only on the exact exception type. Result tests scan the scope's
 * Manipulations for an entry equal to the rule, and some tests check only that the calls do not
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synonor.Drademex.Standardize;
using Synonor.Drademex.Standardize.Configuration;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Model.Validator;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest.Standardize.Configuration
{
    [TestClass]
    public class ConfiguratorTests
    {
        /// <summary>
        /// Runs before each test in this class, so Knowledgebase.GiveNameManipulationContainers is
        /// called again for every test.
        /// </summary>
        [TestInitialize]
        public void GiveNameManipulationContainers()
        {
            Knowledgebase.GiveNameManipulationContainers();
        }

        [TestMethod]
        [ExpectedException(typeof(KeyNotFoundException))]
        public void DeleteManipulationFromGlobalWithValidKey()
        {
            // No rule with this key is added first, and removing an unknown key throws.
            var configurator = new Configurator();
            // Despite the test name, this key has never been stored, so the remove has nothing to
            // find.
            string key = "VALID_KEY";
            configurator.RemoveNameManipulationForGlobal(key);

            // Never reached. The removal throws KeyNotFoundException, which ExpectedException
            // counts as a pass.
            Assert.IsFalse(configurator.GlobalConfiguration.NameManipulationContainer.Manipulations.Any(entry=> string.Equals(key, entry.Value.Key)));
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void DeleteManipulationFromGlobalWithEmptyKeyForNullValue()
        {
            var configurator = new Configurator();
            // An empty string is not null, but RemoveNameManipulationForGlobal tests with
            // IsNullOrWhiteSpace and throws ArgumentNullException for it too.
            string key = "";
            configurator.RemoveNameManipulationForGlobal(key);
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void AddManipulationForGlobalWithNullrManipulation()
        {
            var configurator = new Configurator();
            // Covers the same null guard as the first test in the AddNameManipulationForGlobal
            // region.
            configurator.AddNameManipulationForGlobal(null);
        }



        #region AddNameManipulationForGlobal
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void AddNameManipulationForGlobal_ManipulationIsNull_ThrowsArgumentNullException()
        {
            // The null check is the first statement of AddNameManipulationForGlobal, so no pattern
            // definition is read before the throw.
            Configurator configurator = new Configurator();
            configurator.AddNameManipulationForGlobal(null);
        }

        [TestMethod]
        public void AddNameManipulationForGlobal_ConfigurationIsHealhty_IsSucessull()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            // The rule gets a MatchPattern equal to the contributor added below and no match
            // lines.
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();
            // AddNameManipulationForGlobal validates against
            // GlobalEffectivePatternDefinitionContainer, so this test depends on that container
            // seeing the contributor added to the global Name definition here.
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");

            //Act
            configurator.AddNameManipulationForGlobal(manipulation);

            //Assert
            Assert.IsTrue(configurator.GlobalConfiguration.NameManipulationContainer.Manipulations.Any(entry => manipulation.Equals(entry.Value)));
        }

        [TestMethod]
        [ExpectedException(typeof(ValidationException))]
        public void AddNameManipulationForGlobal_ManipulationValueNotContainedIn_ThrowsConfigurationException_IsSuccessfull()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            // The token carries "VALUE", which the existing comment below ties to the validation
            // failure.
            manipulation.AddMatchLine(new PatternLine(new PatternToken("VALUE", "V")));
            Configurator configurator = new Configurator();
            // The item "VALUE" of the manipulation's match line is not among the contributors.
            // That mismatch is what makes validation throw.
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN1");

            //Act
            configurator.AddNameManipulationForGlobal(manipulation);
        }
        #endregion

        #region AddNameManipulationForCountry
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void AddNameManipulationForCountry_ManipulationIsNull_ThrowsArgumentNullException()
        {
            Configurator configurator = new Configurator();
            // The manipulation is checked before the country name, so "ANYTHING" is never
            // examined.
            configurator.AddNameManipulationForCountry(null, "ANYTHING");
        }

        /// <summary>
        /// AddNameManipulationForCountry itself throws ArgumentException for a blank country, which
        /// matches the exact type ExpectedException needs. The update, remove and revert country
        /// tests expect ArgumentNullException instead.
        /// </summary>
        [TestMethod]
        [ExpectedException(typeof(ArgumentException))]
        public void AddNameManipulationForCountry_CountryNameIsNull_ThrowsArgumentException()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();

            //Act
            configurator.AddNameManipulationForCountry(manipulation, null);
        }

        [TestMethod]
        public void AddNameManipulationForCountry_ConfigurationIsHealhty_IsSucessull()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();
            // The contributor is added only at global level, while the add validates against the
            // country's effective definitions. The test therefore needs the country's effective
            // Name definition to include it.
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");
            // The assertion reads this country back through GetCountryConfiguration, the same
            // configuration the add stores the rule in.
            string countryName = "USA";

            //Act
            configurator.AddNameManipulationForCountry(manipulation, countryName);

            //Assert
            Assert.IsTrue(configurator.GetCountryConfiguration(countryName).NameManipulationContainer.Manipulations.Any(entry => manipulation.Equals(entry.Value)));
        }
        #endregion

        #region AddNameManipulationForLanguage
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void AddNameManipulationForLanguage_ManipulationIsNull_ThrowsArgumentNullException()
        {
            Configurator configurator = new Configurator();
            // As in the country test, the null manipulation is rejected before the language
            // argument is looked at.
            configurator.AddNameManipulationForLanguage(null, "ANYTHING");
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentException))]
        public void AddNameManipulationForLanguage_LanguageNameIsNull_ThrowsArgumentException()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            // With a valid manipulation, the blank language check is reached and throws
            // ArgumentException, the type AddNameManipulationForLanguage uses for that case.
            Configurator configurator = new Configurator();

            //Act
            configurator.AddNameManipulationForLanguage(manipulation, null);
        }

        [TestMethod]
        public void AddNameManipulationForLanguage_ConfigurationIsHealhty_IsSucessull()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";

            Configurator configurator = new Configurator();
            // Again only the global Name definition gets the contributor, and the language add
            // validates against the language's effective definitions.
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");
            string languageName = "english";

            //Act
            configurator.AddNameManipulationForLanguage(manipulation, languageName);

            //Assert
            Assert.IsTrue(configurator.GetLanguageConfiguration(languageName).NameManipulationContainer.Manipulations.Any(entry => manipulation.Equals(entry.Value)));
        }
        #endregion

        #region UpdateNameManipulationForGlobal
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void UpdateNameManipulationForGlobal_ManipulationIsNull_ThrowsArgumentNullException()
        {
            Configurator configurator = new Configurator();
            // The null guard comes before any pattern definition lookup or load.
            configurator.UpdateNameManipulationForGlobal(null);
        }

        [TestMethod]
        public void UpdateNameManipulationForGlobal_ConfigurationIsHealhty_IsSucessull()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");
            // The rule is planted without validation, and the same object is then passed to the
            // update, which validates it before replacing the stored entry.
            configurator.GlobalConfiguration.AddNameManipulationRule(manipulation);

            //Act
            configurator.UpdateNameManipulationForGlobal(manipulation);

            //Assert
            Assert.IsTrue(configurator.GlobalConfiguration.NameManipulationContainer.Manipulations.Any(entry => manipulation.Equals(entry.Value)));
        }

        [TestMethod]
        [ExpectedException(typeof(ValidationException))]
        public void UpdateNameManipulationForGlobal_ManipulationValueNotContainedIn_ThrowsConfigurationException_IsSuccessful()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();
            // This setup is the same as the healthy update test, contributors included. The
            // updated manipulation then matches an item, "VALUE", that is not a contributor.
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");
            configurator.GlobalConfiguration.AddNameManipulationRule(manipulation);
            // The line is added after planting, so the update's validation of this object is what
            // sees "VALUE" and throws.
            manipulation.AddMatchLine(new PatternLine(new PatternToken("VALUE", "V")));

            //Act
            configurator.UpdateNameManipulationForGlobal(manipulation);
        }
        #endregion

        #region UpdateNameManipulationForCountry
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void UpdateNameManipulationForCountry_ManipulationIsNull_ThrowsArgumentNullException()
        {
            Configurator configurator = new Configurator();
            // The manipulation check comes first, so the country argument plays no part.
            configurator.UpdateNameManipulationForCountry(null, "ANYTHING");
        }

        /// <summary>
        /// UpdateNameManipulationForCountry throws ArgumentNullException for a blank country,
        /// unlike the add method's ArgumentException, so this test expects that type.
        /// </summary>
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void UpdateNameManipulationForCountry_CountryNameIsNull_ThrowsArgumentNullException()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();

            //Act
            configurator.UpdateNameManipulationForCountry(manipulation, null);
        }

        [TestMethod]
        public void UpdateNameManipulationForCountry_ConfigurationIsHealhty_IsSucessull()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            // UpdateNameManipulationForCountry replaces Key with the key of the local rule that
            // shares this rule's ExecutionOrder, which is never set here. The assertion compares
            // entries with Equals rather than by key.
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");
            string countryName = "USA";
            // GetCountryConfiguration returns the stored country configuration, so the rule is
            // planted without going through the configurator's add path.
            configurator.GetCountryConfiguration(countryName).AddNameManipulationRule(manipulation);

            //Act
            configurator.UpdateNameManipulationForCountry(manipulation, countryName);

            //Assert
            Assert.IsTrue(configurator.GetCountryConfiguration(countryName).NameManipulationContainer.Manipulations.Any(entry => manipulation.Equals(entry.Value)));
        }

        [TestMethod]
        [ExpectedException(typeof(ValidationException))]
        public void UpdateNameManipulationForCountry_ManipulationValueNotContainedIn_ThrowsConfigurationException_IsSuccessful()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");
            string countryName = "USA";
            // Planted as in the healthy country update test; the updated manipulation then
            // matches an item that is not a contributor.
            configurator.GetCountryConfiguration(countryName).AddNameManipulationRule(manipulation);
            // As in the global case, the update's validation of this changed object is what throws
            // ValidationException.
            manipulation.AddMatchLine(new PatternLine(new PatternToken("VALUE", "V")));

            //Act
            configurator.UpdateNameManipulationForCountry(manipulation, countryName);
        }
        #endregion

        #region UpdateNameManipulationForLanguage
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void UpdateNameManipulationForLanguage_ManipulationIsNull_ThrowsArgumentNullException()
        {
            Configurator configurator = new Configurator();
            // Null is rejected before the language is used.
            configurator.UpdateNameManipulationForLanguage(null, "ANYTHING");
        }

        /// <summary>
        /// The language update throws ArgumentNullException for a blank language, matching the
        /// country update rather than the language add.
        /// </summary>
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void UpdateNameManipulationForLanguage_LanguageNameNameIsNull_ThrowsArgumentNullException()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();

            //Act
            configurator.UpdateNameManipulationForLanguage(manipulation, null);
        }

        [TestMethod]
        public void UpdateNameManipulationForLanguage_ConfigurationIsHealhty_IsSucessull()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            // The language update overwrites Key by ExecutionOrder against the localized language
            // container before updating, just as the country update does.
            Configurator configurator = new Configurator();
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");
            string languageName = "english";
            // The rule is planted in the language configuration, which the act step and the
            // assertion go through.
            configurator.GetLanguageConfiguration(languageName).AddNameManipulationRule(manipulation);

            //Act
            configurator.UpdateNameManipulationForLanguage(manipulation, languageName);

            //Assert
            Assert.IsTrue(configurator.GetLanguageConfiguration(languageName).NameManipulationContainer.Manipulations.Any(entry => manipulation.Equals(entry.Value)));
        }

        [TestMethod]
        [ExpectedException(typeof(ValidationException))]
        public void UpdateNameManipulationForLanguage_ManipulationValueNotContainedIn_ThrowsConfigurationException_IsSuccessful()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");
            string languageName = "english";
            // Planted as in the healthy language update test; the updated manipulation then
            // matches an item that is not a contributor.
            configurator.GetLanguageConfiguration(languageName).AddNameManipulationRule(manipulation);
            // The match line with "VALUE" is added after planting, so validation inside the
            // language update is what throws.
            manipulation.AddMatchLine(new PatternLine(new PatternToken("VALUE", "V")));

            //Act
            configurator.UpdateNameManipulationForLanguage(manipulation, languageName);
        }

        #endregion

        #region RemoveNameManipulationForGlobal
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void RemoveNameManipulationForGlobal_KeyIsNull_ThrowsArgumentNullException()
        {
            Configurator configurator = new Configurator();
            // Null reaches the same IsNullOrWhiteSpace guard as the empty string in the earlier
            // test and throws ArgumentNullException.
            configurator.RemoveNameManipulationForGlobal(null);
        }

        [TestMethod]
        public void RemoveNameManipulationFromGlobal_ConfigurationIsHealhty_IsSucessull()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");
            // The rule is planted directly. The global remove then works on the
            // GlobalConfiguration property both to remove and to persist, which is the same object
            // the assertion scans.
            configurator.GlobalConfiguration.AddNameManipulationRule(manipulation);

            //Act
            configurator.RemoveNameManipulationForGlobal(manipulation.Key);

            //Assert
            Assert.IsFalse(configurator.GlobalConfiguration.NameManipulationContainer.Manipulations.Any(entry => manipulation.Equals(entry.Value)));
        }
        #endregion

        #region RemoveNameManipulationForCountry
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void RemoveNameManipulationForCountry_KeyIsNull_ThrowsArgumentNullException()
        {
            Configurator configurator = new Configurator();
            // The key is the first argument, and null fails its check before the country is
            // examined.
            configurator.RemoveNameManipulationForCountry(null, "ANYTHING");
        }

        /// <summary>
        /// Only the null country name can trigger the exception here. "ANYTHING" is a non-blank
        /// key, so the key check passes first.
        /// </summary>
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void RemoveNameManipulationForCountry_CountryNameIsNull_ThrowsArgumentNullException()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();

            //Act
            configurator.RemoveNameManipulationForCountry("ANYTHING", null);
        }

        [TestMethod]
        public void RemoveNameManipulationFromCountry_ConfigurationIsHealhty_IsSucessull()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");
            string countryName = "USA";
            // Because the rule is planted in the country's own container, the remove finds a
            // container and removes the rule. It then localizes with the removed key and persists.
            configurator.GetCountryConfiguration(countryName).AddNameManipulationRule(manipulation);

            //Act
            configurator.RemoveNameManipulationForCountry(manipulation.Key, countryName);

            //Assert
            Assert.IsFalse(configurator.GetCountryConfiguration(countryName).NameManipulationContainer.Manipulations.Any(entry => manipulation.Equals(entry.Value)));
        }

        /// <summary>
        /// No rule is planted anywhere, and removing an unknown key from the country's own
        /// container throws.
        /// </summary>
        [TestMethod]
        [ExpectedException(typeof(KeyNotFoundException))]
        public void RemoveNameManipulationFromCountry_EffecticeConfigurationIsHealhty_IsSucessull()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();
            // No rule is planted. The remove acts only on the country's own container, and the
            // unit test expects KeyNotFoundException for the missing key.
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");
            string countryName = "USA";

            //Act
            configurator.RemoveNameManipulationForCountry(manipulation.Key, countryName);

            //Assert
            EffectiveConfiguration effectiveConfiguration = new EffectiveConfiguration(configurator.GetCountryConfiguration(countryName));
            // Not reached, since the removal throws first. It would check the country's effective
            // configuration for the rule.
            Assert.IsFalse(effectiveConfiguration.NameManipulationContainer.Manipulations.Any(entry => manipulation.Equals(entry.Value)));
        }
        #endregion

        #region RemoveNameManipulationForLanguage
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void RemoveNameManipulationForLanguage_KeyIsNull_ThrowsArgumentNullException()
        {
            Configurator configurator = new Configurator();
            // Null key check for the language remove, which runs before the language name is
            // looked at.
            configurator.RemoveNameManipulationForLanguage(null, "ANYTHING");
        }

        /// <summary>
        /// "ANYTHING" passes the key check, so the null language name is what throws
        /// ArgumentNullException.
        /// </summary>
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void RemoveNameManipulationForLanguage_LanguageNamenIsNull_ThrowsArgumentNullException()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();

            //Act
            configurator.RemoveNameManipulationForLanguage("ANYTHING", null);
        }

        [TestMethod]
        public void RemoveNameManipulationFromLanguage_ConfigurationIsHealhty_IsSucessull()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");
            string languageName = "english";
            // Planted in the language's own container, so the language remove finds a container to
            // remove the rule from before localizing and persisting.
            configurator.GetLanguageConfiguration(languageName).AddNameManipulationRule(manipulation);

            //Act
            configurator.RemoveNameManipulationForLanguage(manipulation.Key, languageName);

            //Assert
            Assert.IsFalse(configurator.GetLanguageConfiguration(languageName).NameManipulationContainer.Manipulations.Any(entry => manipulation.Equals(entry.Value)));
        }
        #endregion

        #region RevertNameManipulationForCountry
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void RevertNameManipulationForCountry_CountryNameIsNull_ThrowsArgumentNullException()
        {
            Configurator configurator = new Configurator();
            // The revert checks only the country name, and null throws ArgumentNullException.
            configurator.RevertNameManipulationForCountry(null);
        }

        [TestMethod]
        public void RevertNameManipulationForCountry_ConfigurationIsHealhty_IsSucessull()
        {
            //Arrange
            Configurator configurator = new Configurator();
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");
            string countryName = "USA";
            // The stored configuration is reverted directly, and then the test reverts again
            // through the configurator. The assertion below is a placeholder, so the test passes
            // whenever neither call throws.
            configurator.GetCountryConfiguration(countryName).RevertNameManipulationContainer();

            //Act
            configurator.RevertNameManipulationForCountry(countryName);

            //Assert
            Assert.IsTrue(true);
        }
        #endregion

        #region RevertNameManipulationForLanguage
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void RevertNameManipulationForLanguage_LanguageNameIsNull_ThrowsArgumentNullException()
        {
            Configurator configurator = new Configurator();
            // Null language name throws ArgumentNullException before any load.
            configurator.RevertNameManipulationForLanguage(null);
        }

        [TestMethod]
        public void RevertNameManipulationForLanguage_ConfigurationIsHealhty_IsSucessull()
        {
            //Arrange
            Configurator configurator = new Configurator();
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");
            string languageName = "english";
            // Same pattern as the country revert test: a direct revert, then one through the
            // configurator, with success meaning no exception.
            configurator.GetLanguageConfiguration(languageName).RevertNameManipulationContainer();

            //Act
            configurator.RevertNameManipulationForLanguage(languageName);

            //Assert
            Assert.IsTrue(true);
        }
        #endregion

        #region SwapNameManipulationForGlobal
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void SwapNameManipulationForGlobal_ManipulationIsNull_ThrowsArgumentNullException()
        {
            Configurator configurator = new Configurator();
            // The global swap checks only for a null manipulation before loading the
            // configuration.
            configurator.SwapNameManipulationForGlobal(null, true);
        }

        [TestMethod]
        public void SwapNameManipulationFromGlobal_ManipulationWithoutConfiguredPreviousManipulation_ProcessStops()
        {
            //Arrange
            Manipulation manipulation = new Manipulation();
            manipulation.Key = "KEY";
            manipulation.ExecutionOrder = 0;
            manipulation.MatchPattern = "PATTERN";
            Configurator configurator = new Configurator();
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");
            // SwapNameManipulationForGlobal makes no CheckIsSwapRequired call. With ExecutionOrder
            // 0 and withPrevious true, the rule still reaches SwapNameManipulationRule, and the
            // test checks only that nothing throws.
            configurator.GlobalConfiguration.AddNameManipulationRule(manipulation);

            //Act
            configurator.SwapNameManipulationForGlobal(manipulation, true);

            //Assert
            Assert.IsTrue(true);
        }

        [TestMethod]
        public void SwapNameManipulationFromGlobal_ManipulationWithPreviousManipulation_ProcessFinished()
        {
            //Arrange
            Manipulation currentManipulation = new Manipulation();
            currentManipulation.Key = "KEY";
            currentManipulation.ExecutionOrder = 1;
            currentManipulation.MatchPattern = "PATTERN";

            Manipulation previousManipulation = new Manipulation();
            // Both rules carry the key "KEY" and differ only in ExecutionOrder, 0 and 1.
            previousManipulation.Key = "KEY";
            previousManipulation.ExecutionOrder = 0;
            previousManipulation.MatchPattern = "PATTERN";

            Configurator configurator = new Configurator();
            configurator.GlobalConfiguration.PatternDefinitionContainer.PatternDefinitions["Name"]
                .AddPatternContributor("PATTERN");
            configurator.GlobalConfiguration.AddNameManipulationRule(previousManipulation);
            // The order-1 rule is swapped with its previous neighbour at order 0. The assertion
            // that follows checks nothing beyond the call completing.
            configurator.GlobalConfiguration.AddNameManipulationRule(currentManipulation);

            //Act
            configurator.SwapNameManipulationForGlobal(currentManipulation, true);

            //Assert
            Assert.IsTrue(true);
        }
        #endregion
    }
}
