/*
 * Finds postcode tokens on address lines as one step of the standardization pipeline. DoExecute
 * looks up the configured line classification named Postcode, and for every line with a Postcode
 * probability it runs each of that classification's contributing token definitions, either by
 * regular expression or by lookup table. Accepted tokens get a probability, name and pattern value
 * and are handed to the work in progress. Debug notes gather in a ProcessLogHelper and are written
 * out once, in PostExecute, after the pass ends.
 */
using System.Globalization;
using Synonor.Drademex.Standardize.Model;
using log4net;

namespace Synonor.Drademex.Standardize.Standardization
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class PostcodeTokenizationProcess : ProcessBase
    {
        private const string PostcodeClassificationName = "Postcode";

        private static readonly ILog _log = LogManager.GetLogger(typeof(PostcodeTokenizationProcess));

        /// <summary>
        /// One buffer per instance, sharing the class-wide logger; it only collects text when debug
        /// logging is enabled.
        /// </summary>
        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(PostcodeTokenizationProcess), _log);

        public PostcodeTokenizationProcess() : base()
        {
        }

        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, Model.IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            // Fails the whole step with InvalidOperationException rather than running without any
            // postcode contributors.
            if (!configuration.LineClassifications.Values.Any(c => c.Name == PostcodeClassificationName))
            {
                var error = string.Format(CultureInfo.InvariantCulture, "{0} Line Classification could not be found in the configuration", PostcodeClassificationName);
                _log.Error(error);
                throw new InvalidOperationException(error);
            }

            // If several classifications share the name, only the first one's contributors are
            // used.
            var postcodeClassificationContributors = configuration.LineClassifications.Values.Where(c => c.Name == PostcodeClassificationName).First().ProbabilityContributors;
            foreach (var lineNode in workInProgress.GetLineProbabilityMatrix())
            {
                var postcodeProbability = workInProgress.GetLineClassificationProbability(
                    Convert.ToInt32(lineNode.LineNumber, CultureInfo.InvariantCulture), 
                    PostcodeClassificationName);
                
                // Lines with no Postcode probability are skipped entirely; any value, zero
                // included, lets tokenization run.
                if (!postcodeProbability.HasValue)
                {
                    continue;
                }

                foreach (var contributor in postcodeClassificationContributors)
                {
                    // First throws InvalidOperationException when no token definition carries the
                    // contributor's name; identification types other than Lookup and Regex fall
                    // through the switch and add nothing.
                    var tokenDefinition = configuration.TokenDefinitions.Values.Where(t => t.Name == contributor).First();
                    switch (tokenDefinition.IdentificationType)
                    {
                        case IdentificationType.Lookup:
                            this.DoLookupTokenization(lineNode, workInProgress, tokenDefinition, configuration);
                            break;
                        case IdentificationType.Regex:
                            this.DoRegexTokenization(lineNode, workInProgress, tokenDefinition);
                            break;
                    }
                }
            }

            return workInProgress;
        }

        internal override void PostExecute(INonContextResource nonContextResource, Model.IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            // Flushes the buffered debug text as one log entry before the base hook runs.
            this._logHelper.SaveLog();
            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        private void DoRegexTokenization(LineClassificationNode lineNode, IStandardizeWorkInProgress workInProgress, TokenDefinition tokenDefinition)
        {
            // Candidates are taken in the order GetAllPossibleTokens yields them, and an accepted
            // one blocks later candidates that overlap it, so that order decides which of two
            // competing spans wins.
            var allPossibleTokens = TokenizationHelper.GetAllPossibleTokens(lineNode.LineContent);

            var tokensChecked = new List<Token>();
            foreach (var possibleToken in allPossibleTokens)
            {
                if (TokenizationHelper.VerifyTokenOverlapping(possibleToken, tokensChecked))
                {
                    continue;
                }

                var lineNumber = Convert.ToInt32(lineNode.LineNumber, CultureInfo.InvariantCulture);
                if (!possibleToken.MatchesRegex(tokenDefinition.RegexPattern))
                {
                    continue;
                }

                // A matching token with no default confidence is only noted in the log and is not
                // added to tokensChecked, so it does not block overlapping candidates.
                if (!tokenDefinition.ConfidenceDefault.HasValue)
                {
                    this._logHelper.AppendLineFormat(
                        "Found regex token with no default confidence. Check token definition for {0}.",
                        tokenDefinition.Name);
                }
                else
                {
                    tokensChecked.Add(possibleToken);
                    possibleToken.Probability = tokenDefinition.ConfidenceDefault.Value;
                    possibleToken.Name = tokenDefinition.Name;
                    possibleToken.PatternValue = tokenDefinition.PatternValue;
                    workInProgress.AddFoundToken(possibleToken, lineNumber);
                    // When debug is off, AppendLine returns at once, so the empty string is never
                    // written.
                    this._logHelper.AppendLine(_log.IsDebugEnabled ? "Found token: " + possibleToken : string.Empty);
                }                
            }
        }

        private void DoLookupTokenization(LineClassificationNode lineNode, IStandardizeWorkInProgress workInProgress, TokenDefinition tokenDefinition, Model.IConfiguration configuration)
        {
            var allPossibleTokens = TokenizationHelper.GetAllPossibleTokens(lineNode.LineContent);
            // Lookups are loaded again for every line that reaches this method.
            var tokenLookupResources = configuration.LoadTokenLookups(tokenDefinition.Name);

            var tokensChecked = new List<Token>();
            foreach (var possibleToken in allPossibleTokens)
            {
                if (TokenizationHelper.VerifyTokenOverlapping(possibleToken, tokensChecked))
                {
                    continue;
                }

                var lineNumber = Convert.ToInt32(lineNode.LineNumber, CultureInfo.InvariantCulture);
                // Only the first match of type Normal counts; a candidate whose matches are all of
                // other types is skipped like one with no match.
                var tokenLookup = tokenLookupResources.GetResourceWithValue(possibleToken.MatchContent).FirstOrDefault(x => x.Type.Equals(TokenType.Normal));
                if (tokenLookup == null)
                {
                    continue;
                }

                tokensChecked.Add(possibleToken);
                // The probability comes from the lookup entry's own confidence, not from the token
                // definition.
                possibleToken.Probability = tokenLookup.Confidence.Value;
                possibleToken.Name = tokenDefinition.Name;
                possibleToken.PatternValue = tokenDefinition.PatternValue;
                workInProgress.AddFoundToken(possibleToken, lineNumber);

                if (_log.IsDebugEnabled)
                {
                    this._logHelper.AppendLine("Found token", possibleToken);
                }
            }
        }
    }
}
