using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Synonor.Drademex.Standardize.Dal;
using Synonor.Drademex.Standardize.Dal.Serializer;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Model.Validator;

namespace Synonor.Drademex.Standardize.Knowledgebase
{
    /// <summary>
    /// Builds the knowledgebase that the engine reads: the configuration made with the library's
    /// model classes, and the token lookups and gazetteer of Data/ brought in by the library's
    /// CSV importers. Everything is written through the library's own DAL.
    /// </summary>
    public static class KnowledgebaseBuilder
    {
        /// <summary>
        /// The country key throughout. It names the country configuration and its default layout,
        /// the country binding, the gazetteer file GBR.csv and the configuration that file is
        /// imported into. Changing it moves all of them together.
        /// </summary>
        public const string CountryIso3 = "GBR";

        /// <summary>
        /// Each name is read from Data/Tokens/&lt;name&gt;.csv and imported as that lookup. Each
        /// must match a token definition of IdentificationType.Lookup in CreateGlobalConfiguration.
        /// A repeated name makes the ToDictionary call in Build throw.
        /// </summary>
        private static readonly string[] TokenLookupNames = { "StreetType", "Title", "Company" };

        /// <summary>
        /// Builds the knowledgebase into the folder named by the first argument, "kb" by default.
        /// </summary>
        public static void Main(string[] args)
        {
            // The output folder is relative to the working directory, while Data is read from
            // beside the executable.
            string root = args.Length > 0 ? args[0] : "kb";
            Build(root);
            Console.WriteLine("Knowledgebase built in " + Path.GetFullPath(root));
        }

        public static void Build(string root)
        {
            // Source files come from the executable's folder, so running from another working
            // directory still finds them.
            string dataPath = Path.Combine(AppContext.BaseDirectory, "Data");
            Directory.CreateDirectory(root);

            var provider = new DalBinaryProvider();
            // The DAL writes every Save call below into root.
            provider.Initialize("BinaryProvider", new NameValueCollection { { "FilePath", root } });

            // Events.csv holds a header row, then one row per event: number, severity and
            // description.
            provider.SaveDescriptiveEventGroup(ReadEvents(Path.Combine(dataPath, "Events.csv")));
            provider.SaveUserKnowledge(CreateUserKnowledge());

            // Writes to the same root as the provider, so the country resource and spotting
            // lookups sit beside the configuration.
            var serializationHelper = new BinarySerializationHelper(root, null);
            serializationHelper.SaveConfiguration(CreateCountryResource());
            serializationHelper.SaveCountrySpottingLookups(CreateCountrySpottingLookups());

            // The global configuration is saved first and handed to the country configuration,
            // which is built on it.
            GlobalConfiguration globalConfiguration = CreateGlobalConfiguration();
            provider.SaveGlobalConfiguration(globalConfiguration);
            // Lines start with a Locality score of 40, which gives a one-word town a best fit
            // score of 31 in the gazetteer.
            var countryConfiguration = new CountryConfiguration(CountryIso3, globalConfiguration, null);
            // A best fit scoring 25 or less is still classified but raises the low-confidence
            // locality event; 31 clears it.
            countryConfiguration.UpdateGazetteerSettings(new GazetteerSettings { BestFitThreshold = 25 });
            countryConfiguration.AddLayoutFormat(CreateCountryLayout());
            // Must name a layout added to this configuration; CreateCountryLayout names its layout
            // CountryIso3.
            countryConfiguration.DefaultLayoutName = CountryIso3;
            provider.SaveCountryConfiguration(countryConfiguration);

            var countryBinding = new CountryBinding();
            countryBinding.AddCountryBindingNode(new CountryBindingNode(ConfigurationKey.CreateKeyForCountry(CountryIso3), null));
            provider.SaveCountryBinding(countryBinding);

            // Maps e.g. "StreetType.csv" to the lookup "StreetType", imported into the global
            // configuration.
            var tokenOptions = CreateImportOptions(Path.Combine(dataPath, "Tokens"), TokenLookupNames.ToDictionary(name => name + ".csv", name => name), "Global");
            // No row validators, so only the importer's own checks run in Validate.
            Import(new GeneralTokenCsvImporter(new BaseValidator<TokenLookup>[0], provider), tokenOptions);

            // One gazetteer file, GBR.csv, imported into the country configuration rather than the
            // global one.
            var gazetteerOptions = CreateImportOptions(Path.Combine(dataPath, "Gazetteer"), new Dictionary<string, string> { { CountryIso3 + ".csv", CountryIso3 } }, "Country");
            Import(new GeneralGazetteerCsvImporter(provider, new GeneralGazetteerCsvReader()), gazetteerOptions);
        }

