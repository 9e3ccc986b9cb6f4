/*
 * Tests that token and gazetteer resources can be checked for, removed and filled from CSV files
 * through the base class's Configurator, at global, country and language scope. Each test writes
 * its CSV files into a csv folder under the base class's Folder and builds CsvImportOptions that
 * map each file name to a resource. It then validates the options and runs the import. The effect
 * is checked in two ways: by asking the configurator returned by Reopen() whether the resource
 * exists, and by standardizing a sample address and counting the PremiseAndStreet or Locality
 * results. Both helpers rewrite StreetType.csv or GBR.csv on every call, so a second call in the
 * same test replaces the earlier file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Synonor.Drademex.Standardize;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Standardization;

namespace UnitTest.Standardize.Configuration
{
    /// <summary>
    /// Token and gazetteer resources, and their CSV bulk import, through a Configurator; the
    /// engine on the same folder finds what was imported.
    /// </summary>
    [TestClass]
    public class ConfiguratorImportTests : ConfiguratorTestBase
    {
        /// <summary>
        /// Written as the first line of every token CSV, matching the HasHeader flag the helper
        /// sets. The test rows fill Value, Confidence, StandardSpelling and StandardAbbreviation
        /// and leave EventNumber and PrimaryLanguage empty, as in "AVENUE,50,,AVENUE,AVE,".
        /// </summary>
        private const string TokenHeader = "Value,Confidence,EventNumber,StandardSpelling,StandardAbbreviation,PrimaryLanguage";
        /// <summary>
        /// Gazetteer rows quote the Postcodes field and put any alias last. For example,
        /// "Surrey,Kingston,,,\"KT1 1AA\",London" gives Kingston the alias London.
        /// </summary>
        private const string GazetteerHeader = "Province,Locality,DependentLocality,DoubleDependentLocality,Postcodes,Aliases";

        /// <summary>
        /// Every CsvImportOptions points at this folder through FileDirectory, and both helpers
        /// write their files into it.
        /// </summary>
        private string _csvFolder;

        /// <summary>
        /// Runs before each test, so the folder exists before any helper writes to it.
        /// Directory.CreateDirectory does nothing when the folder is already there.
        /// </summary>
        [TestInitialize]
        public void CreateCsvFolder()
        {
            _csvFolder = Path.Combine(Folder, "csv");
            Directory.CreateDirectory(_csvFolder);
        }

        /// <summary>
        /// The global StreetType lookup exists from the start and GBR has none of its own. Once the
        /// global lookup is removed, "10 Downing Street" gives no PremiseAndStreet result.
        /// </summary>
        [TestMethod]
        public void CheckAndRemoveTokenResources()
        {
            Assert.IsTrue(Configurator.IsTokenResourceExistForGlobal("StreetType"));
            Assert.IsFalse(Configurator.IsTokenResourceExistForCountry("GBR", "StreetType"));

            Configurator.RemoveTokenResourceForGlobal("StreetType");

            Assert.IsFalse(Reopen().IsTokenResourceExistForGlobal("StreetType"));
            Assert.AreEqual(0, Standardize("10 Downing Street", "London").GetLine("PremiseAndStreet").Count);
        }

        [TestMethod]
        public void ImportTokenLookupsFromCsv()
        {
            // Avenue is not yet a known street type, so the address gives no PremiseAndStreet
            // result before the import.
            Assert.AreEqual(0, Standardize("10 Downing Avenue", "London").GetLine("PremiseAndStreet").Count);

            // Append adds AVENUE to the existing lookup, so after the import both the Avenue and
            // the Street address standardize.
            CsvImportOptions append = TokenOptions("Global", CsvImportMode.Append, "AVENUE,50,,AVENUE,AVE,");
            Assert.AreEqual(0, Configurator.ValidateTokenCsvBulkImportForGlobal(append).Count());
            Configurator.TokenCsvBulkImportForGlobal(ImportType.CommaSeparated, append);
            Assert.AreEqual("10 Downing Avenue", Standardize("10 Downing Avenue", "London").GetLine("PremiseAndStreet").Single().Value);
            Assert.AreEqual("10 Downing Street", Standardize("10 Downing Street", "London").GetLine("PremiseAndStreet").Single().Value);

            // Overwrite replaces the whole lookup with the single AVENUE row. Street is then no
            // longer found, and its address gives no PremiseAndStreet result.
            CsvImportOptions overwrite = TokenOptions("Global", CsvImportMode.Overwrite, "AVENUE,50,,AVENUE,AVE,");
            Configurator.ValidateTokenCsvBulkImportForGlobal(overwrite);
            Configurator.TokenCsvBulkImportForGlobal(ImportType.CommaSeparated, overwrite);
            Assert.AreEqual(0, Standardize("10 Downing Street", "London").GetLine("PremiseAndStreet").Count);
        }

        [TestMethod]
        public void ImportTokenLookupsForACountryAndALanguage()
        {
            // The country defines the token itself, so its own lookups are the ones used.
            Configurator.AddTokenDefinitionForCountry("GBR", new TokenDefinition("StreetType", "T", "Street type") { IdentificationType = IdentificationType.Lookup, ConfidenceDefault = 50 });
            // Overwrite at country scope leaves GBR with only CLOSE. Close is found, but Street,
            // which only the global lookup holds, is not.
            CsvImportOptions country = TokenOptions("Country", CsvImportMode.Overwrite, "CLOSE,50,,CLOSE,CL,");
            country.ConfigurationName = "GBR";
            Assert.AreEqual(0, Configurator.ValidateTokenCsvBulkImportForCountry(country).Count());
            Configurator.TokenCsvBulkImportForCountry(ImportType.CommaSeparated, country);
            Assert.IsTrue(Reopen().IsTokenResourceExistForCountry("GBR", "StreetType"));
            Assert.AreEqual("10 Downing Close", Standardize("10 Downing Close", "London").GetLine("PremiseAndStreet").Single().Value);
            Assert.AreEqual(0, Standardize("10 Downing Street", "London").GetLine("PremiseAndStreet").Count);

            Configurator.RemoveTokenResourceForCountry("GBR", "StreetType");
            Assert.IsFalse(Reopen().IsTokenResourceExistForCountry("GBR", "StreetType"));

            // The language is created before anything is imported into it. The same StreetType
            // mapping is used, with ConfigurationName set to the language name.
            Configurator.CreateLanguage(new Language("English"));
            CsvImportOptions language = TokenOptions("Language", CsvImportMode.Append, "LANE,50,,LANE,LN,");
            language.ConfigurationName = "English";
            Assert.AreEqual(0, Configurator.ValidateTokenCsvBulkImportForLanguage(language).Count());
            Configurator.TokenCsvBulkImportForLanguage(ImportType.CommaSeparated, language);
            Assert.IsTrue(Reopen().IsTokenResourceExistForLanguage("English", "StreetType"));
            Configurator.RenameLanguage("English", "British");
            Assert.IsTrue(Reopen().IsTokenResourceExistForLanguage("British", "StreetType"), "a renamed language keeps its token lookups");
            Configurator.RemoveTokenResourceForLanguage("British", "StreetType");
            Assert.IsFalse(Reopen().IsTokenResourceExistForLanguage("British", "StreetType"));
        }

        [TestMethod]
        public void TokenCsvFilesAreValidatedBeforeImport()
        {
            // Row 2 repeats row 1, and row 3 has a non-numeric Confidence. Validation gives one
            // result per bad row, numbered 2 and 3 with the duplicate first, so the numbers count
            // data rows and leave out the header.
            CsvImportOptions badRow = TokenOptions("Global", CsvImportMode.Append, "AVENUE,50,,AVENUE,AVE,", "AVENUE,50,,AVENUE,AVE,", "DRIVE,abc,,DRIVE,DR,");
            CsvValidationResult[] results = Configurator.ValidateTokenCsvBulkImportForGlobal(badRow).ToArray();
            CollectionAssert.AreEqual(new int?[] { 2, 3 }, results.Select(r => r.RowNumber).ToArray());
            StringAssert.Contains(results[0].Error, "Duplicate");

            // The mapped file is rewritten without its header line while the options still say
            // HasHeader. Validation then gives a single header error in place of the row errors.
            File.WriteAllText(Path.Combine(_csvFolder, "StreetType.csv"), "AVENUE,50,,AVENUE,AVE,\n");
            StringAssert.Contains(Configurator.ValidateTokenCsvBulkImportForGlobal(badRow).Single().Error, "does not contain any header");

            // With the mapped file gone, validation gives a single error saying the file could not
            // be found.
            File.Delete(Path.Combine(_csvFolder, "StreetType.csv"));
            StringAssert.Contains(Configurator.ValidateTokenCsvBulkImportForGlobal(badRow).Single().Error, "could not be found");
        }

        [TestMethod]
        public void ImportTheGazetteerFromCsv()
        {
            // GBR starts with a gazetteer, but Manchester is not in it, so the Locality result is
            // empty until the import.
            Assert.IsTrue(Configurator.IsGazetteerResourceExistForCountry("GBR"));
            Assert.AreEqual(0, Standardize("10 Downing Street", "Manchester").GetLine("Locality").Count);

            // Append keeps London, which the initial gazetteer finds, and adds Manchester and
            // Kingston; the second file adds Salford.
            CsvImportOptions options = GazetteerOptions(CsvImportMode.Append, "Greater Manchester,Manchester,,,\"M1 1AA\",", "Surrey,Kingston,,,\"KT1 1AA\",London");
            // A second file for the same gazetteer is imported with the first.
            File.WriteAllLines(Path.Combine(_csvFolder, "GBR-2.csv"), new[] { GazetteerHeader, "Greater Manchester,Salford,,,\"M5 4WT\"," });
            // Both files are mapped to GBR, and validation must report nothing for either of them
            // before the import runs.
            options.AddFileMappings(new Dictionary<string, string> { { "GBR.csv", "GBR" }, { "GBR-2.csv", "GBR" } });
            Assert.AreEqual(0, Configurator.ValidateGazetteerCsvBulkImport(options).Count());
            Configurator.GazetteerCsvBulkImport(ImportType.CommaSeparated, options);

            IStandardizeResult result = Standardize("10 Downing Street", "Manchester");
            Assert.AreEqual("Manchester", result.GetLine("Locality").Single().Value);
            Assert.AreEqual("Salford", Standardize("10 Downing Street", "Salford").GetLine("Locality").Single().Value);
            IStandardizeResult london = Standardize("10 Downing Street", "London");
            Assert.AreEqual("London", london.GetLine("Locality").Single().Value);
            // London is also the alias of another locality, and keeps its own spelling.
            london.Normalize("Locality", NormalizationOperation.StandardSpelling);
            Assert.AreEqual("London", london.GetLine("Locality").Single().Value);

            // After removal London is no longer found either, so the check covers the entries that
            // were there before the import as well as the appended rows.
            Configurator.RemoveGazetteerResourceForCountry("GBR");
            Assert.IsFalse(Reopen().IsGazetteerResourceExistForCountry("GBR"));
            Assert.AreEqual(0, Standardize("10 Downing Street", "London").GetLine("Locality").Count);
        }

        [TestMethod]
        public void GazetteerCsvFilesAreValidatedBeforeImport()
        {
            // The row has only a DependentLocality, with no Province or Locality, and validation
            // reports at least one problem for it.
            CsvImportOptions options = GazetteerOptions(CsvImportMode.Overwrite, ",,Soho,,\"W1D 3AA\",");
            Assert.IsTrue(Configurator.ValidateGazetteerCsvBulkImport(options).Any());
            // A row without the column that the extended header adds is reported.
            File.WriteAllLines(Path.Combine(_csvFolder, "GBR.csv"), new[] { GazetteerHeader + ",StandardAbbreviation", "Greater London,London,,,\"SW1A 2AA\"," });
            // The row has six fields against the seven-column extended header. Its error is
            // reported on row 1, the first data row.
            Assert.AreEqual(1, Configurator.ValidateGazetteerCsvBulkImport(options).Single().RowNumber);

            File.Delete(Path.Combine(_csvFolder, "GBR.csv"));
            // A missing file gives one result that belongs to no row, so its RowNumber is null.
            CsvValidationResult missing = Configurator.ValidateGazetteerCsvBulkImport(options).Single();
            Assert.IsNull(missing.RowNumber);
            // The import runs even though validation failed; London, found by the initial
            // gazetteer, must still be found afterwards.
            Configurator.GazetteerCsvBulkImport(ImportType.CommaSeparated, options);
            Assert.AreEqual("London", Standardize("10 Downing Street", "London").GetLine("Locality").Single().Value, "a file that failed validation imports nothing");
        }

        /// <summary>
        /// Writes StreetType.csv with the token header and the given rows and maps it to
        /// StreetType. ConfigurationContext and ConfigurationName are both set to the context word;
        /// the country and language tests then set ConfigurationName to GBR or English.
        /// </summary>
        private CsvImportOptions TokenOptions(string context, CsvImportMode mode, params string[] rows)
        {
            File.WriteAllLines(Path.Combine(_csvFolder, "StreetType.csv"), new[] { TokenHeader }.Concat(rows));
            var options = new CsvImportOptions { FileDirectory = _csvFolder, ConfigurationContext = context, ConfigurationName = context, WriteMode = mode, HasHeader = true };
            options.AddFileMappings(new Dictionary<string, string> { { "StreetType.csv", "StreetType" } });
            return options;
        }

        /// <summary>
        /// Writes GBR.csv with the gazetteer header and maps it to GBR. Unlike the token helper, it
        /// sets no ConfigurationContext.
        /// </summary>
        private CsvImportOptions GazetteerOptions(CsvImportMode mode, params string[] rows)
        {
            File.WriteAllLines(Path.Combine(_csvFolder, "GBR.csv"), new[] { GazetteerHeader }.Concat(rows));
            var options = new CsvImportOptions { FileDirectory = _csvFolder, ConfigurationName = "GBR", WriteMode = mode, HasHeader = true };
            options.AddFileMappings(new Dictionary<string, string> { { "GBR.csv", "GBR" } });
            return options;
        }
    }
}
