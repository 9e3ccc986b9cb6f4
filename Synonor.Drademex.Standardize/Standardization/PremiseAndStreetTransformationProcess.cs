/*
 * Finds the address lines that can hold premise and street data, tokenizes them, rewrites them
 * with configured manipulation rules, and then matches them against configured transformation
 * patterns to fill PremiseAndStreet atomic components. DoExecute runs the steps in order:
 * FindInScopeLines, TokenizeLines, ManipulateLines, then TransformLines. Tokenization has to come
 * first, because each scoped line must hold a "PremiseAndStreet" token list before it can be
 * matched. The instance flag _isManipulated carries the result of ManipulateLines back to
 * DoExecute. TransformLines uses the line numbers that manipulation returns, and tries
 * transformation rules in the order Explicit, Ambiguous, Default; the first rule that matches is
 * the only one applied.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Synonor.Drademex.Standardize.Model;
using Synonor.Drademex.Standardize.Normalization;
using log4net;
using IConfiguration = Synonor.Drademex.Standardize.Model.IConfiguration;

namespace Synonor.Drademex.Standardize.Standardization
{
    /// <summary>
    /// Keeps per-run state in _logHelper and _isManipulated, so one instance holds one log and one
    /// manipulation flag across a run. PreExecute, DoExecute and PostExecute are expected to run in
    /// that order, and PostExecute saves the collected log.
    /// </summary>
    internal class PremiseAndStreetTransformationProcess : ProcessBase
    {
        #region Declarations

        /// <summary>
        /// The same key serves four purposes: it stores and reads each line's transformation
        /// tokens, names the pattern definition, names the line classification, and is passed to
        /// the manipulation call.
        /// </summary>
        internal const string LinePremiseTransformationTokensKey = "PremiseAndStreet";
        private const string Space = " ";
        /// <summary>
        /// Prefix for atomic component names, for example "PremiseAndStreet." + "SubBuilding.Type".
        /// </summary>
        private static readonly string _premiseAndStreetDot = LinePremiseTransformationTokensKey + ".";
        /// <summary>
        /// Built from the static _log field. Static fields are initialized before any instance
        /// exists, so _log is already set when this runs.
        /// </summary>
        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(PremiseAndStreetTransformationProcess),_log);
        /// <summary>
        /// Set only by ManipulateLines and read by DoExecute right after that call. It is reset at
        /// the start of each ManipulateLines call.
        /// </summary>
        private bool _isManipulated;
        private static readonly ILog _log = LogManager.GetLogger(typeof(PremiseAndStreetTransformationProcess));

        #endregion

        #region Base Overrides
        /// <summary>
        /// If no line is in scope, nothing happens: no tokenization, manipulation, events or
        /// transformation.
        /// </summary>
        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            IEnumerable<LineClassificationNode> inScopeLines = FindInScopeLines(workInProgress);
            // Lazy projection over the list of in-scope nodes. It gives the starting line numbers
            // for manipulation.
            IEnumerable<uint> scopedLineNumbers = inScopeLines.Select(e => e.LineNumber);

            if (!inScopeLines.Any())
            {
                _logHelper.AppendLine("No line in scope, rule matching and transformation is not executed");
                return workInProgress;
            }

            // This new tokenization will enrich the line with a new found token (e.g. PremiseContent and AnyWord)
            TokenizeLines(inScopeLines, configuration);
            IEnumerable<Manipulation> resourcedataManipulations = LoadManipulationRules(configuration);
            // Returns the scoped line numbers unchanged when no rule applies. Otherwise it returns
            // the line set produced by the last rule that applied, and that set is what
            // TransformLines later works on.
            IEnumerable<uint> manipulatedLineNumbers =  ManipulateLines(nonContextResource, resourcedataManipulations, transactionInput, workInProgress, scopedLineNumbers);
            if (_isManipulated)
            {
                _logHelper.AppendLineFormat("Scoped line changes after manipulation: {0}", string.Join(",", manipulatedLineNumbers));
                _logHelper.AppendTaskHeader("Lines after manipulation");

                // The matrix array is indexed here directly by line number. This only works if
                // each node's LineNumber equals its position in the array.
                LineClassificationNode[] inScopeLinks = workInProgress.GetLineProbabilityMatrix();
                foreach (var lineNumber in manipulatedLineNumbers)
                {
                    _logHelper.AppendLineFormat(" Line {0}: \"{1}\"",
                           lineNumber.ToString(CultureInfo.InvariantCulture),
                           inScopeLinks[lineNumber].LineContent);
                }
                // Let's execute Token Context Rules here if the line was manipulated earlier
                TokenContextRuleSetProcess tokenContextRuleProcess = new TokenContextRuleSetProcess();
                // Token context rules run only on lines that manipulation changed, so their tokens
                // reflect the rewritten content before matching starts.
                tokenContextRuleProcess.PerformTokenContexRules(configuration, workInProgress, manipulatedLineNumbers, TargetLineStrategyFactory.Default);
            }
            else
            {
                _logHelper.AppendLine("No manipulation performed.");
            }

            // Now we can proceed with the matching and output formatting
            TransformLines(nonContextResource, configuration, transactionInput, workInProgress, manipulatedLineNumbers);
            return workInProgress;
        }

        internal override void PreExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Pre-execution");
            // The full work-in-progress dump is built only when debug logging is on. Otherwise an
            // empty line is written.
            string contentMessage = _log.IsDebugEnabled ? workInProgress.ToString() : string.Empty;
            _logHelper.AppendLine(contentMessage);
            base.PreExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        internal override void PostExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Post-execution");
            string contentMessage = _log.IsDebugEnabled ? workInProgress.ToString() : string.Empty;
            _logHelper.AppendLine(contentMessage);
            // The log is saved before the base post-execution runs, so everything appended during
            // this process is included.
            _logHelper.SaveLog();
            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }
        #endregion

        #region Manipulation

        /// <summary>
        /// Applies every manipulation rule in ExecutionOrder. Each rule that succeeds replaces the
        /// working line set with the lines it matched, so the next rule sees those lines instead of
        /// the original scope. For example, if scope {2,3} is turned into {2,3,4} by one rule, the
        /// next rule is tried against {2,3,4}.
        /// </summary>
        internal IEnumerable<uint> ManipulateLines(INonContextResource nonContextResource, IEnumerable<Manipulation> manipulations, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress, IEnumerable<uint> scopedLineNumbers)
        {
            // Copies the scoped numbers so the caller's sequence is never the one that gets
            // replaced.
            IEnumerable<uint> result = new List<uint>(scopedLineNumbers);
            
                _logHelper.AppendTaskHeader("Match and Manipulate");
                _logHelper.AppendLineFormat("- Total rules: {0}", manipulations.Count());
                // Cleared on every call, so a previous run's value can't leak into the check in
                // DoExecute.
                _isManipulated = false;
                foreach (var manipulation in manipulations)
                {
                    IEnumerable<uint> matchedLines = null;
                    if (workInProgress.TryManipulateLines(LinePremiseTransformationTokensKey, manipulation,
                        result, out matchedLines))
                    {
                        _logHelper.AppendLineFormat("- Applied rule {0}: {1}", manipulation.ExecutionOrder, manipulation.DisplayPattern);
                        // A rule that applies raises each of its configured events, cast from its
                        // stored numbers.
                        foreach (var eventNumber in manipulation.EventNumbers)
                        {
                            Event eventToBeRaised = (Event) eventNumber;
                            AddEvent(eventToBeRaised, nonContextResource, transactionInput, workInProgress);
                            _logHelper.AppendEventNumber(eventToBeRaised);
                        }
                        _isManipulated = true;
                        result = matchedLines;
                    }
                }

                // LinesResequenced is raised once after all rules, however many rules applied.
                if (_isManipulated)
                {
                    //Raise Lines resequenced event as we're manipulating the lines
                    _logHelper.AppendEventNumber(Event.LinesResequenced);
                    AddEvent(Event.LinesResequenced, nonContextResource, transactionInput, workInProgress);
                }
            
            return result;
        }

        /// <summary>
        /// Maps an output key without the "PremiseAndStreet." prefix to the token names whose
        /// events are raised for it. SubBuilding.Type and Building.Type map to building and flat
        /// types, both street types map to building and street types, and POBox.Description maps to
        /// the PO box type. Any other key gives an empty list, so no token events are collected for
        /// it.
        /// </summary>
        private static List<string> GetAtomicComponentResourceMapping(string atomicComponent)
        {
            switch (atomicComponent)
            {
                case "SubBuilding.Type":
                    return new List<string>() { "BuildingType", "FlatType" };
                case "Building.Type":
                    return new List<string>() { "BuildingType", "FlatType" };
                case "MajorStreet.Type":
                    return new List<string>() { "BuildingType", "StreetType" };
                case "MinorStreet.Type":
                    return new List<string>() { "BuildingType", "StreetType" };
                case "POBox.Description":
                    return new List<string>() { "POBoxType" };
                default:
                    return new List<string>();
            }
        }



        private static IEnumerable<Manipulation> LoadManipulationRules(IConfiguration configuration)
        {
            // OrderBy is stable, so rules with the same ExecutionOrder keep the order of the
            // container's values.
            return configuration.PremiseAndStreetManipulationContainer.Manipulations.Values.OrderBy(e => e.ExecutionOrder);
        }

        /// <summary>
        /// Keeps only rules whose MatchLines count equals the number of scoped lines, so a rule
        /// always has one match line per line. For example, with two lines in scope, only two-line
        /// rules are candidates. The result lists Explicit rules first, then Ambiguous, then
        /// Default, each group sorted by ExecutionOrder. Rules of any other TransformType are left
        /// out. Because MatchAndTransform stops at the first match, an Explicit rule always wins
        /// over an Ambiguous or Default rule that would also match.
        /// </summary>
        private static IEnumerable<Transformation> LoadTransformationRules(IConfiguration configuration, int lineCount)
        {
            var filteredTransformationsByLineCount = configuration.PremiseAndStreetTransformationContainer.Transformations.Values.Where(k => k.MatchLines.Count == lineCount).GroupBy(k => k.TransformType);

            List<Transformation> result = new List<Transformation>();

            if (filteredTransformationsByLineCount.Any(g => g.Key == TransformType.Explicit))
            {
                result.AddRange(filteredTransformationsByLineCount.Where(g => g.Key == TransformType.Explicit).First().OrderBy(t => t.ExecutionOrder));
            }
            if (filteredTransformationsByLineCount.Any(g => g.Key == TransformType.Ambiguous))
            {
                result.AddRange(filteredTransformationsByLineCount.Where(g => g.Key == TransformType.Ambiguous).First().OrderBy(t => t.ExecutionOrder));
            }
            if (filteredTransformationsByLineCount.Any(g => g.Key == TransformType.Default))
            {
                result.AddRange(filteredTransformationsByLineCount.Where(g => g.Key == TransformType.Default).First().OrderBy(t => t.ExecutionOrder));
            }

            return result;
        }
        #endregion

        #region Transformation
        /// <summary>
        /// Builds the values for one output atomic component from the regex groups named by the
        /// pattern line's items. It collects matching token events into eventsToRaise, which the
        /// caller raises later.
        /// </summary>
        private static List<TransformationValue> GetTransformationValues(Transformation rule, RegexGroupProcessor regexProcessor, Match matchResult, List<KeyValuePair<LineClassificationNode, IEnumerable<Token>>> listOfTokenizedLines, List<Event> eventsToRaise, LineClassificationNode[] lineNodes, KeyValuePair<string, PatternLine> lineItem, string atomicKey)
        {
            List<TransformationValue> transformationValues = new List<TransformationValue>();
            string validMatch = string.Empty;
            int index = 0;
            // Items are read in pattern order. An item whose group captured nothing is skipped.
            foreach (var item in lineItem.Value.Items)
            {
                var matchString = matchResult.Groups[item.RegexCapturedGroupName].Value;
                if (!string.IsNullOrEmpty(matchString))
                {
                    int matchIndex = matchResult.Groups[item.RegexCapturedGroupName].Index;
                    Token currentToken = regexProcessor.GetToken(matchString, matchIndex);
                    // An item named "ANY" accepts a token of any name. Otherwise the token name
                    // must equal the item name, ignoring case.
                    if (item.Name.Equals("ANY", StringComparison.OrdinalIgnoreCase) || 
                    currentToken.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        uint matchLineNumber = regexProcessor.GetTokenLineNumber(matchString, matchIndex);
                        // Only a line with content is used. If no line has this number and
                        // content, the token is dropped without adding a value.
                        LineClassificationNode lineNode = lineNodes.FirstOrDefault(x => x.LineNumber == matchLineNumber && !string.IsNullOrEmpty(x.LineContent));
                        if (lineNode != null)
                        {
                            string tokenContent = currentToken.Content;
                            // The rule gives the position of the match line this item belongs to,
                            // and that position is used to index listOfTokenizedLines. This
                            // depends on the list order lining up with the rule's match-line
                            // order.
                            int indexMatchedLine = rule.GetMatchLineIndex(item);
                            var tokenizedLineItem = listOfTokenizedLines[indexMatchedLine];

                            List<string> contextName = GetAtomicComponentResourceMapping(lineItem.Key);
                            // Collects the events carried by tokens on that line that have one of
                            // the mapped names and exactly the same content. Tokens whose Event is
                            // None add nothing.
                            IEnumerable<Event> eventNum = tokenizedLineItem.Value.Where(e => contextName.Contains(e.Name) && e.Content.Equals(tokenContent) && !e.Event.Equals(Event.None)).Select(e => e.Event);
                            eventsToRaise.AddRange(eventNum);

                            if (NormalizationHelper.IsNormalizable(atomicKey, currentToken.Name, atomicKey))
                            {
                                // Sets the atomic component only if none is set yet, so the first
                                // component that claims a token keeps it.
                                if (string.IsNullOrEmpty(currentToken.AssignedAtomicComponent))
                                {
                                    currentToken.AssignedAtomicComponent = atomicKey;
                                }
                            }
                            string tokenKey = currentToken.Name;
                            // index only moves from 0 to 1, so the first accepted token starts a
                            // new value and every later token goes through the joining check
                            // below.
                            if (index == 0)
                            {
                                validMatch = tokenContent;
                                transformationValues.Add(new TransformationValue(tokenKey, currentToken.NormalizationProperty, false, atomicKey));
                                index++;
                            }
                            else
                            {
                                // Decides whether this token continues the same word as the
                                // previous tokens. For example, if the line word at position
                                // WordPosition-1 is "12A" and the tokens are "12" then "A", then
                                // "12A" is found in that word, so "A" is added with the joined
                                // flag true. A following "MAIN" gives "12AMAIN", which is not
                                // found, so it is added with the flag false and becomes the new
                                // running text.
                                string concatenatedMatch = validMatch + tokenContent;
                                string[] lineWords = TokenizationHelper.ParseToWords(lineNode.LineContent);

                                // Should the previous word not empty and is not a partial word. (e.g.Previous - "this", this - "isare", combination are also consists of other partials.)
                                if (lineWords[currentToken.WordPosition - 1].IndexOf(concatenatedMatch, StringComparison.OrdinalIgnoreCase) < 0) 
                                {
                                    transformationValues.Add(new TransformationValue(tokenKey, currentToken.NormalizationProperty, false, atomicKey));
                                    validMatch = tokenContent;
                                }
                                else
                                {
                                    validMatch = concatenatedMatch;
                                    transformationValues.Add(new TransformationValue(tokenKey, currentToken.NormalizationProperty, true, atomicKey));
                                }
                            }
                        }
                    }
                }
            }
            return transformationValues;

        }

        #endregion

        #region Tokenization
        private IList<Token> ConstraintTokenization(IConfiguration configuration, IEnumerable<Token> possibleSingleWordTokens,
         IEnumerable<Token> possiblePartialTokens, List<Token> remainderTokens, List<Token> foundTokens,
         List<TokenDefinition> tokenDefinitions, List<Token> tokenizedRemainderTokens)
        {
            // Only partial tokens already found are passed on as context for the constraint step.
            IEnumerable<Token> tokensWithPartial = foundTokens.Where(t => t.IsPartialToken);
            List<Token> constrainRemainderTokens = new List<Token>();
            // Leaves out remainder tokens for which re-tokenization already produced a partial
            // token, so they are not tokenized a second time.
            foreach (Token remainderToken in remainderTokens)
            {
                if (!TokenizationHelper.IsPartialTokenExist(remainderToken, tokenizedRemainderTokens))
                {
                    constrainRemainderTokens.Add(remainderToken);
                }
            }

            IList<Token> result = TokenizationProcessHelper.ConstraintTokenization(possibleSingleWordTokens, possiblePartialTokens, constrainRemainderTokens, tokenDefinitions, configuration, tokensWithPartial);
            LogFoundTokens("~ Constraint Tokenization ~", result);
            return result;
        }

        /// <summary>
        /// For every pattern contributor, tries again on each remainder token that has no partial
        /// token of that contributor among the tokens found so far. All results are collected in
        /// contributor order and then returned.
        /// </summary>
        private List<Token> PerformReTokenization(IConfiguration configuration, ReadOnlyCollection<string> patternContributorsNames, List<Token> remainderTokens, List<Token> patternTokens)
        {
            List<Token> result = new List<Token>();
            foreach (var patternContributorName in patternContributorsNames)
            {
                foreach (var remainderToken in remainderTokens)
                {
                    if (!TokenizationHelper.IsPartialTokenExist(remainderToken, patternContributorName, patternTokens))
                    {
                        TokenDefinition tokenDefinition = configuration.TokenDefinitions.Values.FirstOrDefault(t => t.Name.Equals(patternContributorName));
                        IList<Token> tokensFromReTokenization = TokenizationProcessHelper.ReTokenize(remainderToken, tokenDefinition, configuration);
                        result.AddRange(tokensFromReTokenization);
                    }
                }
            }

            LogFoundTokens("~ Re-Tokenization ~", result);
            return result;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Matches the scoped lines as one combined pattern. If no rule matches, a failure event is
        /// raised and every scoped line is marked Unclassified.
        /// </summary>
        private void TransformLines(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress, IEnumerable<uint> scopedLineNumbers)
        {
            //Get Input in Scope Lines
            var lineProbabilityMatrix = 
                workInProgress.GetLineProbabilityMatrix().Where(e => scopedLineNumbers.Contains(e.LineNumber));
                // Each scoped line is paired with the token list that TokenizeLines stored under
                // the PremiseAndStreet key. A line with no stored list would take part without
                // tokens.
                var tokenizedLines = lineProbabilityMatrix
                    .ToDictionary(line => line, line => line.GetTransformationTokens(LinePremiseTransformationTokensKey));
            // The processor turns the tokenized lines into a single MatchPattern string. It also
            // maps regex group positions back to tokens and line numbers.
            RegexGroupProcessor regexProcessor = new RegexGroupProcessor(tokenizedLines);
            // The number of lines decides which rules are candidates (see
            // LoadTransformationRules).
            IEnumerable<Transformation> ruleTransformations = LoadTransformationRules(configuration, tokenizedLines.Count());

            bool hasFailedTransform = !MatchAndTransform(tokenizedLines, ruleTransformations, regexProcessor, nonContextResource, transactionInput, workInProgress, configuration);

            if (hasFailedTransform)
            {
                _logHelper.AppendLine("Premise and Street Transformation has failed to match any match pattern.");

                string transformationPattern = regexProcessor.MatchPattern;
                List<string> lineContent = new List<string>();
                foreach (var tokenizedLine in tokenizedLines)
                {
                    lineContent.Add(tokenizedLine.Key.LineContent);
                }
                // Line contents are joined with "|" for the event, for example "12 Main St|Unit
                // 4".
                string stringMatched = string.Join("|", lineContent);
                AddEvent(Event.PremiseAndStreetTransformationHasFailed, nonContextResource, transactionInput, workInProgress, TransformationPattern.PremiseAndStreet, TransformType.Uncategorized, transformationPattern, stringMatched);
                _logHelper.AppendEventNumber(Event.PremiseAndStreetTransformationHasFailed);
                foreach (LineClassificationNode lineClassificationNode in tokenizedLines.Keys)
                {
                    SetClassification(workInProgress, lineClassificationNode.LineNumber, "Unclassified");
                }
            }
        }
        /// <summary>
        /// Walks the lines in order and collects the lines not yet classified. It stops at the
        /// first locality-level or Unclassified line, so lines after it are never in scope. For
        /// example, with Name, blank, "12 Main St", Locality, "X", only "12 Main St" is in scope.
        /// </summary>
        private IEnumerable<LineClassificationNode> FindInScopeLines(IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Line scoping");
            var lineProbabilityMatrix = workInProgress.GetLineProbabilityMatrix();
            IList<LineClassificationNode> inScopelines = new List<LineClassificationNode>();
            // Go through every line until we hit a locality, province or unclassified line.
            foreach (LineClassificationNode lineItem in lineProbabilityMatrix)
            {
                // Empty line - exclude from the scope and continue until proper line is found
                if (string.IsNullOrWhiteSpace(lineItem.LineContent))
                {
                    _logHelper.AppendLineFormat(
                        " Line {0} is null, empty or white space, skipping line: \"{1}\"",
                        lineItem.LineNumber.ToString(CultureInfo.InvariantCulture),
                        lineItem.LineContent);
                    continue;
                }
                // if Name is found then we exclude that line and move to the next line
                if (lineItem.Classification == "Name")
                {
                    _logHelper.AppendLineFormat(
                        " Line {0} is not in scope: \"{1}\"",
                        lineItem.LineNumber.ToString(CultureInfo.InvariantCulture),
                        lineItem.LineContent);
                    continue;
                }

                if (lineItem.Classification == "Company" || lineItem.Classification == "Division" || lineItem.Classification == "Position")
                {
                    _logHelper.AppendLineFormat(
                        " Line {0} is not in scope: \"{1}\"",
                        lineItem.LineNumber.ToString(CultureInfo.InvariantCulture),
                        lineItem.LineContent);
                    continue;
                }

                // This check runs before IsClassified, so an already classified locality or
                // province line still ends scoping rather than just being skipped.
                if (lineItem.Classification == "DoubleDependentLocality" ||
                    lineItem.Classification == "DependentLocality" ||
                    lineItem.Classification == "Locality" ||
                    lineItem.Classification == "Province" ||
                    lineItem.Classification == "Unclassified")
                {
                    _logHelper.AppendLineFormat(
                        " Line {0} stopping line scoping task: \"{1}\"",
                        lineItem.LineNumber.ToString(CultureInfo.InvariantCulture),
                        lineItem.LineContent);
                    break;
                }

                // Hit the line already classified
                if (lineItem.IsClassified)
                {
                    _logHelper.AppendLineFormat(
                        " Line {0} is not in scope: \"{1}\"",
                        lineItem.LineNumber.ToString(CultureInfo.InvariantCulture),
                        lineItem.LineContent);
                    continue;
                }

                _logHelper.AppendLineFormat(
                    " Line {0} is in scope: \"{1}\"",
                        lineItem.LineNumber.ToString(CultureInfo.InvariantCulture),
                        lineItem.LineContent);

                inScopelines.Add(lineItem);
            }

            return inScopelines;
        }

        private void TokenizeLines(IEnumerable<LineClassificationNode> inScopeLines, IConfiguration configuration)
        {
            _logHelper.AppendTaskHeader("Additional Tokenization");
            // First throws if no pattern definition or line classification has this name, so both
            // must be configured.
            var patternDefinition = configuration.PatternDefinitionContainer.PatternDefinitions.Values.Where(p => p.Name == LinePremiseTransformationTokensKey).First();
            var allTokenContributorsNames = patternDefinition.PatternContributors;

            var probabilityDefinition = configuration.LineClassifications.Values.Where(l => l.Name == LinePremiseTransformationTokensKey).First();
            var tokenProbContributorsNames = probabilityDefinition.ProbabilityContributors;

            // Each line is tokenized on its own, and its final token path is stored on the node
            // for TransformLines.
            foreach (LineClassificationNode linenodeItem in inScopeLines)
            {
                // Used only in the log header. Convert.ToInt32 throws OverflowException for a uint
                // above int.MaxValue.
                int lineNumber = Convert.ToInt32(linenodeItem.LineNumber, CultureInfo.InvariantCulture);
                _logHelper.AppendTaskHeader(string.Format(CultureInfo.InvariantCulture, "[ Line {0} ]", lineNumber.ToString(CultureInfo.InvariantCulture)));
                IEnumerable<Token> possibleTokens = TokenizationHelper.GetAllPossibleTokens(linenodeItem.LineContent);
                IEnumerable<Token> possibleSingleWordTokens = TokenizationHelper.GetAllSingleWordTokens(linenodeItem.LineContent);
                IEnumerable<Token> possiblePartialTokens = TokenizationHelper.GetAllPossiblePartialTokens(linenodeItem.LineContent);

                // One list per line, shared by every Tokenize call for this line and then handed
                // to re-tokenization and constraint tokenization.
                List<Token> remainderTokens = new List<Token>();

                List<TokenDefinition> listOfTokenDefinitionRecognized = new List<TokenDefinition>();
                List<Token> foundTokens = new List<Token>();
                foreach (var patternContributorName in allTokenContributorsNames)
                {
                    TokenDefinition tokenDefinition = configuration.TokenDefinitions.Values.FirstOrDefault(t => t.Name.Equals(patternContributorName));

                    // Contributors that also count toward line probability reuse the tokens
                    // already found on the line instead of being tokenized again.
                    if (tokenProbContributorsNames.Contains(patternContributorName))
                    {
                        IEnumerable<Token> tokens = linenodeItem.FoundToken.Where(x=> x.Name == patternContributorName);
                        foundTokens.AddRange(tokens);
                    }
                    else
                    {
                        IList<Token> tokens = TokenizationProcessHelper.Tokenize(possibleTokens, possibleSingleWordTokens, possiblePartialTokens, tokenDefinition, configuration, remainderTokens);
                        foundTokens.AddRange(tokens);
                        LogFoundTokens(string.Empty, tokens);
                    }
                    // Each definition is recorded once, even if a contributor name repeats.
                    // FirstOrDefault means the recorded entry can be null when a name has no
                    // definition.
                    if (!listOfTokenDefinitionRecognized.Contains(tokenDefinition))
                    {
                        listOfTokenDefinitionRecognized.Add(tokenDefinition);
                    }
                }

                List<Token> tokensFromReTokenization = PerformReTokenization(configuration, allTokenContributorsNames, remainderTokens, foundTokens);
                foundTokens.AddRange(tokensFromReTokenization);

                IList<Token> tokensFromConstraintTokenization = ConstraintTokenization(configuration, possibleSingleWordTokens, possiblePartialTokens, remainderTokens, foundTokens, listOfTokenDefinitionRecognized, tokensFromReTokenization);
                foundTokens.AddRange(tokensFromConstraintTokenization);

                // Found tokens can overlap. The longest-path selection picks the single token
                // sequence across the line that becomes its transformation tokens.
                List<Token> longest = TokenizationHelper.ModifiedLongestPath(foundTokens, linenodeItem.LineContent);
                linenodeItem.AddTransformationTokens(LinePremiseTransformationTokensKey, longest);
            }
        }

        /// <summary>
        /// Logs the change, then updates the line in the work in progress.
        /// </summary>
        private void SetClassification(IStandardizeWorkInProgress workInProgress, uint lineNumber, string classification)
        {
            _logHelper.AppendLineFormat(" Set Line {0} as {1} classification", lineNumber.ToString(CultureInfo.InvariantCulture), classification);
            workInProgress.SetClassificationForLine(lineNumber, classification);
        }

        /// <summary>
        /// Wraps the values in a ClassifiedLineItem, adds it to the work in progress, and logs the
        /// item's resulting Value.
        /// </summary>
        private void AddAtomicComponent(IStandardizeWorkInProgress workInProgress, string name, IEnumerable<TransformationValue> transformationValues)
        {
            ClassifiedLineItem classifiedLineItem = new ClassifiedLineItem(name, transformationValues);
            workInProgress.AddAtomicComponents(classifiedLineItem);
            _logHelper.AppendLineFormat("  - Set Atomic Component {0}: \"{1}\"", name, classifiedLineItem.Value);
        }

        /// <summary>
        /// Writes nothing unless debug logging is on. An empty header is left out, and the token
        /// list is still written.
        /// </summary>
        private void LogFoundTokens(string header, IList<Token> foundTokens)
        {
            if (_log.IsDebugEnabled)
            {
                if (!string.IsNullOrEmpty(header))
                    _logHelper.AppendLine(header);
                foreach (Token token in foundTokens)
                {
                    _logHelper.AppendLine(" Found token: " + token);
                }
            }
        }

        /// <summary>
        /// Tries the rules in the order given and applies only the first rule that matches, then
        /// returns true. It returns false when no rule matches, and in that case nothing has been
        /// classified or added.
        /// </summary>
        private bool MatchAndTransform(Dictionary<LineClassificationNode, IEnumerable<Token>> tokenizedLines, IEnumerable<Transformation> transformationRules, RegexGroupProcessor regexProcessor, INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress, IConfiguration configuration)
        {
            _logHelper.AppendTaskHeader("Match and Transform");
            foreach (Transformation transformationRule in transformationRules)
            {
                Match matchResult = null;
                if (TryMatch(transformationRule, regexProcessor.MatchPattern, out matchResult))
                {
                    if (_log.IsDebugEnabled)
                    {
                        _logHelper.AppendLine("A transformation rule has successfully matched");
                        _logHelper.AppendLineFormat(" Match Pattern: {0}", transformationRule.MatchPattern);
                        _logHelper.AppendLineFormat(" Description: {0}", transformationRule.Description);
                        _logHelper.AppendLineFormat(" Display Pattern: {0}", transformationRule.DisplayPattern);
                        _logHelper.AppendLineFormat(" Rule Category: {0}", transformationRule.TransformType.ToString());
                        _logHelper.AppendLine();
                    }
                    PerformTransformation(transformationRule, tokenizedLines, regexProcessor, matchResult, workInProgress, nonContextResource, transactionInput, configuration);
                    // The same "|"-joined line contents as in the failure event go with the
                    // transform-type event.
                    string stringMatched = string.Join("|", tokenizedLines.Keys.Select(line => line.LineContent));
                    RaiseEventBaseOnTransformType(nonContextResource, transactionInput, workInProgress, transformationRule, stringMatched);
                    // Rule-specific events are raised after the transform-type event.
                    foreach (uint eventNumber in transformationRule.EventNumbers)
                    {
                        Event eventToBeRaised = (Event)eventNumber;
                        AddEvent(eventToBeRaised, nonContextResource, transactionInput, workInProgress);
                        _logHelper.AppendEventNumber(eventToBeRaised);
                    }                    
                    return true; 
                }
                else
                {
                    if(_log.IsDebugEnabled)
                    {
                        _logHelper.AppendLine("The rule has failed to match");
                        _logHelper.AppendLineFormat(" Match Pattern: {0}", transformationRule.MatchPattern);
                        _logHelper.AppendLineFormat(" Description: {0}", transformationRule.Description);
                        _logHelper.AppendLineFormat(" Display Pattern: {0}", transformationRule.DisplayPattern);
                        _logHelper.AppendLineFormat(" Rule Category: {0}", transformationRule.TransformType.ToString());
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Raises one event that records which category of rule was applied. Uncategorized or any
        /// other type raises no event.
        /// </summary>
        private void RaiseEventBaseOnTransformType(INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress, Transformation transformationRule, string stringMatched)
        {
           switch (transformationRule.TransformType)
            {
                case TransformType.Explicit:
                    AddEvent(Event.ExplicitTransformationRuleAppliedToPremiseAndStreet, nonContextResource, transactionInput, workInProgress, TransformationPattern.PremiseAndStreet, transformationRule.TransformType, transformationRule.DisplayPattern, stringMatched);
                    _logHelper.AppendEventNumber(Event.ExplicitTransformationRuleAppliedToPremiseAndStreet);
                    break;
                case TransformType.Ambiguous:
                    AddEvent(Event.AmbiguousTransformationRuleAppliedToPremiseAndStreet, nonContextResource, transactionInput, workInProgress, TransformationPattern.PremiseAndStreet, transformationRule.TransformType, transformationRule.DisplayPattern, stringMatched);
                    _logHelper.AppendEventNumber(Event.AmbiguousTransformationRuleAppliedToPremiseAndStreet);
                    break;
                case TransformType.Default:
                    AddEvent(Event.DefaultTransformationRuleAppliedToPremiseAndStreet, nonContextResource, transactionInput, workInProgress, TransformationPattern.PremiseAndStreet, transformationRule.TransformType, transformationRule.DisplayPattern, stringMatched);
                    _logHelper.AppendEventNumber(Event.DefaultTransformationRuleAppliedToPremiseAndStreet);
                    break;
                default:
                    break;
            }
        }

        private bool TryMatch(Transformation transformationRule, string linePattern, out Match matchResult)
        {
            // Logged on every attempt, whether or not debug is on, so each rule tried adds a line
            // to the log.
            _logHelper.AppendLineFormat("Best fit pattern used for matching: {0}", linePattern);
            // Match the pattern with transformation match patterns
            var ruleMatchPattern = "^" + transformationRule.MatchPattern + "$";
            matchResult = RegexHelper.Match(linePattern, ruleMatchPattern);
            return matchResult.Success;
        }

        /// <summary>
        /// Classifies the matched lines, then fills atomic components for each output line of the
        /// rule, then raises the token events collected along the way. An event collected more than
        /// once is raised as many times as it was collected.
        /// </summary>
        private void PerformTransformation(Transformation rule, Dictionary<LineClassificationNode, IEnumerable<Token>> tokenizedLines, RegexGroupProcessor regexProcessor, Match matchResult, IStandardizeWorkInProgress workInProgress, INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IConfiguration configuration)
        {
            // The dictionary is turned into a list so that match-line positions can index it.
            var listOfTokenizedLines = tokenizedLines.ToList();
            AssignClassifications(rule, workInProgress, listOfTokenizedLines);
            ReadOnlyCollection<LineSubClassification> allSubClassifications = configuration.LineClassifications[LinePremiseTransformationTokensKey].LineSubClassification;

            List<Event> eventsToRaise = new List<Event>(); 
            LineClassificationNode[] lineNodes = workInProgress.GetLineProbabilityMatrix();

            foreach (Dictionary<string, PatternLine> outputLines in rule.OutputLines)
            {

                // An empty output line adds nothing and leaves its components unfilled.
                if (outputLines.Count >= 1)
                {
                    IList<string> addedAtomicComponents = new List<string>();
                    string outputKey = string.Empty;
                    foreach (var lineItem in outputLines)
                    {
                        // lineItem.Key has the form "SubClassification.Component", for example
                        // "SubBuilding.Type", which gives "PremiseAndStreet.SubBuilding.Type".
                        string atomicKey = _premiseAndStreetDot + lineItem.Key;

                        List<TransformationValue> transformationValues = GetTransformationValues(rule, regexProcessor, matchResult, listOfTokenizedLines, eventsToRaise, lineNodes, lineItem, atomicKey);

                        AddAtomicComponent(workInProgress, atomicKey, transformationValues);

                        // Every key needs a dot: tempKey[1] is read without checking. The
                        // sub-classification comes from the last key in the output line, so all
                        // keys in one output line are expected to share it.
                        string[] tempKey = lineItem.Key.Split('.');
                        outputKey = tempKey[0];
                        addedAtomicComponents.Add(tempKey[1]);
                    }

                    // Components of that sub-classification that the rule didn't produce are added
                    // with no values.
                    AssignRemainingAtomicComponents(workInProgress, allSubClassifications, addedAtomicComponents, outputKey);
                }
            }

            foreach (Event eventToBeRaised in eventsToRaise)
            {
                AddEvent(eventToBeRaised, nonContextResource, transactionInput, workInProgress);
                _logHelper.AppendEventNumber(eventToBeRaised);
            }
        }

        private void AssignRemainingAtomicComponents(IStandardizeWorkInProgress workInProgress,
            ReadOnlyCollection<LineSubClassification> allSubClassifications,
            IList<string> addedAtomicComponents,
            string subClassification)
        {
            // subClassification must name a configured sub-classification. FirstOrDefault returns
            // null otherwise, and AtomicComponents is read from the result without a check.
            var currentSubClassification = allSubClassifications.Where(s => s.Name.Equals(subClassification)).FirstOrDefault();

            // For example, if the sub-classification has Type, Number and Name, and the rule
            // produced only Type, then Number and Name are added empty as
            // "PremiseAndStreet.SubBuilding.Number" and "PremiseAndStreet.SubBuilding.Name".
            foreach (var atomicComponent in currentSubClassification.AtomicComponents)
            {
                if (addedAtomicComponents.Contains(atomicComponent))
                {
                    continue;
                }

                string atomicKey = _premiseAndStreetDot + subClassification + "." + atomicComponent;
                AddAtomicComponent(workInProgress, atomicKey, new TransformationValue[0]);
            }
        }

        /// <summary>
        /// The rule's i-th match line gives the classification for the i-th scoped line.
        /// LoadTransformationRules only keeps rules whose match-line count equals the number of
        /// lines, so i stays in range.
        /// </summary>
        private void AssignClassifications(Transformation rule, IStandardizeWorkInProgress workInProgress, List<KeyValuePair<LineClassificationNode, IEnumerable<Token>>> listOfTokenizedLines)
        {
            var matchingLines = rule.MatchLines;
            for (int i = 0; i < matchingLines.Count; i++)
            {
                // The as-cast gives null for any other PatternLine type, and Classification is
                // read without a check. Match lines are expected to be
                // PremiseAndStreetPatternLine.
                PremiseAndStreetPatternLine premiseAndStreetLine = matchingLines[i] as PremiseAndStreetPatternLine;
                uint lineNumber = listOfTokenizedLines[i].Key.LineNumber;
                if (premiseAndStreetLine.Classification.Equals("Unclassified"))
                {
                    SetClassification(workInProgress, lineNumber, "Unclassified");
                }
                else
                {
                    SetClassification(workInProgress, lineNumber, premiseAndStreetLine.Classification);
                }

            }
        }

        #endregion
    }
}