        private static CsvImportOptions CreateImportOptions(string directory, Dictionary<string, string> fileMappings, string context)
        {
            // ConfigurationName is "Global" for the global context and the country code for any
            // other context. Every CSV is read with its first row as a header.
            var options = new CsvImportOptions
            {
                FileDirectory = directory,
                ConfigurationContext = context,
                ConfigurationName = context == "Global" ? context : CountryIso3,
                WriteMode = CsvImportMode.Overwrite,
                HasHeader = true
            };
            options.AddFileMappings(fileMappings);
            return options;
        }

        private static void Import(IImporter importer, ImportOptions options)
        {
            // Only the first validation error is reported, and nothing is imported unless Validate
            // returns none.
            CsvValidationResult error = importer.Validate(options).FirstOrDefault();
            if (error != null)
            {
                throw new InvalidDataException(error.TokenName + ": " + error.Error);
            }

            importer.Import(options);
        }

        /// <summary>
        /// Events are numbered from 1 in the order they are added, so every number up to the last
        /// one raised is listed.
        /// </summary>
        private static DescriptiveEventGroup ReadEvents(string path)
        {
            var events = new DescriptiveEventGroup();
            // The first line is a header.
            foreach (string line in File.ReadLines(path).Skip(1))
            {
                // At most three fields, so the description may itself contain commas. The first
                // field is not read: an event's number is its position in the file. A blank or
                // short line throws on fields[1] or fields[2]. Enum.Parse is case-sensitive and
                // throws on an unknown severity name.
                string[] fields = line.Split(new[] { ',' }, 3);
                var severity = (DescriptiveEventSeverity)Enum.Parse(typeof(DescriptiveEventSeverity), fields[1]);
                events.AddEvent(new DescriptiveEvent(severity, fields[2]));
            }

            return events;
        }

        private static CountryResource CreateCountryResource()
        {
            var countryResource = new CountryResource();
            countryResource.AddCountryDetail(new CountryDetail("United Kingdom", "GB", CountryIso3, "United Kingdom of Great Britain and Northern Ireland", 826));
            return countryResource;
        }

        private static IDictionary<string, IEnumerable<CountryTokenLookup>> CreateCountrySpottingLookups()
        {
            // Every key is present, the last three with no entries.
            return new Dictionary<string, IEnumerable<CountryTokenLookup>>
            {
                { "Country", new[] { new CountryTokenLookup("GBR", CountryIso3, 50), new CountryTokenLookup("UK", CountryIso3, 50), new CountryTokenLookup("UNITED KINGDOM", CountryIso3, 50) } },
                { "MajorLocalities", new[] { new CountryTokenLookup("LONDON", CountryIso3, 10) } },
                { "PostcodePrefix", new CountryTokenLookup[0] },
                { "PostcodePatterns", new CountryTokenLookup[0] },
                { "LocalityExclusion", new CountryTokenLookup[0] }
            };
        }

        /// <summary>
        /// A line that the caller hints with a classification gains probability for it.
        /// </summary>
        private static UserKnowledge CreateUserKnowledge()
        {
            var userKnowledge = new UserKnowledge();
            // One hint definition per name, with key, classification and influence target all set
            // to that name.
            foreach (string classification in HintedClassifications)
            {
                userKnowledge.AddUserKnowledgeDefinition(new UserKnowledgeDefinition
                {
                    Key = classification,
                    Classification = classification,
                    InfluenceTarget = classification,
                    InfluenceLevel = InfluenceLevel.Hint,
                    TargetLine = TargetLine.Current,
                    Confidence = 100
                });
            }

            return userKnowledge;
        }

        /// <summary>
        /// Each name must be one of the line classifications added in CreateGlobalConfiguration.
        /// The gazetteer's default assignment acts only on the four locality level names among
        /// them.
        /// </summary>
        private static readonly string[] HintedClassifications =
        {
            "Unclassified", "Company", "Position", "Division", "Name", "PremiseAndStreet", "DoubleDependentLocality", "DependentLocality", "Locality", "Province", "Postcode", "Country"
        };

