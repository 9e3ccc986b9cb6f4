/*
 * Moves the spotted country out of the line most likely to hold it and records it as an isolated
 * "Country" token. DoExecute stops early if there is no spotted country or if
 * CountryProbabilityCalculation returns no country line index. Otherwise it tokenizes that line
 * and keeps the tokens that match the country lookups for the spotted ISO3 code. It takes the
 * token with the highest word position and cuts only that token's words from the line. The
 * remaining text is trimmed of word separators and written back, and the token is stored as an
 * isolated token of that line. PostExecute saves the collected log.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using log4net;
using Synonor.Drademex.Standardize.Model;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal class IsolateCountryProcess : ProcessBase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(IsolateCountryProcess));

        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(IsolateCountryProcess), _log);

        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            CountryDetail countrySpotted = workInProgress.CountrySpotted;
            if (countrySpotted == null)
            {
                return workInProgress;
            }

            CountryProbabilityCalculation countrySpotEvaluation =
                new CountryProbabilityCalculation(workInProgress.GetCountryMatrix(), workInProgress, transactionInput);

            int? countryLine = countrySpotEvaluation.GetCountryLineIndex(countrySpotted.Iso3);

            if (!countryLine.HasValue)
            {
                _logHelper.AppendTaskHeader("No country line found");
                return workInProgress;
            }

            Token chosenToken = null;
            // The content is found by matching the line number, not by position in the matrix.
            string countryLineContent = workInProgress.GetLineProbabilityMatrix().Where(x => x.LineNumber == countryLine.Value).Select(e => e.LineContent).FirstOrDefault();

            List<Token> tokens = TokenizeCountryLine(configuration, countrySpotted.Iso3, countryLineContent);

            _logHelper.AppendTaskHeader("Found country line").AppendLine(countryLine.Value.ToString(CultureInfo.InvariantCulture), countryLineContent);

            _logHelper.AppendTaskHeader("Found country tokens");
            foreach (var token in tokens)
            {
                _logHelper.AppendLine(token);
            }

            // With no matching token, the line is left unchanged and chosenToken stays null. That
            // null value is what gets logged below.
            if (tokens.Count != 0)
            {
                // The tokens are sorted by ascending word position, so when the country appears
                // more than once, the later occurrence is taken.
                chosenToken = tokens.LastOrDefault();

                // Only the chosen token's words are removed, by their position in the line, so
                // other occurrences of its text and other words are left intact.
                var countryLineNode = new LineClassificationNode { LineContent = countryLineContent };
                // The start index is WordPosition - 1 and the end index is that start plus Length
                // - 1. Example: a two-word token at word position 3 gives 2 and 3.
                countryLineNode.RemoveContent(chosenToken.WordPosition - 1, chosenToken.WordPosition + chosenToken.Length - 2);
                string newLineContent = TokenizationHelper.TrimWordSeperator(countryLineNode.LineContent);
                workInProgress.SetLineContent(countryLine.Value, newLineContent);

                // The token is renamed to "Country" before it is stored as an isolated token of
                // the country line.
                chosenToken.Name = "Country";

                workInProgress.AddIsolatedTokens(countryLine.Value, chosenToken);
            }

            _logHelper.AppendTaskHeader("Isolated country");
            _logHelper.AppendLine(chosenToken);

            return workInProgress;
        }

        internal override void PostExecute(INonContextResource nonContextResource, Model.IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.SaveLog();
            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }


        /// <summary>
        /// Collects the non-overlapping tokens of the line that match a country lookup value
        /// for the given ISO3 code, ordered by word position.
        /// </summary>
        /// <param name="configuration">Configuration holding the country lookups.</param>
        /// <param name="countrySpotted">ISO3 code of the spotted country.</param>
        /// <param name="lineContent">Content of the country line.</param>
        /// <returns>The matching tokens ordered by word position.</returns>
        private static List<Token> TokenizeCountryLine(Model.IConfiguration configuration, string countrySpotted, string lineContent)
        {
            IEnumerable<Token> allPossibleTokensFromLine = TokenizationHelper.GetAllPossibleTokens(lineContent);

            // Lookups are filtered to the spotted ISO3 code. The query is lazy and is evaluated
            // again for each token that reaches the inner loop.
            IEnumerable<CountryTokenLookup> candidateLookups = configuration.LoadCountrySpottingLookups("Country").Where(e => e.Iso3 == countrySpotted);

            IList<Token> uniqueTokensMatchCountryLookup = new List<Token>();
            foreach (Token tokenFromLine in allPossibleTokensFromLine)
            {
                // A token that overlaps one already kept is skipped. Which of two overlapping
                // candidates survives therefore depends on the order in which GetAllPossibleTokens
                // yields them.
                if (!TokenizationHelper.VerifyTokenOverlapping(tokenFromLine, uniqueTokensMatchCountryLookup))
                {
                    foreach (CountryTokenLookup lookup in candidateLookups)
                    {
                        // One matching lookup value is enough, and the break keeps the token from
                        // being added twice.
                        bool isMatchingCountry = tokenFromLine.MatchesValue(lookup.Value);
                        if (isMatchingCountry)
                        {
                            uniqueTokensMatchCountryLookup.Add(tokenFromLine);
                            break;
                        }
                    }
                }
            }

            // Sorting by word position lets DoExecute take the last element as the rightmost
            // match.
            List<Token> topTokens = (from item in uniqueTokensMatchCountryLookup
                                     orderby item.WordPosition ascending
                                     select item).ToList();

            return topTokens;
        }
    }
}
