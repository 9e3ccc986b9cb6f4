/*
 * Picks out the leading unclassified, non-blank lines that score best as Name and breaks each one
 * into tokens. It then applies the configured name manipulation rules, followed by the first name
 * transformation rule that matches each line, and records the resulting atomic components.
 * DoExecute runs these steps in order: FindInScopeLines, then TokenizeLines, which stores tokens
 * on each line under the Name key, then ManipulateLines, which may renumber lines and sets
 * _isManipulated. If manipulation happened, token context rules are rerun, and finally
 * PerformTransform reads the stored tokens back. Log text builds up in _logHelper across all of
 * these calls and is written out only by PostExecute, so PostExecute must run after DoExecute.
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

namespace Synonor.Drademex.Standardize.Standardization
{
    internal class NameTransformationProcess : ProcessBase
    {
        #region Private fields and constants

        /// <summary>
        /// Shared by every instance; its IsDebugEnabled flag decides whether the work-in-progress
        /// dumps and per-token listings are written.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(NameTransformationProcess));

        /// <summary>
        /// Set by ManipulateLines and read by DoExecute right after the call; it is reset to false
        /// at the start of each ManipulateLines run, so it only reflects the latest run.
        /// </summary>
        private bool _isManipulated;

        /// <summary>
        /// Buffers all task headers, lines and event numbers until SaveLog is called in
        /// PostExecute.
        /// </summary>
        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(NameTransformationProcess), _log);

        #endregion

        #region Construction

        public NameTransformationProcess()
        {
        }

        #endregion

        #region Internal properties
        /// <summary>
        /// TokenizeLines stores tokens under this key and PerformTransform reads them back with it,
        /// so both must use the same value.
        /// </summary>
        internal const string NameTransformationTokensKey = "Name";
        #endregion

        #region Constants
        /// <summary>
        /// Used to look up the Name pattern definition and line classification, to read the Name
        /// probability, as the manipulation classification, and as the classification set on
        /// transformed lines.
        /// </summary>
        private const string NameClassification = "Name";

        #endregion

        #region Internal methods
        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            // Only the leading run of suitable lines is returned; scoping stops at the first line
            // that does not score best as Name.
            IEnumerable<LineClassificationNode> inScopeLines = FindInScopeLines(configuration, workInProgress);

            // With nothing in scope, tokenization, manipulation and transformation are all
            // skipped, and every line keeps its current classification.
            if (!inScopeLines.Any())
            {
                _logHelper.AppendLine("No line in scope, rule matching and transformation is not executed");
                return workInProgress;
            }

            // Must run before PerformTransform, because PerformTransform reads these tokens back
            // through GetTransformationTokens.
            TokenizeLines(inScopeLines, configuration);

            // perform manipulation
            IEnumerable<uint> scopedLineNumbersAfterManipulation = ManipulateLines(
                    configuration,
                    nonContextResource,
                    transactionInput,
                    workInProgress,
                    inScopeLines.Select(line => line.LineNumber));

            // The flag was set during the ManipulateLines call just above; when it is true, the
            // returned line numbers may differ from the original scoped ones.
            if (_isManipulated)
            {
                _logHelper.AppendLineFormat("Scoped line changes after manipulation: {0}", string.Join(",", scopedLineNumbersAfterManipulation));
                _logHelper.AppendTaskHeader("Lines after manipulation");
                foreach (uint lineNumber in scopedLineNumbersAfterManipulation)
                {
                    // Indexes the matrix by line number, so this relies on a line's position in
                    // the matrix being equal to its LineNumber.
                    _logHelper.AppendLineFormat(" Line {0}: \"{1}\"", lineNumber.ToString(CultureInfo.InvariantCulture), workInProgress.GetLineProbabilityMatrix()[(int)lineNumber].LineContent);
                }

                // reperform the token context rules for the manipulated lines.
                TokenContextRuleSetProcess process = new TokenContextRuleSetProcess();

                // Context rules are rerun only on the lines left after manipulation, so that their
                // token context reflects the changed content.
                process.PerformTokenContexRules(configuration, workInProgress, scopedLineNumbersAfterManipulation, TargetLineStrategyFactory.Default);
            }
            else
            {
                _logHelper.AppendLine("No manipulation performed.");
            }

            // Transformation runs whether or not manipulation happened, always using the line
            // numbers that ManipulateLines returned.
            PerformTransform(nonContextResource, configuration, transactionInput, workInProgress, scopedLineNumbersAfterManipulation);

            return workInProgress;
        }

        internal override void PreExecute(
            INonContextResource nonContextResource,
            IConfiguration configuration,
            IStandardizeTransactionInput transactionInput,
            IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Pre-execution");
            // At lower log levels an empty line is appended in place of the work-in-progress dump.
            _logHelper.AppendLine(_log.IsDebugEnabled ? workInProgress.ToString() : string.Empty);
            base.PreExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        internal override void PostExecute(
            INonContextResource nonContextResource,
            IConfiguration configuration,
            IStandardizeTransactionInput transactionInput,
            IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Post-execution");
            _logHelper.AppendLine(_log.IsDebugEnabled ? workInProgress.ToString() : string.Empty);
            // Writes out everything buffered by the earlier steps before the base post-execution
            // runs.
            _logHelper.SaveLog();
            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        /// <summary>
        /// Applies each manipulation rule in ExecutionOrder to the current set of scoped lines,
        /// raises the events configured on each rule that applies, and returns the line numbers
        /// that remain in scope afterwards.
        /// </summary>
        internal IEnumerable<uint> ManipulateLines(IConfiguration configuration, INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress, IEnumerable<uint> scopedLineNumbers)
        {
            IEnumerable<Model.Manipulation> manipulationRules = LoadManipulationRules(configuration);
            // Copied into a new list so that, when no rule applies, the caller gets back the same
            // numbers it passed in.
            IEnumerable<uint> impactedLineNumbers = new List<uint>(scopedLineNumbers);

            _logHelper.AppendTaskHeader("Match and Manipulate");
            // Count() enumerates the deferred, ordered query once here, and the foreach below
            // enumerates it again.
            _logHelper.AppendLineFormat("- Total rules: {0}", manipulationRules.Count());
            _isManipulated = false;
            foreach (Model.Manipulation rule in manipulationRules)
            {
                IEnumerable<uint> newLineNumbers;
                // Each rule that succeeds replaces the line set handed to the next rule, so rules
                // chain; for example, if rule 1 turns lines {2,3} into {2}, rule 2 only sees {2}.
                // A rule that fails leaves the set unchanged.
                if (workInProgress.TryManipulateLines(NameClassification, rule, impactedLineNumbers, out newLineNumbers))
                {
                    _logHelper.AppendLineFormat("- Applied rule {0}: {1}", rule.ExecutionOrder, rule.DisplayPattern);
                    // Event numbers are stored on the rule as uint and cast to the Event enum.
                    foreach (uint eventNumbers in rule.EventNumbers)
                    {
                        Event eventDetails = (Event)eventNumbers;
                        AddEvent(eventDetails, nonContextResource, transactionInput, workInProgress);
                        _logHelper.AppendEventNumber(eventDetails);
                    }

                    _isManipulated = true;
                    impactedLineNumbers = newLineNumbers;
                }
            }

            // One LinesResequenced event is raised however many rules applied.
            if (_isManipulated)
            {
                _logHelper.AppendEventNumber(Event.LinesResequenced);
                AddEvent(Event.LinesResequenced, nonContextResource, transactionInput, workInProgress);
            }

            return impactedLineNumbers;
        }
        #endregion Internal methods

        #region Private Methods
        /// <summary>
        /// Maps an output pattern key to the token name used to find events raised during
        /// tokenization; Forenames maps to Forename, and any key not listed maps to empty, which
        /// skips event raising for that key.
        /// </summary>
        private static string GetAtomicComponentResourceMapping(string atomicComponent)
        {
            switch (atomicComponent)
            {
                case "Title":
                case "SurnamePrefix":
                case "Surname":
                case "SurnameSuffix":
                case "Honorifics":
                    return atomicComponent;
                case "Forenames":
                    return "Forename";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns a deferred query, so the ordering is re-run every time the result is enumerated.
        /// </summary>
        private static IEnumerable<Model.Manipulation> LoadManipulationRules(IConfiguration configuration)
        {
            // load all manipulation rules as per priority.
            return configuration.NameManipulationContainer.Manipulations.Values.OrderBy(e => e.ExecutionOrder);
        }

        /// <summary>
        /// Builds the rule list as all Explicit rules, then all Ambiguous rules, then all Default
        /// rules, each group sorted by ExecutionOrder. Rules with any other TransformType are left
        /// out. For example, Explicit orders {5,1} and Default {2} produce the list 1, 5, 2.
        /// </summary>
        private static List<Model.Transformation> LoadNameTransformationRules(IConfiguration configuration)
        {
            IEnumerable<IGrouping<TransformType, Model.Transformation>> transformations = configuration.NameTransformationContainer.Transformations.Values.GroupBy(k => k.TransformType);

            List<Model.Transformation> loadedTransformations = new List<Model.Transformation>();

            if (transformations.Any(g => g.Key == TransformType.Explicit))
            {
                loadedTransformations.AddRange(transformations.Where(g => g.Key == TransformType.Explicit).First().OrderBy(t => t.ExecutionOrder));
            }

            if (transformations.Any(g => g.Key == TransformType.Ambiguous))
            {
                loadedTransformations.AddRange(transformations.Where(g => g.Key == TransformType.Ambiguous).First().OrderBy(t => t.ExecutionOrder));
            }

            if (transformations.Any(g => g.Key == TransformType.Default))
            {
                loadedTransformations.AddRange(transformations.Where(g => g.Key == TransformType.Default).First().OrderBy(t => t.ExecutionOrder));
            }

            return loadedTransformations;
        }

        /// <summary>
        /// A token gets the component only when the key is normalizable for that token type and the
        /// token has no component yet, so the first output line to claim a token keeps it.
        /// </summary>
        private static bool ShouldAssignAtomicComponent(string atomicKey, string tokenType, string assignedAtomicComponent)
        {
            return NormalizationHelper.IsNormalizable(atomicKey, tokenType, atomicKey) && string.IsNullOrEmpty(assignedAtomicComponent);
        }

        /// <summary>
        /// Passes on to constraint tokenization only the remainder tokens that re-tokenization did
        /// not already cover, together with the partial tokens found so far.
        /// </summary>
        private IList<Token> ConstraintTokenization(IConfiguration configuration, IEnumerable<Token> possibleSingleWordTokens, IEnumerable<Token> possiblePartialTokens, List<Token> remainderTokens, List<Token> foundTokens, List<TokenDefinition> tokenDefinitions, List<Token> tokenizedRemainderTokens)
        {
            IEnumerable<Token> partialFoundTokens = foundTokens.Where(t => t.IsPartialToken);
            List<Token> validRemainderTokens = new List<Token>();

            // only tokenize tokens ** not tokenized by re-tokenization ** 
            foreach (Token remainderToken in remainderTokens)
            {
                // A remainder token is skipped when a partial token matching it already exists
                // among the re-tokenized results.
                if (!TokenizationHelper.IsPartialTokenExist(remainderToken, tokenizedRemainderTokens))
                {
                    validRemainderTokens.Add(remainderToken);
                }
            }

            IList<Token> constraintTokenizationResult = TokenizationProcessHelper.ConstraintTokenization(possibleSingleWordTokens, possiblePartialTokens, validRemainderTokens, tokenDefinitions, configuration, partialFoundTokens);
            LogFoundTokens("~ Constraint Tokenization ~", constraintTokenizationResult);

            return constraintTokenizationResult;
        }

        /// <summary>
        /// For every pattern contributor, re-tokenizes each remainder token that the tokenization
        /// results do not already hold as a partial token for that contributor, and returns all the
        /// new tokens.
        /// </summary>
        private List<Token> PerformReTokenization(
            IConfiguration configuration,
            ReadOnlyCollection<string> patternContributorsNames,
            List<Token> remainderTokens,
            List<Token> patternTokens)
        {
            List<Token> reTokenizedTokens = new List<Token>();

            foreach (string patternContributorName in patternContributorsNames)
            {
                foreach (Token remainderToken in remainderTokens)
                {
                    if (!TokenizationHelper.IsPartialTokenExist(remainderToken, patternContributorName, patternTokens))
                    {
                        // FirstOrDefault yields null when no token definition has this exact,
                        // case-sensitive name.
                        TokenDefinition tokenDefinition = configuration.TokenDefinitions.Values.FirstOrDefault(t => t.Name.Equals(patternContributorName));
                        IList<Token> reTokenizationResult = TokenizationProcessHelper.ReTokenize(remainderToken, tokenDefinition, configuration);
                        reTokenizedTokens.AddRange(reTokenizationResult);
                    }
                }
            }

            LogFoundTokens("~ Re-Tokenization ~", reTokenizedTokens);

            return reTokenizedTokens;
        }

        private void PerformTransform(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress, IEnumerable<uint> scopedLineNumbersAfterManipulation)
        {
            _logHelper.AppendTaskHeader("Match and Transform");
            // Keys are the line nodes themselves, and each line's stored Name tokens are copied
            // into a list.
            Dictionary<LineClassificationNode, List<Token>> inScopeLinesTokens = workInProgress.GetLineProbabilityMatrix()
                                                                                        .Where(e => scopedLineNumbersAfterManipulation.Contains(e.LineNumber))
                                                                                        .ToDictionary(line => line, line => line.GetTransformationTokens(NameTransformationTokensKey).ToList());
            List<Model.Transformation> transformationRules = LoadNameTransformationRules(configuration);

            foreach (KeyValuePair<LineClassificationNode, List<Token>> inScopeLine in inScopeLinesTokens)
            {
                _logHelper.AppendTaskHeader(string.Format(CultureInfo.InvariantCulture, "[ Performing rule matching on Line {0} ]", inScopeLine.Key.LineNumber));
                bool isRuleApplied = false;
                // Builds the pattern string that represents the line's tokens; transformation
                // rules are matched against this string, not against the raw text.
                RegexGroupProcessor regexProcessor = new RegexGroupProcessor(inScopeLine.Key, inScopeLine.Value);
                string linePattern = regexProcessor.MatchPattern;

                foreach (Model.Transformation transformationRule in transformationRules)
                {
                    Match matchResult = null;
                    // A fresh match is tried for each rule, and isRuleApplied holds the result of
                    // the last rule tried.
                    isRuleApplied = TryMatch(transformationRule, linePattern, out matchResult);

                    if (isRuleApplied)
                    {
                        _logHelper.AppendLine("A transformation rule has successfully matched");
                        _logHelper.AppendLineFormat(" Match Pattern: {0}", transformationRule.MatchPattern);
                        _logHelper.AppendLineFormat(" Display Pattern: {0}", transformationRule.DisplayPattern);
                        _logHelper.AppendLineFormat(" Rule Category: {0}", transformationRule.TransformType.ToString());

                        PerformTransformationUsingRule(nonContextResource, transactionInput, workInProgress, transformationRule, regexProcessor, matchResult, inScopeLine.Value);
                        RaiseEventBaseOnTransformType(nonContextResource, transactionInput, workInProgress, transformationRule, inScopeLine.Key.LineContent);

                        foreach (uint eventNumbers in transformationRule.EventNumbers)
                        {
                            Event eventDetails = (Event)eventNumbers;
                            AddEvent(eventDetails, nonContextResource, transactionInput, workInProgress);
                            _logHelper.AppendEventNumber(eventDetails);
                        }

                        workInProgress.SetClassificationForLine(inScopeLine.Key.LineNumber, NameClassification);
                        _logHelper.AppendLineFormat("Setting Line {0} as Name classification", inScopeLine.Key.LineNumber);

                        // Stops at the first matching rule, so the Explicit, Ambiguous, Default
                        // order from LoadNameTransformationRules decides precedence.
                        break;
                    }

                    // Logged once for each rule that is tried and fails before a match is found.
                    _logHelper.AppendLine("The rule has failed to match");
                    _logHelper.AppendLineFormat(" Match Pattern: {0}", transformationRule.MatchPattern);
                    _logHelper.AppendLineFormat(" Display Pattern: {0}", transformationRule.DisplayPattern);
                    _logHelper.AppendLineFormat(" Rule Category: {0}", transformationRule.TransformType.ToString());
                }

                // Fallback for a line where no rule matched: the Name probability decides whether
                // the line is still classified as Name.
                if (!isRuleApplied)
                {
                    int lineNumber = Convert.ToInt32(inScopeLine.Key.LineNumber, CultureInfo.InvariantCulture);
                    LineProbabilityCalculation lineMatrixCalculation = new LineProbabilityCalculation(workInProgress, configuration);
                    int? lineProbability = lineMatrixCalculation.GetLineProbability(lineNumber, NameClassification);
                    // A probability of 31 or more classifies the line as Name and raises the
                    // failure event; 30, any lower value, or no value leaves the line
                    // unclassified.
                    if (lineProbability.HasValue && lineProbability.Value > 30)
                    {
                        _logHelper.AppendLine("No rules matched, performing default transformation");

                        // The line's token pattern and raw content are attached to the event.
                        AddEvent(Event.NameTransformationHasFailed, nonContextResource, transactionInput, workInProgress, TransformationPattern.Name, TransformType.Uncategorized, linePattern, inScopeLine.Key.LineContent);
                        _logHelper.AppendEventNumber(Event.NameTransformationHasFailed);

                        workInProgress.SetClassificationForLine(inScopeLine.Key.LineNumber, NameClassification);
                        _logHelper.AppendLineFormat("Setting Line {0} as Name classification", inScopeLine.Key.LineNumber);
                    }
                    else
                    {
                        _logHelper.AppendTaskHeader("No rules matched, and the probability < 30");
                        _logHelper.AppendLineFormat("Line {0} remain without classification", inScopeLine.Key.LineNumber);
                    }
                }
            }
        }

        /// <summary>
        /// For each output line of the matched rule, collects the tokens captured by each named
        /// regex group into one atomic component, for example "Name.Surname", and records whether
        /// each token joins onto the previous one inside the same word.
        /// </summary>
        private void PerformTransformationUsingRule(
            INonContextResource nonContextResource,
            IStandardizeTransactionInput transactionInput,
            IStandardizeWorkInProgress workInProgress,
            Model.Transformation rule,
            RegexGroupProcessor regexProcessor,
            Match matchResult,
            List<Token> foundTokens)
        {
            string atomicComponent = string.Empty;
            LineClassificationNode[] workingLineClassificationMatrix = workInProgress.GetLineProbabilityMatrix();

            foreach (Dictionary<string, PatternLine> outputLine in rule.OutputLines)
            {
                foreach (KeyValuePair<string, PatternLine> patternLine in outputLine)
                {
                    List<TransformationValue> transformationValues = new List<TransformationValue>();
                    string aggregateContent = string.Empty;
                    int count = 0;

                    // The component key is "Name." followed by the pattern line key, for example
                    // Surname becomes "Name.Surname".
                    atomicComponent = string.Concat("Name.", patternLine.Key);

                    foreach (PatternToken outputPattern in patternLine.Value.Items)
                    {
                        // An empty capture means the group did not take part in the match or
                        // matched nothing, so no token is taken from it.
                        string regexOutputCapture = matchResult.Groups[outputPattern.RegexCapturedGroupName].Value;

                        if (!string.IsNullOrEmpty(regexOutputCapture))
                        {
                            int position = matchResult.Groups[outputPattern.RegexCapturedGroupName].Index;
                            Token matchToken = regexProcessor.GetToken(regexOutputCapture, position);

                            // An output pattern named ANY accepts a token with any name; otherwise
                            // the token name must match, ignoring case.
                            if (outputPattern.Name.Equals("ANY", StringComparison.OrdinalIgnoreCase) || matchToken.Name.Equals(outputPattern.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                uint matchLineNumber = regexProcessor.GetTokenLineNumber(regexOutputCapture, position);
                                // A token whose line cannot be found, or whose line content is
                                // empty, adds nothing to the component.
                                LineClassificationNode matchedLine = workingLineClassificationMatrix.FirstOrDefault(x => x.LineNumber == matchLineNumber && !string.IsNullOrEmpty(x.LineContent));

                                if (matchedLine != null)
                                {
                                    string contextName = GetAtomicComponentResourceMapping(patternLine.Key);

                                    // Events are raised only for components that
                                    // GetAtomicComponentResourceMapping maps to a token name; they
                                    // come from found tokens with the same name and content whose
                                    // Event is not None.
                                    if (!string.IsNullOrWhiteSpace(contextName))
                                    {
                                        // raise events from manual tokenization
                                        var events = foundTokens.Where(t => t.Name.Equals(contextName, StringComparison.OrdinalIgnoreCase) && t.Content.Equals(matchToken.Content, StringComparison.OrdinalIgnoreCase) ? !t.Event.Equals(Event.None) : false);

                                        foreach (Token token in events)
                                        {
                                            AddEvent(token.Event, nonContextResource, transactionInput, workInProgress);
                                            _logHelper.AppendEventNumber(token.Event);
                                        }
                                    }

                                    if (ShouldAssignAtomicComponent(atomicComponent, matchToken.Name, matchToken.AssignedAtomicComponent))
                                    {
                                        matchToken.AssignedAtomicComponent = atomicComponent;
                                    }

                                    // ****Begin aggregate the token values****
                                    string tokenContent = matchToken.Content;
                                    string tokenName = matchToken.Name;

                                    // The first captured token starts a new value. Each later
                                    // token is flagged as joined when the combined content fits
                                    // inside the word at that token's position. For example, "Mc"
                                    // then "Donald" within the word "McDonald" gives joined=true,
                                    // while "John" then "Smith" in separate words gives a new
                                    // value with joined=false.
                                    if (count == 0)
                                    {
                                        aggregateContent = tokenContent;
                                        transformationValues.Add(new TransformationValue(tokenName, matchToken.NormalizationProperty, false, atomicComponent));
                                        count++;
                                    }
                                    else
                                    {
                                        string aggregatedTokenContent = aggregateContent + tokenContent;

                                        string[] words = TokenizationHelper.ParseToWords(matchedLine.LineContent);
                                        // WordPosition counts words from 1, so it is shifted to a
                                        // zero-based index into the parsed words.
                                        int zeroBaseLocation = matchToken.WordPosition - 1;
                                        var inner = words[zeroBaseLocation];

                                        if (inner.IndexOf(aggregatedTokenContent, StringComparison.OrdinalIgnoreCase) < 0)
                                        {
                                            transformationValues.Add(new TransformationValue(tokenName, matchToken.NormalizationProperty, false, atomicComponent));
                                            aggregateContent = tokenContent;
                                        }
                                        else
                                        {
                                            aggregateContent = aggregatedTokenContent;
                                            transformationValues.Add(new TransformationValue(tokenName, matchToken.NormalizationProperty, true, atomicComponent));
                                        }
                                    }

                                    // ****End aggregate the token values****
                                }
                            }
                        }
                    }

                    // The component is added even if no capture produced a value, in which case
                    // transformationValues is empty.
                    ClassifiedLineItem lineItem = new ClassifiedLineItem(atomicComponent, transformationValues);
                    workInProgress.AddAtomicComponents(lineItem);
                    _logHelper.AppendLineFormat(" - Setting Atomic Component: '{0}' with value: '{1}'", atomicComponent, lineItem.Value);
                }
            }
        }

        /// <summary>
        /// Walks the matrix in order. Classified and blank lines are skipped, but the walk stops
        /// entirely at the first line that is not in scope as Name. For example, with lines Name,
        /// blank, Address, Name, only the first line is returned.
        /// </summary>
        private IEnumerable<LineClassificationNode> FindInScopeLines(IConfiguration configuration, IStandardizeWorkInProgress workInProgress)
        {
            IList<LineClassificationNode> inScopeLines = new List<LineClassificationNode>();

            _logHelper.AppendTaskHeader("Line Scoping");
            foreach (LineClassificationNode line in workInProgress.GetLineProbabilityMatrix())
            {
                if (line.IsClassified)
                {
                    _logHelper.AppendLineFormat(" Line {0} not in scope: \"{1}\"", line.LineNumber.ToString(CultureInfo.InvariantCulture), line.LineContent);
                    continue;
                }

                if (string.IsNullOrWhiteSpace(line.LineContent))
                {
                    _logHelper.AppendLineFormat(" Line {0} not in scope: \"{1}\"", line.LineNumber.ToString(CultureInfo.InvariantCulture), line.LineContent);
                    continue;
                }

                // mark if it is a name 
                int lineNumber = Convert.ToInt32(line.LineNumber, CultureInfo.InvariantCulture);
                if (!IsNamePatternLineInScope(lineNumber, configuration, workInProgress))
                {
                    _logHelper.AppendLineFormat(" Line {0} NOT in scope: \"{1}\"", line.LineNumber.ToString(CultureInfo.InvariantCulture), line.LineContent);
                    _logHelper.AppendLine(" Stopping line scoping task.");
                    break;
                }

                _logHelper.AppendLineFormat(" Line {0} in scope: \"{1}\"", line.LineNumber.ToString(CultureInfo.InvariantCulture), line.LineContent);
                inScopeLines.Add(line);
            }

            return inScopeLines;
        }

        /// <summary>
        /// For each in-scope line, gathers tokens from every Name pattern contributor, adds
        /// re-tokenized and constraint tokens, keeps the longest-path token set, and stores it on
        /// the line under the Name key.
        /// </summary>
        private void TokenizeLines(IEnumerable<LineClassificationNode> inScopeLines, IConfiguration configuration)
        {
            _logHelper.AppendTaskHeader("Additional Tokenization");
            // First() throws if there is no Name pattern definition, and the same applies below
            // for the Name line classification.
            ReadOnlyCollection<string> patternContributors = configuration.PatternDefinitionContainer
                                                                    .PatternDefinitions.Values
                                                                    .Where(p => p.Name == NameClassification).First()
                                                                    .PatternContributors;

            ReadOnlyCollection<string> probabilityContributors = configuration.LineClassifications.Values
                                                                                    .Where(l => l.Name == NameClassification)
                                                                                    .First().ProbabilityContributors;

            foreach (LineClassificationNode line in inScopeLines)
            {
                int lineNumber = Convert.ToInt32(line.LineNumber, CultureInfo.InvariantCulture);
                _logHelper.AppendTaskHeader(string.Format(CultureInfo.InvariantCulture, "[ Line {0} ]", lineNumber));

                IEnumerable<Token> possibleTokens = TokenizationHelper.GetAllPossibleTokens(line.LineContent);
                IEnumerable<Token> possibleSingleWordTokens = TokenizationHelper.GetAllSingleWordTokens(line.LineContent);
                IEnumerable<Token> possiblePartialTokens = TokenizationHelper.GetAllPossiblePartialTokens(line.LineContent);

                List<Token> remainderTokens = new List<Token>();
                List<TokenDefinition> tokenDefinitions = new List<TokenDefinition>();
                List<Token> tokenizationResults = new List<Token>();
                foreach (string patternContributorName in patternContributors)
                {
                    TokenDefinition tokenDefinition = configuration.TokenDefinitions.Values.FirstOrDefault(t => t.Name.Equals(patternContributorName));

                    // Probability contributors reuse tokens already found on the line instead of
                    // being tokenized again.
                    if (probabilityContributors.Contains(patternContributorName))
                    {
                        IEnumerable<Token> tokenExistFromPreLoopByProbabilityContributors = line.FoundToken.Where(x => x.Name == patternContributorName);
                        tokenizationResults.AddRange(tokenExistFromPreLoopByProbabilityContributors);
                    }
                    else
                    {
                        // remainderTokens is the same list for every contributor; it later feeds
                        // both re-tokenization and constraint tokenization.
                        IList<Token> foundTokens = TokenizationProcessHelper.Tokenize(possibleTokens, possibleSingleWordTokens, possiblePartialTokens, tokenDefinition, configuration, remainderTokens);
                        tokenizationResults.AddRange(foundTokens);
                        LogFoundTokens(string.Empty, foundTokens);
                    }

                    // Each definition is kept only once, even if several contributors resolve to
                    // the same one.
                    if (!tokenDefinitions.Contains(tokenDefinition))
                    {
                        tokenDefinitions.Add(tokenDefinition);
                    }
                }

                // re-tokenization
                List<Token> reTokenizedTokens = PerformReTokenization(configuration, patternContributors, remainderTokens, tokenizationResults);
                // Re-tokenized tokens are added before constraint tokenization runs, so they count
                // as found tokens there.
                tokenizationResults.AddRange(reTokenizedTokens);

                // constraint tokenization
                IList<Token> constraintTokens = ConstraintTokenization(configuration, possibleSingleWordTokens, possiblePartialTokens, remainderTokens, tokenizationResults, tokenDefinitions, reTokenizedTokens);
                tokenizationResults.AddRange(constraintTokens);

                // find the final tokens from conducting the tokenization process
                List<Token> optimalPathTokens = TokenizationHelper.ModifiedLongestPath(tokenizationResults, line.LineContent);

                // add the tokens based on the normalization property
                line.AddTransformationTokens(NameTransformationTokensKey, optimalPathTokens);
            }
        }

        /// <summary>
        /// Raises the rule-type event for Explicit, Ambiguous or Default rules; any other type
        /// raises nothing.
        /// </summary>
        private void RaiseEventBaseOnTransformType(
            INonContextResource nonContextResource,
            IStandardizeTransactionInput transactionInput,
            IStandardizeWorkInProgress workInProgress,
            Model.Transformation transformationRule,
            string stringMatched)
        {
            switch (transformationRule.TransformType)
            {
                case TransformType.Explicit:
                    AddEvent(Event.ExplicitRuleTypeAppliedToName, nonContextResource, transactionInput, workInProgress, TransformationPattern.Name, transformationRule.TransformType, transformationRule.DisplayPattern, stringMatched);
                    _logHelper.AppendEventNumber(Event.ExplicitRuleTypeAppliedToName);
                    break;
                case TransformType.Ambiguous:
                    AddEvent(Event.AmbiguousRuleTypeAppliedToName, nonContextResource, transactionInput, workInProgress, TransformationPattern.Name, transformationRule.TransformType, transformationRule.DisplayPattern, stringMatched);
                    _logHelper.AppendEventNumber(Event.AmbiguousRuleTypeAppliedToName);
                    break;
                case TransformType.Default:
                    AddEvent(Event.DefaultRuleTypeAppliedToName, nonContextResource, transactionInput, workInProgress, TransformationPattern.Name, transformationRule.TransformType, transformationRule.DisplayPattern, stringMatched);
                    _logHelper.AppendEventNumber(Event.DefaultRuleTypeAppliedToName);
                    break;
            }
        }

        private bool TryMatch(Model.Transformation transformationRule, string linePattern, out Match matchResult)
        {
            // Anchors the rule pattern so it must cover the whole line pattern; for example, "A B"
            // becomes "^A B$" and does not match "A B C".
            string wholeMatchPattern = "^" + transformationRule.MatchPattern + "$";
            _logHelper.AppendLineFormat("Best fit pattern used for matching: {0}", linePattern);
            matchResult = RegexHelper.Match(linePattern, wholeMatchPattern);
            return matchResult.Success;
        }

        /// <summary>
        /// A line is in scope when Name has a probability, ties with or equals the highest
        /// probability of all classifications, and that highest value is at least 25. For example,
        /// Name 40 and Address 40 is in scope, and Name 20 is not.
        /// </summary>
        private bool IsNamePatternLineInScope(int lineNumber, IConfiguration configuration, IStandardizeWorkInProgress workInProgress)
        {
            Dictionary<string, int?> lineClassificationProbabilities = new Dictionary<string, int?>();

            LineProbabilityCalculation lineMatrixCalculation = new LineProbabilityCalculation(workInProgress, configuration);

            // calculate the probabilities
            _logHelper.AppendTaskHeader(string.Format(CultureInfo.InvariantCulture, "[ Line {0} probability breakdown ]", lineNumber));
            foreach (LineClassification lineClassification in configuration.LineClassifications.Values)
            {
                int? lineProbability = lineMatrixCalculation.GetLineProbability(lineNumber, lineClassification.Name);

                // Dictionary.Add throws if two configured classifications share a name.
                lineClassificationProbabilities.Add(lineClassification.Name, lineProbability);
                _logHelper.AppendLineFormat(" {0} Probability: {1}", lineClassification.Name, lineProbability);
            }

            // Max over nullable values ignores nulls, so the result is null only when every
            // probability is null.
            int? highestProbability = lineClassificationProbabilities.Values.Max();

            if (highestProbability.HasValue)
            {
                _logHelper.AppendLineFormat(" Highest Probability: {0}", highestProbability.Value);
            }

            // determine the line in scope or not
            if (lineClassificationProbabilities[NameClassification].HasValue && highestProbability.HasValue && lineClassificationProbabilities[NameClassification].Value == highestProbability.Value && highestProbability >= 25)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Records an empty SurnamePrefix component under the given key prefix.
        /// </summary>
        private void SetSurnamePrefixEmpty(IStandardizeWorkInProgress workInProgress, string atomicComponentPrefix)
        {
            string key = atomicComponentPrefix + "SurnamePrefix";
            ClassifiedLineItem lineItem = new ClassifiedLineItem(key, string.Empty);
            workInProgress.AddAtomicComponents(lineItem);
            _logHelper.AppendLineFormat(" - Set Atomic Component: {0}={1}", key, string.Empty);
        }

        /// <summary>
        /// Writes tokens only when debug logging is enabled; an empty header writes no header line.
        /// </summary>
        private void LogFoundTokens(string header, IList<Token> foundTokens)
        {
            if (_log.IsDebugEnabled)
            {
                if (!string.IsNullOrEmpty(header))
                {
                    _logHelper.AppendLine(header);
                }

                foreach (Token token in foundTokens)
                {
                    _logHelper.AppendLine(" Found token: " + token.ToString());
                }
            }
        }
        #endregion Private Methods
    }
}