        private static GlobalConfiguration CreateGlobalConfiguration()
        {
            var configuration = new GlobalConfiguration("Global", null, null);

            // The one-letter codes are the pattern values the transformation rules match on: "N",
            // "T" and "L" in CreatePremiseAndStreetRule and CreateNameRule. This pattern accepts
            // "10" or "10A".
            configuration.AddTokenDefinition(new TokenDefinition("BuildingNumber", "N", "Building number") { IdentificationType = IdentificationType.Regex, RegexPattern = "[0-9]+[A-Za-z]?", ConfidenceDefault = 50 });
            configuration.AddTokenDefinition(new TokenDefinition("StreetType", "T", "Street type") { IdentificationType = IdentificationType.Lookup, ConfidenceDefault = 50 });
            configuration.AddTokenDefinition(new TokenDefinition("Title", "L", "Title") { IdentificationType = IdentificationType.Lookup, ConfidenceDefault = 50 });
            configuration.AddTokenDefinition(new TokenDefinition("Company", "C", "Company designator") { IdentificationType = IdentificationType.Lookup, ConfidenceDefault = 50 });
            // Accepts "SW1A 1AA" and "M1 1AE", with or without the space.
            configuration.AddTokenDefinition(new TokenDefinition("Postcode", "P", "Postcode") { IdentificationType = IdentificationType.Regex, RegexPattern = "[A-Za-z]{1,2}[0-9][A-Za-z0-9]? ?[0-9][A-Za-z]{2}", ConfidenceDefault = 50 });

            var premiseAndStreet = new LineClassification("PremiseAndStreet") { ClassificationType = ClassificationType.TokenRecognition };
            premiseAndStreet.AddProbabilityContributor("BuildingNumber");
            premiseAndStreet.AddProbabilityContributor("StreetType");
            // CreateCountryLayout ("PremiseAndStreet.Building", "Number") and the premise rule's
            // outputs ("Building.Number") refer to these sub-classification and component names.
            // Renaming one means renaming the others.
            premiseAndStreet.AddLineSubClassification(new LineSubClassification("Building", "Number", "Description", "Type"));
            premiseAndStreet.AddLineSubClassification(new LineSubClassification("SubBuilding", "Number", "Description", "Type"));
            premiseAndStreet.AddLineSubClassification(new LineSubClassification("MajorStreet", "Number", "Pre-Directional", "Description", "Type", "Post-Directional"));
            premiseAndStreet.AddLineSubClassification(new LineSubClassification("MinorStreet", "Number", "Pre-Directional", "Description", "Type", "Post-Directional"));
            premiseAndStreet.AddLineSubClassification(new LineSubClassification("POBox", "Number", "Description"));
            configuration.AddLineClassification(premiseAndStreet);

            var name = new LineClassification("Name") { ClassificationType = ClassificationType.TokenRecognition };
            name.AddProbabilityContributor("Title");
            configuration.AddLineClassification(name);

            var company = new LineClassification("Company") { ClassificationType = ClassificationType.TokenRecognition };
            company.AddProbabilityContributor("Company");
            configuration.AddLineClassification(company);

            var postcode = new LineClassification("Postcode") { ClassificationType = ClassificationType.TokenRecognition };
            postcode.AddProbabilityContributor("Postcode");
            postcode.AddAtomicComponents("Postcode");
            configuration.AddLineClassification(postcode);

            configuration.AddLineClassification(new LineClassification("Country") { ClassificationType = ClassificationType.TokenRecognition });
            // From the smallest area up: the gazetteer looks up the parents of the areas already
            // found among the resources of the classification it reads next.
            foreach (string gazetteerClassification in new[] { "DoubleDependentLocality", "DependentLocality", "Locality", "Province" })
            {
                configuration.AddLineClassification(new LineClassification(gazetteerClassification) { ClassificationType = ClassificationType.Gazetteer });
            }

            // Classifications a caller may name for a line that no token recognises.
            foreach (string hintClassification in new[] { "Unclassified", "Position", "Division" })
            {
                configuration.AddLineClassification(new LineClassification(hintClassification) { ClassificationType = ClassificationType.Hint });
            }

            configuration.AddPatternDefinition(CreatePatternDefinition("PremiseAndStreet", "BuildingNumber", "StreetType"));
            configuration.AddPatternDefinition(CreatePatternDefinition("Name", "Title"));
            configuration.AddPatternDefinition(CreatePatternDefinition("Organisation", "Company", "Position", "Division"));

            // One context for each number of lines from one to ten; every line starts with the
            // same scores, and the line's tokens and the caller's hints tell the lines apart.
            for (uint lineCount = 1; lineCount <= 10; lineCount++)
            {
                var initialLineContext = new InitialLineContext();
                for (uint lineNumber = 1; lineNumber <= lineCount; lineNumber++)
                {
                    // The gazetteer starts a match's score from half the line's score for its
                    // level: 20 for the three locality levels, 10 for Province. PremiseAndStreet
                    // starts at 20, under the 30 above which the gazetteer stops scoping. Name and
                    // Company start under its bound of 60.
                    initialLineContext.AddLineContext(lineNumber, new LineContextRule(new Dictionary<string, int?>
                    {
                        { "Name", 20 }, { "Company", 20 }, { "PremiseAndStreet", 20 }, { "DoubleDependentLocality", 40 }, { "DependentLocality", 40 }, { "Locality", 40 }, { "Province", 20 }, { "Postcode", 20 }, { "Country", 40 }
                    }));
                }

                configuration.AddInitialLineContext(initialLineContext);
            }

            configuration.AddLayoutFormat(CreateGlobalLayout());
            // Must name the layout added just above.
            configuration.DefaultLayoutName = "Global";

            // Orders 1 and 2: first the plain rule, then the one that also takes an unclassified
            // line of one to four words above the street.
            configuration.AddPremiseAndStreetTransformationRule(CreatePremiseAndStreetRule("Number, description and type", 1));
            configuration.AddPremiseAndStreetTransformationRule(CreatePremiseAndStreetRule("Unclassified line, then number, description and type", 2, CreateUnclassifiedLine()));
            configuration.AddNameTransformationRule(CreateNameRule());
            configuration.AddNameTransformationRule(CreateNameWithoutTitleRule());
            configuration.AddOrganisationTransformationRule(CreateOrganisationRule());
            return configuration;
        }

