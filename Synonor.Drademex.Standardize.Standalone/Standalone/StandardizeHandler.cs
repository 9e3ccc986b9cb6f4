/*
 * Serves standardisation requests by feeding each input field into a transaction on one session
 * and flattening the processed output into a list of typed results. The constructor validates the
 * default-country influence and creates the session. Each standardise call then adds the lines,
 * applies any country field, processes, and gathers atomic components, classified lines,
 * gazetteer-derived localities and the detected country, in that order. Static tables keyed by
 * dotted item names decide which items are returned, which result type they carry and which
 * normalisation states are recorded for them. Each result holds a map from state name to value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Standardization;

namespace Synonor.Drademex.Standardize.Standalone
{
    /// <summary>
    /// Pairs a result type with the extra normalisation states to record for items of that type; an
    /// empty list means only the PRECASED value is kept.
    /// </summary>
    class StandardiseResultConfiguration
    {
        public List<NormalizationState> NormalisationStates;
        public StandardizeResultDataType DataType { get; set; }

        public StandardiseResultConfiguration(StandardizeResultDataType dataType)
        {
            this.DataType = dataType;
            this.NormalisationStates = new List<NormalizationState>();
        }

        /// <summary>
        /// Copies the params array into a new list, so passing no states gives the same empty list
        /// as the first constructor.
        /// </summary>
        public StandardiseResultConfiguration(StandardizeResultDataType dataType, params NormalizationState[] states)
        {
            this.DataType = dataType;
            this.NormalisationStates = states.ToList();
        }
    }

    /// <summary>
    /// Items are returned only when their name is a key in resultConfigMap, compared
    /// case-sensitively, and extra states are applied only when the name is also in
    /// normalisationMappings. Every key of normalisationMappings is in resultConfigMap, so the
    /// lookups in normaliseLineItemsInResult find an entry.
    /// </summary>
    internal class StandardizeHandler : DRADEMEXStandardize.Iface
    {
        /// <summary>
        /// State key that marks values appearing only after gazetteer best-fit; it is stored next
        /// to FULL and both keys hold the same text.
        /// </summary>
        private static String _DERIVED = "Derived";

        /// <summary>
        /// Created once in the constructor; every standardise call opens a fresh transaction on it,
        /// so the default country set here applies to all calls.
        /// </summary>
        private readonly StandardizeSession session;

        // maps standardized line items to standardize result for lists of standardize fields.
        private static readonly Dictionary<string, StandardiseResultConfiguration> resultConfigMap =
            new Dictionary<string, StandardiseResultConfiguration> {
                { "Company",                                    new StandardiseResultConfiguration(StandardizeResultDataType.Company) },
                { "Position",                                   new StandardiseResultConfiguration(StandardizeResultDataType.Position) },
                { "Division",                                   new StandardiseResultConfiguration(StandardizeResultDataType.Division) },
                { "Organisation",                               new StandardiseResultConfiguration(StandardizeResultDataType.Organisation) },
                { "Name",                                       new StandardiseResultConfiguration(StandardizeResultDataType.Name) },
                { "Name.Title",                                 new StandardiseResultConfiguration(StandardizeResultDataType.Title,
                                                                                                    NormalizationState.FULL,
                                                                                                    NormalizationState.CASE_ADJUSTED_FULL) },
                { "Name.Forenames",                             new StandardiseResultConfiguration(StandardizeResultDataType.Forenames) },
                { "Name.Surname",                               new StandardiseResultConfiguration(StandardizeResultDataType.Surname) },
                { "Name.Honorifics",                            new StandardiseResultConfiguration(StandardizeResultDataType.Honorifics,
                                                                                                    NormalizationState.FULL,
                                                                                                    NormalizationState.CASE_ADJUSTED_FULL) },
                { "Name.SurnamePrefix",                         new StandardiseResultConfiguration(StandardizeResultDataType.SurnamePrefix,
                                                                                                    NormalizationState.FULL,
                                                                                                    NormalizationState.CASE_ADJUSTED_FULL) },
                { "Name.SurnameSuffix",                         new StandardiseResultConfiguration(StandardizeResultDataType.SurnameSuffix,
                                                                                                    NormalizationState.FULL,
                                                                                                    NormalizationState.CASE_ADJUSTED_FULL) },
                { "Name.Title.Gender",                          new StandardiseResultConfiguration(StandardizeResultDataType.Gender) },
                { "PremiseAndStreet.Building.Number",           new StandardiseResultConfiguration(StandardizeResultDataType.BuildingNumber) },
                { "PremiseAndStreet.Building.Description",      new StandardiseResultConfiguration(StandardizeResultDataType.BuildingDescription) },
                { "PremiseAndStreet.Building.Type",             new StandardiseResultConfiguration(StandardizeResultDataType.BuildingType,
                                                                                                    NormalizationState.FULL,
                                                                                                    NormalizationState.CASE_ADJUSTED_FULL) },
                { "PremiseAndStreet.SubBuilding.Number",        new StandardiseResultConfiguration(StandardizeResultDataType.SubBuildingNumber) },
                { "PremiseAndStreet.SubBuilding.Description",   new StandardiseResultConfiguration(StandardizeResultDataType.SubBuildingDescription) },
                { "PremiseAndStreet.SubBuilding.Type",          new StandardiseResultConfiguration(StandardizeResultDataType.SubBuildingType,
                                                                                                    NormalizationState.FULL,
                                                                                                    NormalizationState.CASE_ADJUSTED_FULL) },
                { "PremiseAndStreet.MinorStreet.Number",        new StandardiseResultConfiguration(StandardizeResultDataType.MinorStreetNumber) },
                { "PremiseAndStreet.MinorStreet.Pre-Directional", new StandardiseResultConfiguration(StandardizeResultDataType.MinorStreetPreDirectional,
                                                                                                    NormalizationState.FULL,
                                                                                                    NormalizationState.CASE_ADJUSTED_FULL) },
                { "PremiseAndStreet.MinorStreet.Description",   new StandardiseResultConfiguration(StandardizeResultDataType.MinorStreetDescription) },
                { "PremiseAndStreet.MinorStreet.Type",          new StandardiseResultConfiguration(StandardizeResultDataType.MinorStreetType,
                                                                                                    NormalizationState.FULL,
                                                                                                    NormalizationState.CASE_ADJUSTED_FULL) },
                { "PremiseAndStreet.MinorStreet.Post-Directional", new StandardiseResultConfiguration(StandardizeResultDataType.MinorStreetPostDirectional,
                                                                                                    NormalizationState.FULL,
                                                                                                    NormalizationState.CASE_ADJUSTED_FULL) },
                { "PremiseAndStreet.MajorStreet.Number",        new StandardiseResultConfiguration(StandardizeResultDataType.MajorStreetNumber) },
                { "PremiseAndStreet.MajorStreet.Pre-Directional", new StandardiseResultConfiguration(StandardizeResultDataType.MajorStreetPreDirectional,
                                                                                                    NormalizationState.FULL,
                                                                                                    NormalizationState.CASE_ADJUSTED_FULL) },
                { "PremiseAndStreet.MajorStreet.Description",   new StandardiseResultConfiguration(StandardizeResultDataType.MajorStreetDescription) },
                { "PremiseAndStreet.MajorStreet.Type",          new StandardiseResultConfiguration(StandardizeResultDataType.MajorStreetType,
                                                                                                    NormalizationState.FULL,
                                                                                                    NormalizationState.CASE_ADJUSTED_FULL) },
                { "PremiseAndStreet.MajorStreet.Post-Directional", new StandardiseResultConfiguration(StandardizeResultDataType.MajorStreetPostDirectional,
                                                                                                    NormalizationState.FULL,
                                                                                                    NormalizationState.CASE_ADJUSTED_FULL) },
                { "PremiseAndStreet.POBox.Number",              new StandardiseResultConfiguration(StandardizeResultDataType.PoBoxNumber) },
                { "PremiseAndStreet.POBox.Description",         new StandardiseResultConfiguration(StandardizeResultDataType.PoBoxDescription,
                                                                                                    NormalizationState.FULL,
                                                                                                    NormalizationState.CASE_ADJUSTED_FULL) },
                { "DoubleDependentLocality",                    new StandardiseResultConfiguration(StandardizeResultDataType.DoubleDependentLocality,
                                                                                                    NormalizationState.FULL) },
                { "DependentLocality",                          new StandardiseResultConfiguration(StandardizeResultDataType.DependentLocality,
                                                                                                    NormalizationState.FULL) },
                { "Locality",                                   new StandardiseResultConfiguration(StandardizeResultDataType.Locality,
                                                                                                    NormalizationState.FULL) },
                { "Province",                                   new StandardiseResultConfiguration(StandardizeResultDataType.Province,
                                                                                                    NormalizationState.FULL) },
                { "Postcode",                                   new StandardiseResultConfiguration(StandardizeResultDataType.Postcode) },
                { "Country",                                    new StandardiseResultConfiguration(StandardizeResultDataType.Country) },
                { "CountryIso3",                                new StandardiseResultConfiguration(StandardizeResultDataType.CountryIso3) }
            };

        // maps standardised line item name to a name for normalisation. Can be the same but they differ in some cases
        // e.g. CasedForenames or SurnameSuffix etc
        // This is used by the Normalize function of a standardize response
        // If a name is not in here it can NOT be normalised and will never be returned as such in the standardize
        // response 
        private static readonly Dictionary<string, string> normalisationMappings =
            new Dictionary<string, string> {
                { "PremiseAndStreet.MinorStreet.Pre-Directional", "Pre-Directional" },
                { "PremiseAndStreet.MinorStreet.Post-Directional", "Post-Directional" },
                { "PremiseAndStreet.MinorStreet.Type", "StreetType" },
                { "PremiseAndStreet.MajorStreet.Pre-Directional", "Pre-Directional" },
                { "PremiseAndStreet.MajorStreet.Post-Directional", "Post-Directional" },
                { "PremiseAndStreet.MajorStreet.Type", "StreetType" },
                { "PremiseAndStreet.Building.Type", "BuildingType" },
                { "PremiseAndStreet.SubBuilding.Type", "FlatType" },
                { "PremiseAndStreet.POBox.Description", "POBoxType" },
                { "Name.Title", "Title" },
                { "Name.Forenames", "Forenames" },
                { "Name.SurnamePrefix", "SurnamePrefix" },
                { "Name.Surname", "Surname" },
                { "Name.SurnameSuffix", "SurnameSuffix" },
                { "Name.Honorifics", "Honorifics" },
                { "DependentLocality", "DependentLocality" },
                { "DoubleDependentLocality", "DoubleDependentLocality" },
                { "Locality", "Locality" },
                { "Province", "Province" },
                { "Postcode", "Postcode" }
            };

        /// <summary>
        /// Names whose classified lines are compared before and after gazetteer best-fit; all five
        /// are keys in resultConfigMap, and only Postcode has no extra states there.
        /// </summary>
        private static readonly List<string> derivableElements =
            new List<String>{
                "DependentLocality",
                "DoubleDependentLocality",
                "Locality",
                "Province",
                "Postcode"
            };

        /// <summary>
        /// Rejects an influence that is not an integer from 0 to 1000 inclusive, throwing before
        /// any session exists; for example "75" is accepted, while "1001" or "abc" throws.
        /// </summary>
        public StandardizeHandler(StandardizeEngine engine, string country = null, string influence = null)
        {
            // Kept when influence is null, since TryParse is then skipped.
            var internalInfluence = 50; // default value

            if (influence != null && !Int32.TryParse(influence, out internalInfluence))
            {
                throw new Exception("The default country influence is not valid. Unable to convert value to integer. Supplied value: " + influence);
            }

            // Inclusive bounds: 0 and 1000 pass, -1 and 1001 throw.
            if (internalInfluence < 0 || internalInfluence > 1000)
            {
                throw new Exception("The default country influence is not valid. Value must be between 0-1000. Supplied value: " + internalInfluence);
            }

            session = engine.CreateSession();

            //if no country supplied, default to GBR
            session.SetDefaultCountry(country ?? "GBR", internalInfluence);
        }

        /// <summary>
        /// Builds the result list in four passes over one processed result: atomic components,
        /// classified lines, lines added by gazetteer derivation, then country name and ISO3. Items
        /// with blank values or with names outside resultConfigMap are skipped. An empty field list
        /// still processes a transaction and yields the country pair whenever the processed result
        /// reports a country.
        /// </summary>
        public List<StandardizeResult> standardise(List<StandardizeField> fields)
        {
            var transaction = session.CreateTransaction();

            // Each field becomes one line, in field order, whose classification is the enum name,
            // or an empty string for Address.
            fields.ForEach(f => transaction.AddLine(f.Content, getClassification(f.DataType)));

            // Applied to this transaction after the lines are added and before Process.
            AddCountryIso3Influence(transaction, fields);

            var processed = transaction.Process();

            var results = new List<StandardizeResult>();

            // standardized fields
            foreach (var classifiedLineItem in
                from r
                in processed.AtomicComponents
                where resultConfigMap.ContainsKey(r.Name)
                && !string.IsNullOrWhiteSpace(r.Value)
                select r)
            {
                // The value map starts with PRECASED and gains one entry per configured state; for
                // example, a Name.Title item gets PRECASED, FULL and CASE_ADJUSTED_FULL, while
                // Name.Forenames gets PRECASED only.
                results.Add(new StandardizeResult(normaliseLineItemsInResult(processed, classifiedLineItem), resultConfigMap[classifiedLineItem.Name].DataType));
            }

            //clasified fields.
            foreach (var classifiedLineItem in
                from r
                in processed.ClassifiedLines
                where resultConfigMap.ContainsKey(r.Name)
                && !string.IsNullOrWhiteSpace(r.Value)
                select r)
            {
                // Both this pass and the one above finish enumerating before
                // DeriveGazetteerBestFit is called in the next pass.
                results.Add(new StandardizeResult(normaliseLineItemsInResult(processed, classifiedLineItem), resultConfigMap[classifiedLineItem.Name].DataType));
            }

            // derived fields.
            foreach(var classifiedLineItem in
                from r
                in extractDerivedGazetteerElements(processed)
                where resultConfigMap.ContainsKey(r.Name)
                && !string.IsNullOrWhiteSpace(r.Value)
                select r)
            {
                // Derived items are not normalised: the same value is stored under FULL and
                // Derived, with no PRECASED entry.
                results.Add(new StandardizeResult(new Dictionary<String, String> { { NormalizationState.FULL.ToString(), classifiedLineItem.Value }, { _DERIVED, classifiedLineItem.Value } },
                                                  resultConfigMap[classifiedLineItem.Name].DataType));
            }

            // country.
            if (processed.Country != null)
            {
                // Country results bypass resultConfigMap and carry only a PRECASED value: the name
                // here and the ISO3 code below.
                results.Add(new StandardizeResult(
                    new Dictionary<String, String> { { NormalizationState.PRECASED.ToString(), processed.Country.Name } },
                    StandardizeResultDataType.Country));
                results.Add(new StandardizeResult(
                    new Dictionary<String, String> { { NormalizationState.PRECASED.ToString(), processed.Country.Iso3 } },
                    StandardizeResultDataType.CountryIso3));
            }

            // Results follow pass order and are not linked back to the input fields.
            return results;
        }

        /// <summary>
        /// Empty body, so a call returns at once without creating a transaction.
        /// </summary>
        public void testService()
        {
            //do nothing.
        }

        /// <summary>
        /// Turns an input type into the classification string for AddLine; for example
        /// StandardizeDataType.Postcode (56) gives "Postcode" and Unclassified gives
        /// "Unclassified".
        /// </summary>
        private static string getClassification(StandardizeDataType dataType)
        {
            if (dataType == StandardizeDataType.Address)
            {
                //only data type that doesnt have a similarly named classification type
                return string.Empty;
            }
            // A number with no enum name becomes its digits, so 7 gives "7".
            return dataType.ToString();
        }

        /// <summary>
        /// Uses the content of the first Country field as the ISO 3166 code; later Country fields
        /// are ignored, and with none nothing is set.
        /// </summary>
        private static void AddCountryIso3Influence(StandardizeTransaction transaction, List<StandardizeField> fields)
        {
            var country = fields.FirstOrDefault(f => f.DataType == StandardizeDataType.Country);
            if (country != null)
            {
                // Content is passed as given, without trimming or checking here.
                transaction.SetIso3166(country.Content);
            }
        }

        /// <summary>
        /// Calls DeriveGazetteerBestFit on the caller's result and returns the lines with derivable
        /// names that Except leaves after removing those matched by the first query.
        /// </summary>
        private static List<ClassifiedLineItem> extractDerivedGazetteerElements(IStandardizeResult result)
        {
            var preGazetteerElements = from l in result.ClassifiedLines where derivableElements.Contains(l.Name) select l;

            // Runs after the earlier passes in standardise have finished reading ClassifiedLines.
            result.DeriveGazetteerBestFit();

            // Except compares with the element type's default equality and also removes repeated
            // items from the output.
            return (from l in result.ClassifiedLines where derivableElements.Contains(l.Name) select l)
                .Except(preGazetteerElements)
                .ToList();
        }

        /// <summary>
        /// Builds the state-to-value map for one item. PRECASED holds the value as first read;
        /// then, for each configured state, Normalize is called with the mapped name, and the
        /// item's Value is read again and stored under that state's name.
        /// </summary>
        private static Dictionary<String, String> normaliseLineItemsInResult(IStandardizeResult result, ClassifiedLineItem classifiedLineItem)
        {
            var normalisationMap = new Dictionary<String, String>();
            // Entered before any Normalize call, so it holds the value as it stood on entry.
            normalisationMap.Add(NormalizationState.PRECASED.ToString(), classifiedLineItem.Value);

            // Names in resultConfigMap but not in this table, such as Company or
            // Name.Title.Gender, keep only the PRECASED entry.
            if (normalisationMappings.ContainsKey(classifiedLineItem.Name))
            {
                // States are applied in list order, with FULL before CASE_ADJUSTED_FULL; no
                // configured list repeats a state or contains PRECASED, so Add never meets an
                // existing key.
                foreach (var normalisationState in resultConfigMap[classifiedLineItem.Name].NormalisationStates)
                {
                    // The first argument is the normalisation name, so minor and major street
                    // types both pass StreetType.
                    result.Normalize(normalisationMappings[classifiedLineItem.Name], normalisationState);
                    normalisationMap.Add(normalisationState.ToString(), classifiedLineItem.Value);
                }
            }

            return normalisationMap;
        }
    }
}
