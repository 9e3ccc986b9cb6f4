/*
 * Tokenizes every line of the work in progress's line probability matrix in three passes and
 * records the tokens on it. For each line, every token definition named as a probability
 * contributor of a chosen token-recognition classification is run, if the line has a probability
 * for that classification, and any remainder tokens are collected. Those remainders are then
 * retokenized against the definitions used on that line. The remainders that retokenization did
 * not cover go through constraint tokenization. A longest-path selection over the line's found
 * tokens then sets its contributed tokens, and the debug text gathered for all lines is saved in
 * PostExecute.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Synonor.Drademex.Standardize.Model;
using log4net;

// ReSharper disable once CheckNamespace
namespace Synonor.Drademex.Standardize.Standardization
{
    internal class TokenizationProcess : ProcessBase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(TokenizationProcess));

        private const string PostCodeName = "Postcode";
        private const string CountryName = "Country";

        private const char Asterisk = '*';

        /// <summary>
        /// Accumulates log text across all lines of an execution; it is only written out by SaveLog
        /// in PostExecute.
        /// </summary>
        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(TokenizationProcess), _log);

        public TokenizationProcess()
        {
        }

        internal override IStandardizeWorkInProgress DoExecute(
            INonContextResource nonContextResource,
            IConfiguration configuration,
            IStandardizeTransactionInput transactionInput,
            IStandardizeWorkInProgress workInProgress)
        {
            // Both configuration collections must be non-empty; otherwise the error is logged and
            // an InvalidOperationException is thrown before any line is processed.
            if (configuration.TokenDefinitions.Count < 1)
            {
                var message = string.Format(CultureInfo.InvariantCulture,
                    "Token Definitions could not be found in the configuration");
                _log.Error(message);
                throw new InvalidOperationException(message);
            }

            if (configuration.LineClassifications.Count < 1)
            {
                var message = string.Format(CultureInfo.InvariantCulture,
                    "Line Classifications could not be found in the configuration");
                _log.Error(message);
                throw new InvalidOperationException(message);
            }

            // Holds the classifications that are kept, not dropped: token-recognition
            // classifications other than Postcode and Country.
            var excludedClassifications = GetClassificationsToBeTokenized(configuration);

            foreach (var lineNode in workInProgress.GetLineProbabilityMatrix())
            {
                // This index is used for every probability lookup and token write for this line.
                var lineIndex = Convert.ToInt32(lineNode.LineNumber, CultureInfo.InvariantCulture);
                // The three token views are computed once per line and shared by every definition
                // run on it.
                var lineTokenization = TokenizationHelper.GetAllPossibleTokens(lineNode.LineContent);
                var singleWordTokens = TokenizationHelper.GetAllSingleWordTokens(lineNode.LineContent);
                var possiblePartialTokens = TokenizationHelper.GetAllPossiblePartialTokens(lineNode.LineContent);

                _logHelper.AppendLineFormat("Line {0} ~ {1}", lineNode.LineNumber, lineNode.LineContent);
                // Shared by every Tokenize call on this line, then read by the retokenization and
                // constraint passes.
                var remainderTokens = new List<Token>();
                // Definitions in the order they were first run, each listed once; for example,
                // contributors A and B in one group and B and C in another give A, B, C, and this
                // order drives the later passes.
                var propabilityOrder = new List<TokenDefinition>();
                foreach (var pseudoTokenizationRuleGroup in excludedClassifications)
                {
                    // Only a missing (null) probability skips the classification; a probability of
                    // zero still counts, since only HasValue is tested.
                    if (!workInProgress.GetLineClassificationProbability(lineIndex,
                        pseudoTokenizationRuleGroup.Name).HasValue) continue;
                    foreach (var contributorName in pseudoTokenizationRuleGroup.ProbabilityContributors)
                    {
                        // Matching is by exact, case-sensitive name; a contributor that no
                        // definition has that name for is skipped.
                        var tokenDefinition = configuration.TokenDefinitions.Values.FirstOrDefault(t => t.Name.Equals(contributorName));
                        if (tokenDefinition == null)
                        {
                            continue;
                        }

                        var foundTokens = TokenizationProcessHelper.Tokenize(
                            lineTokenization,
                            singleWordTokens,
                            possiblePartialTokens,
                            tokenDefinition,
                            configuration,
                            remainderTokens);

                        workInProgress.AddFoundTokens(lineIndex, foundTokens);
                        LogFoundTokens(string.Empty, foundTokens);

                        if (!propabilityOrder.Contains(tokenDefinition))
                        {
                            propabilityOrder.Add(tokenDefinition);
                        }
                    }
                }

                // Retokenization runs only after every definition has run, so it sees all
                // remainders collected for the line.
                var tokenizedRemainderTokens = PerformReTokenization(configuration, lineNode,
                    propabilityOrder, remainderTokens);

                workInProgress.AddFoundTokens(lineIndex, tokenizedRemainderTokens);

                var constraintTokenization = ConstraintTokenization(configuration, lineNode,
                    singleWordTokens, possiblePartialTokens, remainderTokens, propabilityOrder,
                    tokenizedRemainderTokens);

                workInProgress.AddFoundTokens(lineIndex, constraintTokenization);

                // Every selected token becomes a contributed token; those named Unclassified,
                // compared case-insensitively, are also added as found tokens.
                foreach (var token in TokenizationHelper.ModifiedLongestPath(lineNode.FoundToken, lineNode.LineContent))
                {
                    if (token.Name.Equals("Unclassified", StringComparison.OrdinalIgnoreCase))
                    {
                        lineNode.AddFoundToken(token);
                    }

                    lineNode.AddContributedToken(token);
                }

                _logHelper.AppendLine();
            }

            return workInProgress;
        }

        internal override void PostExecute(
            INonContextResource nonContextResource,
            IConfiguration configuration,
            IStandardizeTransactionInput transactionInput,
            IStandardizeWorkInProgress workInProgress)
        {
            // Writes the accumulated log text before the base post-processing runs.
            _logHelper.SaveLog();
            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        /// <summary>
        /// Drops non-token-recognition classifications and any named Postcode or Country, ignoring
        /// case; the result follows the enumeration order of the configuration's values.
        /// </summary>
        private static List<LineClassification> GetClassificationsToBeTokenized(IConfiguration configuration)
        {
            var result = new List<LineClassification>();
            foreach (var classification in configuration.LineClassifications.Values)
            {
                if (classification.ClassificationType != ClassificationType.TokenRecognition
                    || classification.Name.Equals(PostCodeName, StringComparison.OrdinalIgnoreCase)
                    || classification.Name.Equals(CountryName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                result.Add(classification);
            }

            return result;
        }

        /// <summary>
        /// Tries each remainder against each definition, skipping pairs where IsPartialTokenExist
        /// reports a partial token for that definition name among the line's found tokens; all
        /// results are concatenated, so duplicates across definitions are kept.
        /// </summary>
        private List<Token> PerformReTokenization(
            IConfiguration configuration,
            LineClassificationNode lineNode,
            IEnumerable<TokenDefinition> tokenDefinitions,
            List<Token> remainderTokens)
        {
            var tokenizedRemainderTokens = new List<Token>();
            foreach (var remainderToken in remainderTokens)
            {
                foreach (var tokenDefinition in tokenDefinitions)
                {
                    if (TokenizationHelper.IsPartialTokenExist(remainderToken, tokenDefinition.Name, lineNode.FoundToken))
                    {
                        continue;
                    }

                    var tokenizedResult = TokenizationProcessHelper.ReTokenize(remainderToken, tokenDefinition, configuration);
                    tokenizedRemainderTokens.AddRange(tokenizedResult);
                }
            }

            LogFoundTokens("~ Re-Tokenization ~", tokenizedRemainderTokens);

            return tokenizedRemainderTokens;
        }

        private IList<Token> ConstraintTokenization(
            IConfiguration configuration,
            LineClassificationNode lineNode,
            IEnumerable<Token> singleWordTokens,
            IEnumerable<Token> possiblePartialTokens,
            List<Token> remainderTokens,
            List<TokenDefinition> tokenDefinitions,
            List<Token> tokenizedRemainderTokens)
        {
            // LINQ defers this filter, so it reads the line's found tokens when the helper
            // enumerates it, not at this point.
            var constraintTokens = lineNode.FoundToken.Where(t => t.IsPartialToken);
            var filteredRemainderTokens = new List<Token>();
            foreach (var remainderToken in remainderTokens)
            {
                // A remainder is passed on only if IsPartialTokenExist finds no match for it among
                // the retokenized tokens.
                if (!TokenizationHelper.IsPartialTokenExist(remainderToken, tokenizedRemainderTokens))
                {
                    filteredRemainderTokens.Add(remainderToken);
                }
            }

            var constraintTokenList = TokenizationProcessHelper.ConstraintTokenization(
                singleWordTokens,
                possiblePartialTokens,
                filteredRemainderTokens,
                tokenDefinitions,
                configuration,
                constraintTokens);

            LogFoundTokens("~ Constraint Tokenization ~", constraintTokenList);

            return constraintTokenList;
        }

        private void LogFoundTokens(string header, IList<Token> foundTokens)
        {
            // Found tokens are appended only when debug logging is enabled, while line headers are
            // appended regardless, so the saved log may hold headers alone.
            if (!_log.IsDebugEnabled)
            {
                return;
            }

            // The first pass passes an empty header, so its tokens appear directly under the line
            // header.
            if (!string.IsNullOrEmpty(header))
            {
                _logHelper.AppendLine(header);
            }

            foreach (var token in foundTokens)
            {
                _logHelper.AppendLine($@" Found token: {token}");
            }
        }
    }
}