        /// <summary>
        /// Whole lines, one classification each; the locality and province lines are joined, in
        /// that order, when there are more lines than the dimension allows.
        /// </summary>
        private static LayoutFormat CreateGlobalLayout()
        {
            return new LayoutFormat(
                "Global",
                "One classification a line",
                new LayoutLine(null, new LayoutClassificationItem("Name", 0)),
                new LayoutLine(null, new LayoutClassificationItem("Company", 0)),
                new LayoutLine(null, new LayoutClassificationItem("PremiseAndStreet", 0)),
                new LayoutLine(1, new LayoutClassificationItem("Locality", 0)),
                new LayoutLine(2, new LayoutClassificationItem("Province", 0)),
                new LayoutLine(null, new LayoutClassificationItem("Postcode", 0)),
                new LayoutLine(null, new LayoutClassificationItem("Country", 0)));
        }

        /// <summary>
        /// A United Kingdom address: the name and the street from their components, and no
        /// country line.
        /// </summary>
        private static LayoutFormat CreateCountryLayout()
        {
            return new LayoutFormat(
                CountryIso3,
                "United Kingdom address",
                new LayoutLine(null, new LayoutAtomicItem("Name", "Title", 0), new LayoutAtomicItem("Name", "Forenames", 0), new LayoutAtomicItem("Name", "Surname", 0)),
                new LayoutLine(null, new LayoutClassificationItem("Company", 0)),
                new LayoutLine(null, new LayoutAtomicItem("PremiseAndStreet.Building", "Number", 0), new LayoutAtomicItem("PremiseAndStreet.MajorStreet", "Description", 0), new LayoutAtomicItem("PremiseAndStreet.MajorStreet", "Type", 0)),
                new LayoutLine(1, new LayoutClassificationItem("Locality", 0)),
                new LayoutLine(2, new LayoutClassificationItem("Province", 0)),
                new LayoutLine(null, new LayoutClassificationItem("Postcode", 0)));
        }

        private static PatternDefinition CreatePatternDefinition(string name, params string[] contributors)
        {
            var patternDefinition = new PatternDefinition { Name = name };
            foreach (string contributor in contributors)
            {
                patternDefinition.AddPatternContributor(contributor);
            }

            return patternDefinition;
        }

