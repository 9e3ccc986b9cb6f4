using System;
using System.Collections.Generic;
using System.Linq;
using Synonor.Drademex.Standardize.Model;
using log4net;

namespace Synonor.Drademex.Standardize.Standardization
{
    /// <summary>
    /// Country tokenization process
    /// </summary>
    internal class CountryTokenizationProcess : ProcessBase
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(CountryTokenizationProcess));

        /// <summary>
        /// Constants for Country
        /// </summary>
        private const string Country = "Country";

        /// <summary>
        /// Constants for Locality
        /// </summary>
        private const string Locality = "Locality";

        /// <summary>
        /// Constants for Postcode
        /// </summary>
        private const string Postcode = "Postcode";

        /// <summary>
        /// Major localities
        /// </summary>
        private const string MajorLocalities = "MajorLocalities";

        /// <summary>
        /// Postcode prefix
        /// </summary>
        private const string PostcodePrefix = "PostcodePrefix";

        /// <summary>
        /// Postcode pattern
        /// </summary>
        private const string PostcodePattern = "PostcodePattern";

        /// <summary>
        /// Locality exclusion
        /// </summary>
        private const string LocalityExclusion = "LocalityExclusion";

        /// <summary>
        /// value 10
        /// </summary>
        private const int Confidence10 = 10;

        /// <summary>
        /// value 50
        /// </summary>
        private const int Confidence50 = 50;

        /// <summary>
        /// Process log helper
        /// </summary>
        private readonly ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(CountryTokenizationProcess), _log);

        /// <summary>
        /// configuration object
        /// </summary>
        private IConfiguration _configurator;

        /// <summary>
        /// do execute
        /// </summary>
        /// <param name="nonContextResource">non context resource</param>
        /// <param name="configuration">configuration</param>
        /// <param name="transactionInput">transaction input</param>
        /// <param name="workInProgress">work in progress</param>
        /// <returns>work in progress object</returns>
        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput,
            IStandardizeWorkInProgress workInProgress)
        {
            _configurator = configuration;
            // Each probability type is a separate pass over all lines, with its own lookups.
            // Overlap is checked only within one line and one pass, because foundTokens is reset
            // per line.
            foreach (CountryProbabilityType countryProbabilityType in Enum.GetValues(typeof(CountryProbabilityType)))
            {
                var countryLookups = _configurator.LoadCountrySpottingLookups(countryProbabilityType.ToString()).ToList();
                IDictionary<string, IEnumerable<CountryTokenLookup>> lookupMap = _configurator.LoadCountrySpottingLookupDictionary(countryProbabilityType.ToString());

                // The matrix is re-read on each pass. UpdateCountryProbability is called on
                // workInProgress, not on this array.
                LineClassificationNode[] knowledgeBaseLines = workInProgress.GetLineProbabilityMatrix();

                for (int lineIndex = 0; lineIndex < knowledgeBaseLines.Length; lineIndex++)
                {
                    // Lines that are already classified never contribute country hits.
                    if (knowledgeBaseLines[lineIndex].IsClassified)
                    {
                        // Already classified, ignore
                        continue;
                    }

                    string lineContent = knowledgeBaseLines[lineIndex].LineContent;
                    // Returns an empty name for any probability type outside the four mapped ones.
                    // For such types, the probability lookup below decides whether the line is
                    // scanned.
                    string classificationNameToBeUpdated = GetClassificationNameByCountryProbabilityType(countryProbabilityType);
                    int? classificationProbability = workInProgress.GetLineClassificationProbability(lineIndex, classificationNameToBeUpdated);

                    // A line is scanned for a probability type only if it has a probability for
                    // the matching classification. For example, postcode lookups are tried only on
                    // lines that carry a Postcode probability.
                    if (!classificationProbability.HasValue)
                    {
                        // if the line doesn't have this particular classification probability, ignore
                        continue;
                    }

                    IEnumerable<Token> allPossibleToken = TokenizationHelper.GetAllPossibleTokens(lineContent);
                    IDictionary<string, IList<Token>> foundTokens = new Dictionary<string, IList<Token>>();

                    foreach (Token possibleToken in allPossibleToken)
                    {
                        // A token listed in the LocalityExclusion lookups for the default country
                        // is not scored for any country, in any pass.
                        if (transactionInput.DefaultCountry != null || transactionInput.SessionParameter.DefaultCountry != null)
                        {
                            string defaultCountry = transactionInput.DefaultCountry != null ?
                                                        transactionInput.DefaultCountry.Iso3 :
                                                        transactionInput.SessionParameter.DefaultCountry.Iso3;

                            if (ShouldSkipLocalityConflict(possibleToken, defaultCountry))
                            {
                                _logHelper.AppendLineFormat("Skipping {0}", possibleToken.Content);
                                continue;
                            }
                        }

                        IEnumerable<CountryTokenLookup> possibleTokens;

                        // Dictionary matching is exact on the upper-cased MatchContent. A null
                        // lookupMap means only regex matching can produce hits.
                        if (lookupMap == null || !lookupMap.TryGetValue(possibleToken.MatchContent.ToUpperInvariant(), out possibleTokens))
                        {
                            possibleTokens = Enumerable.Empty<CountryTokenLookup>();
                        }

                        // Postcode types also try every lookup value as a regular expression
                        // against the token, on top of the exact-match dictionary. This costs one
                        // regex test per lookup entry per token.
                        if (countryProbabilityType.Equals(CountryProbabilityType.PostcodePrefix) || countryProbabilityType.Equals(CountryProbabilityType.PostcodePatterns))
                        {
                            possibleTokens = possibleTokens.Concat(GetAllPossibleRegexCountryTokenLookup(possibleToken, countryLookups));
                        }

                        foreach (CountryTokenLookup countryToken in possibleTokens)
                        {
                            // Within one line, a country scores a token only if it does not
                            // overlap a token already counted for that country. Other countries
                            // can still score the same span.
                            if (!VerifyCountrySpecificTokenOverlapping(possibleToken, foundTokens, countryToken.Iso3))
                            {
                                if (foundTokens.ContainsKey(countryToken.Iso3))
                                {
                                    foundTokens[countryToken.Iso3].Add(possibleToken);
                                }
                                else
                                {
                                    foundTokens.Add(countryToken.Iso3, new List<Token> { possibleToken });
                                }

                                // Confidence.Value throws if a dictionary lookup has no
                                // confidence. Regex hits always carry a confidence, falling back
                                // to Confidence10.
                                workInProgress.UpdateCountryProbability(countryToken.Iso3, countryToken.Confidence.Value, lineIndex, countryProbabilityType);

                                _logHelper.AppendLine("Found token", countryToken.Iso3, lineIndex, countryProbabilityType, countryToken.Confidence.Value, countryToken.Value);
                            }
                        }
                    }
                }
            }

            return workInProgress;
        }

        /// <summary>
        /// pre execute
        /// </summary>
        /// <param name="nonContextResource">non context resource</param>
        /// <param name="configuration">configuration</param>
        /// <param name="transactionInput">transaction input</param>
        /// <param name="workInProgress">work in progress</param>
        internal override void PreExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput,
            IStandardizeWorkInProgress workInProgress)
        {
            base.PreExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        /// <summary>
        /// post execute
        /// </summary>
        /// <param name="nonContextResource">non context resource</param>
        /// <param name="configuration">configuration</param>
        /// <param name="transactionInput">transaction input</param>
        /// <param name="workInProgress">work in progress</param>
        internal override void PostExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress
            workInProgress)
        {
            // Flushes the token log collected during DoExecute. It runs before the base
            // post-execute.
            _logHelper.SaveLog();
            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        /// <summary>
        /// Verify whether new country specific token overlapping or not
        /// </summary>
        /// <param name="possibleToken">new possible token</param>
        /// <param name="foundTokens">existing tokens</param>
        /// <param name="iso3">iso3 code</param>
        /// <returns>overlapping or not</returns>
        private static bool VerifyCountrySpecificTokenOverlapping(Token possibleToken, IDictionary<string, IList<Token>> foundTokens, string iso3)
        {
            // A country with no tokens yet on this line never counts as overlapping.
            return foundTokens.ContainsKey(iso3) && TokenizationHelper.VerifyTokenOverlapping(possibleToken, foundTokens[iso3]);
        }

        /// <summary>
        /// Gets the classification name by <see cref="CountryProbabilityType"/> value
        /// </summary>
        /// <param name="countryProbabilityType"><see cref="CountryProbabilityType"/> value </param>
        /// <returns>classification name</returns>
        private static string GetClassificationNameByCountryProbabilityType(CountryProbabilityType countryProbabilityType)
        {
            switch (countryProbabilityType)
            {
                case CountryProbabilityType.Country:
                    return Country;
                case CountryProbabilityType.MajorLocalities:
                    return Locality;
                case CountryProbabilityType.PostcodePrefix:
                case CountryProbabilityType.PostcodePatterns:
                    return Postcode;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Add token to <paramref name="possibleTokens"/>
        /// by using the regular expression in <paramref name="countryTokenLookup"/>
        /// </summary>
        /// <param name="token">token</param>
        /// <param name="possibleTokens">possible tokens</param>
        /// <param name="countryTokenLookup">country token lookup</param>
        /// <param name="defaultConfidence">default confidence value</param>
        private static void AddCountryTokenByRegex(Token token, List<CountryTokenLookup> possibleTokens, CountryTokenLookup countryTokenLookup, int defaultConfidence)
        {
            if (!token.MatchesRegex(countryTokenLookup.Value))
            {
                return;
            }

            // The new lookup records the token's text, not the pattern. A pattern without its own
            // confidence scores Confidence10.
            possibleTokens.Add(new CountryTokenLookup(token.Content, countryTokenLookup.Iso3, countryTokenLookup.Confidence ?? defaultConfidence));
        }

        /// <summary>
        /// Get all matched country token lookup from the given cache by using regular expression matching logic
        /// </summary>
        /// <param name="token">token to match</param>
        /// <param name="countryTokensLookup">reference cache</param>
        /// <returns>possible tokens matched</returns>
        private static IEnumerable<CountryTokenLookup> GetAllPossibleRegexCountryTokenLookup(Token token, List<CountryTokenLookup> countryTokensLookup)
        {
            var possibleTokens = new List<CountryTokenLookup>();

            foreach (var countryTokenLookup in countryTokensLookup)
            {
                AddCountryTokenByRegex(token, possibleTokens, countryTokenLookup, Confidence10);
            }

            return possibleTokens;
        }

        /// <summary>
        /// Verify whether should skip the locality conflict case or not
        /// </summary>
        /// <param name="token">token</param>
        /// <param name="defaultCountry">default country</param>
        /// <returns>should skip or not</returns>
        private bool ShouldSkipLocalityConflict(Token token, string defaultCountry)
        {
            if (string.IsNullOrEmpty(defaultCountry))
            {
                return false;
            }

            // The exclusion lookups are reloaded and filtered for every token. The match is by
            // MatchesValue, not by the upper-cased dictionary key.
            return _configurator.LoadCountrySpottingLookups(LocalityExclusion).Where(e => e.Iso3 == defaultCountry)
                .ToList()
                .Any(x => token.MatchesValue(x.Value));
        }
    }
}