        private static PatternToken CreateToken(string name, string patternValue, string group)
        {
            return new PatternToken(name, patternValue) { RegexCapturedGroupName = group };
        }

        /// <summary>
        /// Building number, street description, street type: "10 Downing Street", below the given
        /// lines.
        /// </summary>
        private static Transformation CreatePremiseAndStreetRule(string description, int executionOrder, params PatternLine[] linesAbove)
        {
            PatternToken number = CreateToken("BuildingNumber", "N", "g1");
            PatternToken streetDescription = CreateToken(PatternOperator.UnclassifiedPatternName, PatternOperator.UnclassifiedPatternValue, "g2");
            PatternToken type = CreateToken("StreetType", "T", "g3");
            var matchLine = new PremiseAndStreetPatternLine(new PatternItem[] { number, streetDescription, type }) { Classification = "PremiseAndStreet" };
            // The outputs reuse the match tokens, so each component takes what its token's group
            // captured. The number goes on a line of its own.
            var outputLines = new[]
            {
                new Dictionary<string, PatternLine> { { "Building.Number", new PatternLine(number) } },
                new Dictionary<string, PatternLine> { { "MajorStreet.Description", new PatternLine(streetDescription) }, { "MajorStreet.Type", new PatternLine(type) } }
            };
            // The lines above come before the street line; Append leaves the params array as it
            // was.
            return new Transformation(linesAbove.Append(matchLine).ToArray(), outputLines, TransformType.Explicit, description, executionOrder);
        }

        /// <summary>
        /// A line of one to four words that stays unclassified ("Flat 2 rear").
        /// </summary>
        private static PatternLine CreateUnclassifiedLine()
        {
            // Groups w1 to w4; only the first word is required.
            PatternItem[] words = Enumerable.Range(1, 4)
                .Select(word => (PatternItem)new PatternToken(PatternOperator.AnyPatternName, PatternOperator.AnyPatternValue) { RegexCapturedGroupName = "w" + word, MetaCharacter = word > 1 ? PatternMetaCharacter.Optional : (PatternMetaCharacter?)null })
                .ToArray();
            return new PremiseAndStreetPatternLine(words) { Classification = PatternOperator.UnclassifiedPatternName };
        }

        /// <summary>
        /// Title, forename, surname: "Mr John Smith".
        /// </summary>
        private static Transformation CreateNameRule()
        {
            PatternToken title = CreateToken("Title", "L", "g1");
            PatternToken forename = CreateToken(PatternOperator.UnclassifiedPatternName, PatternOperator.UnclassifiedPatternValue, "g2");
            PatternToken surname = CreateToken(PatternOperator.UnclassifiedPatternName, PatternOperator.UnclassifiedPatternValue, "g3");
            var outputLines = new[]
            {
                new Dictionary<string, PatternLine> { { "Title", new PatternLine(title) }, { "Forenames", new PatternLine(forename) }, { "Surname", new PatternLine(surname) } }
            };
            return new Transformation(new[] { new PatternLine(title, forename, surname) }, outputLines, TransformType.Explicit, "Title, forename and surname", 1);
        }

        /// <summary>
        /// Forename, surname: "Jane Doe".
        /// </summary>
        private static Transformation CreateNameWithoutTitleRule()
        {
            PatternToken forename = CreateToken(PatternOperator.UnclassifiedPatternName, PatternOperator.UnclassifiedPatternValue, "g1");
            PatternToken surname = CreateToken(PatternOperator.UnclassifiedPatternName, PatternOperator.UnclassifiedPatternValue, "g2");
            var outputLines = new[]
            {
                new Dictionary<string, PatternLine> { { "Forenames", new PatternLine(forename) }, { "Surname", new PatternLine(surname) } }
            };
            return new Transformation(new[] { new PatternLine(forename, surname) }, outputLines, TransformType.Explicit, "Forename and surname", 2);
        }

        /// <summary>
        /// One company line: "Acme Ltd".
        /// </summary>
        private static Transformation CreateOrganisationRule()
        {
            PatternToken company = CreateToken("Company", "Company", "g1");
            var outputLines = new[] { new Dictionary<string, PatternLine> { { "Company", new PatternLine(company) } } };
            return new Transformation(new[] { new PatternLine(company) }, outputLines, TransformType.Explicit, "Company", 1);
        }
    }
}
