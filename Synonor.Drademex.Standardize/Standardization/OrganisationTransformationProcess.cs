/*
 * Assigns organisation classifications to address lines that are not yet classified. DoExecute
 * first orders the configured Organisation contributors. ScopeOrganisationLines then walks the
 * line probability matrix and collects unclassified lines until one that looks like an address
 * component ends the block. GetPatternOfLines turns each scoped line into a contributor name or
 * "U", and MatchAndTransform joins that pattern with commas and tries the configured
 * transformation rules in execution order; the first rule whose regex matches the whole pattern
 * sets line classifications and raises its events. Only when no rule matches does
 * PerformDefaultTransform classify lines one by one from their highest probabilities, raising a
 * failure event. Every step appends to one shared log helper, which PostExecute saves.
 */
namespace Synonor.Drademex.Standardize.Standardization
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using log4net;
    using Model;
    using Normalization;

    /// <summary>
    /// Process that performs organisation transformation activities.
    /// </summary>
    internal class OrganisationTransformationProcess : ProcessBase
    {
        /// <summary>
        /// Shared by all instances; the per-instance log helper below is built around it.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Classifications checked by IsTerminationClassification: a line scoring above 30 for any
        /// of them marks the end of the organisation block, unless IsSecondChance keeps the line in
        /// scope.
        /// </summary>
        internal static readonly string[] TerminatingClassifications = new string[] { "PremiseAndStreet", "DoubleDependentLocality", "DependentLocality", "Locality", "Province" };

        /// <summary>
        /// Preference order among organisation contributors. GetOrganisationContributors moves
        /// these to the front of the configured list in this order, and
        /// GetClassificationByPrecedence picks the first one present when a line has several
        /// qualifying contributors.
        /// </summary>
        internal static readonly string[] ContributorPrecedence = new string[] { "Company", "Position", "Division" };

        /// <summary>
        /// Accumulates log text across all the steps of DoExecute; nothing is saved until
        /// PostExecute calls SaveLog.
        /// </summary>
        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(OrganisationTransformationProcess), _log);

        /// <summary>
        /// Returns the same work-in-progress instance it received, with classifications set on it
        /// in place through SetClassificationForLine.
        /// </summary>
        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            // Built once and handed to every step, so scoping, pattern building and the default
            // transform all read probabilities from the same calculation.
            var lineCalculation = new LineProbabilityCalculation(workInProgress, configuration);

            // Get Organisation Contributor classifications in order.
            IEnumerable<string> contributors = GetOrganisationContributors(configuration);

            // Scope organization lines
            IEnumerable<LineClassificationNode> inScopeLines = this.ScopeOrganisationLines(nonContextResource, transactionInput, workInProgress, lineCalculation, contributors);

            // Extract pattern of organisation lines
            IEnumerable<string> patternOfInScopeLines = this.GetPatternOfLines(inScopeLines, contributors, lineCalculation);

            // Get configured organisation transformations
            var organizationTransformations = configuration.OrganisationTransformationContainer.Transformations.Select(e => e.Value).OrderBy(e => e.ExecutionOrder);

            // MatchAndTransform returns false both when no rule has the right line count and when
            // none of those rules' regexes match; in either case the default transform runs
            // instead. With zero scoped lines the pattern is empty, so only rules with no match
            // lines can be candidates.
            if (!this.MatchAndTransform(patternOfInScopeLines, inScopeLines, organizationTransformations, nonContextResource, transactionInput, workInProgress, configuration))
            {
                this.PerformDefaultTransform(nonContextResource, transactionInput, workInProgress, contributors, inScopeLines, lineCalculation, patternOfInScopeLines, configuration);
            }

            // Return work in progress
            return workInProgress;
        }

        internal override void PreExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            base.PreExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        internal override void PostExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            // Called before the base PostExecute runs, so the saved log holds everything appended
            // during DoExecute.
            this._logHelper.SaveLog();

            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        /// <summary>
        /// Returns the contributor list of the Organisation pattern definition with Company,
        /// Position and Division moved to the front in that order, where present; the others keep
        /// their configured order. Example: configured [Name, Division, Company] becomes [Company,
        /// Division, Name].
        /// </summary>
        private static IEnumerable<string> GetOrganisationContributors(IConfiguration configuration)
        {
            // Get Organisation Contributor classifications from configuration.
            if (!configuration.PatternDefinitionContainer.PatternDefinitions.ContainsKey("Organisation"))
            {
                // Stops the whole process before any line is scoped or classified.
                throw new StandardizeException("Organisation transformation pattern definition not defined in configuration.");
            }

            // Selects the first entry whose definition name is Organisation.
            var organizationPattern = configuration.PatternDefinitionContainer.PatternDefinitions.Where(e => e.Value.Name == "Organisation").FirstOrDefault();

            // GBST-20301: Arrange contributors precedence based on defined model precedence.
            var contributors = organizationPattern.Value.PatternContributors.ToList();

            // Walking the precedence list backwards and inserting each contributor found at index
            // 0 leaves the first precedence entry at the very front. Tracing [Name, Division,
            // Company]: Division gives [Division, Name, Company], Position is absent, Company
            // gives [Company, Division, Name].
            foreach (var contributor in ContributorPrecedence.ToList().AsEnumerable().Reverse())
            {
                if (contributors.Contains(contributor))
                {
                    contributors.Remove(contributor);
                    contributors.Insert(0, contributor);
                }
            }

            return contributors;
        }

        /// <summary>
        /// Overload that keeps only those contributors among the given highest probabilities that
        /// score at least 60, adding them in contributor order. The result can be empty, which
        /// PerformDefaultTransform treats as "leave the line unclassified".
        /// </summary>
        private static IDictionary<string, int> GetOrganisationContributors(IDictionary<string, int> highestProbabilities, IEnumerable<string> contributors)
        {
            var existingContributors = new Dictionary<string, int>();

            foreach (var contributor in contributors)
            {
                int probability;
                // Contributors absent from the dictionary are skipped rather than treated as a
                // zero score.
                if (highestProbabilities.TryGetValue(contributor, out probability) && probability >= 60)
                {
                    existingContributors.Add(contributor, probability);
                }
            }

            return existingContributors;
        }

        /// <summary>
        /// Anchors the rule's MatchPattern so it must match the whole comma-joined pattern and not
        /// just part of it. For example, a rule pattern Company,Name matches "Company,Name" but not
        /// "Company,Name,U".
        /// </summary>
        private static bool TryMatch(Transformation transformationRule, string blockPattern)
        {
            var pattern = @"^" + transformationRule.MatchPattern + "$";
            return Regex.IsMatch(blockPattern, pattern);
        }

        /// <summary>
        /// True as soon as any terminating classification scores above 30 for the line; a score of
        /// exactly 30, or no score at all, does not terminate.
        /// </summary>
        private static bool IsTerminationClassification(LineClassificationNode line, LineProbabilityCalculation lineCalculation)
        {
            foreach (var terminatingClassification in TerminatingClassifications)
            {
                var probability = lineCalculation.GetLineProbability((int)line.LineNumber, terminatingClassification);
                if (probability.HasValue && probability > 30)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps a line past the termination point in scope when at least one of its
        /// highest-probability classifications is a contributor and any contributor scores at least
        /// 60 on it. Example: highest {Locality, Company} with Company at 65 keeps the line, while
        /// highest {Locality} alone returns false even if Company scores 80.
        /// </summary>
        private static bool IsSecondChance(LineClassificationNode line, IEnumerable<string> contributors, LineProbabilityCalculation lineCalculation)
        {
            // GBST-20897: Escape from EB2 based on the second chance of contributor saving lines from imaginary termination.
            if (lineCalculation.GetHighestLineProbabilities(line.LineNumber).Any(c => contributors.Contains(c.Key)))
            {
                foreach (var contributor in contributors)
                {
                    var probability = lineCalculation.GetLineProbability((int)line.LineNumber, contributor);
                    if (probability.HasValue && probability >= 60)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first of Company, Position or Division present in the dictionary, otherwise
        /// the dictionary's first key, which throws on an empty dictionary. The only caller passes
        /// dictionaries with more than one entry.
        /// </summary>
        private static string GetClassificationByPrecedence(IDictionary<string, int> highestProbabilities)
        {
            // GBST-20865: Get classification by precedence.
            foreach (var contributor in ContributorPrecedence)
            {
                if (highestProbabilities.ContainsKey(contributor))
                {
                    return contributor;
                }
            }

            // Get first classification in the dictionary as default.
            return highestProbabilities.First().Key;
        }

        /// <summary>
        /// Fallback used when no rule matched. Each scoped line is handled on its own: it gets a
        /// contributor with a qualifying highest probability, with precedence breaking ties, while
        /// lines with no qualifying contributor stay unclassified.
        /// </summary>
        private void PerformDefaultTransform(INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress, IEnumerable<string> contributors, IEnumerable<LineClassificationNode> inScopeLines, LineProbabilityCalculation lineProbabilityCalculation, IEnumerable<string> patternOfInScopeLines, IConfiguration configuration)
        {
            this._logHelper.AppendTaskHeader("Perform Engine Default Transformation");

            // GBST-20043: Setting Classification to those in scope lines which meets the probability requirement.
            foreach (var line in inScopeLines)
            {
                // GBST-21086: Get highest probability contributors in classification precedence.
                var probabilityContributors = GetOrganisationContributors(lineProbabilityCalculation.GetHighestLineProbabilities(line.LineNumber), contributors);

                // Such lines get no classification and raise neither the failure event nor token
                // events.
                if (probabilityContributors.Count == 0)
                {
                    this._logHelper.AppendLineFormat(" Line {0}: Valid highest probability score not found. Line remain without classification.", line.LineNumber);
                    continue;
                }

                // GBST-20999: Raise event 2162 - organisation transformation sequence failure.
                var inScopeLinesText = string.Join("|", inScopeLines.Select(scopedLine => scopedLine.LineContent));
                // The failure event is raised once for each line that goes on to be classified,
                // and each carries the full comma-joined pattern and all the scoped line texts
                // joined with '|'.
                var migrationPattern = string.Join(",", patternOfInScopeLines);
                this.AddEvent(Event.OrganisationTransformationHasFailed, nonContextResource, transactionInput, workInProgress, TransformationPattern.Organisation, TransformType.Uncategorized, migrationPattern, inScopeLinesText);

                // Log: organisation transformation sequence failure event.
                this._logHelper.AppendEventNumber(Event.OrganisationTransformationHasFailed);

                var finalClassificationOfLine = string.Empty;
                // More than one entry means several contributors among the line's highest
                // probabilities each scored at least 60.
                if (probabilityContributors.Count > 1)
                {
                    // GBST-20049: Check if there are multiple results of highest probability, fall back to classification precedence.
                    this._logHelper.AppendLineFormat(" Line {0}: More than one valid highest probability score found. Line classification is set by precedence.", line.LineNumber);

                    // Log: list of highest probability contributors.
                    this._logHelper.AppendLine("  Highest probability scores:");
                    foreach (var contributor in probabilityContributors)
                    {
                        this._logHelper.AppendLineFormat("   {0}, {1}", contributor.Key, contributor.Value);
                    }

                    // Get contributor by classification precedence from highest probability contributors.
                    finalClassificationOfLine = GetClassificationByPrecedence(probabilityContributors);
                }
                else
                {
                    // Take first matching element as final classification.
                    finalClassificationOfLine = probabilityContributors.First().Key;
                }

                // Set classification to line.
                workInProgress.SetClassificationForLine(line.LineNumber, finalClassificationOfLine);

                // Log: final classification for the line.
                this._logHelper.AppendLineFormat(" Setting Line {0} as {1} classification: {2}", line.LineNumber, finalClassificationOfLine, line.LineContent);

                // Throws if no configured line classification has this name, compared ignoring
                // case.
                var lineClassification = configuration.LineClassifications.Values.First(e => e.Name.Equals(finalClassificationOfLine, StringComparison.OrdinalIgnoreCase));
                // Only tokens with a nonzero event whose name is a probability contributor of the
                // chosen classification raise events.
                var allTokenEvents = line.FoundToken.Where(t => t.Event != 0 && lineClassification.ProbabilityContributors.Contains(t.Name));

                foreach (var tokenEvent in allTokenEvents)
                {
                    this.AddEvent(tokenEvent.Event, nonContextResource, transactionInput, workInProgress);

                    // Log: transformation event 2159 - transformation performed.
                    this._logHelper.AppendEventNumber(tokenEvent.Event);
                }
            }
        }

        /// <summary>
        /// Considers only rules whose MatchLines count equals the number of scoped lines, keeps
        /// their execution order, and applies just the first whose regex matches, returning true
        /// once it is applied.
        /// </summary>
        private bool MatchAndTransform(IEnumerable<string> patternOfInScopeLines, IEnumerable<LineClassificationNode> inScopeLines, IOrderedEnumerable<Transformation> organizationTransformations, INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress, IConfiguration configuration)
        {
            this._logHelper.AppendTaskHeader("Match and Transform");

            var matchedLineCountTransformationRules = organizationTransformations.Where(rule => rule.MatchLines.Count == patternOfInScopeLines.Count());
            if (matchedLineCountTransformationRules.Count() == 0)
            {
                this._logHelper.AppendLineFormat(" No Organisation Transformation rule having match pattern with line count of {0}.", patternOfInScopeLines.Count());
                return false;
            }

            // Example: the scoped pattern [Company, U, Name] becomes "Company,U,Name", the string
            // TryMatch tests each candidate rule against.
            var pattern = string.Join(",", patternOfInScopeLines);

            foreach (var rule in matchedLineCountTransformationRules)
            {
                if (TryMatch(rule, pattern))
                {
                    this.LogRuleInformationBreakdown(rule);

                    // Perform transformation.
                    foreach (var outputLine in rule.OutputLines)
                    {
                        // Each output line maps a target classification to pattern items, and
                        // every non-null item is a token that GetMatchLineIndex maps back to one
                        // position in the scoped lines.
                        foreach (var outputLineKeyValue in outputLine)
                        {
                            var transformLineClassification = outputLineKeyValue.Key;
                            var patternLineItems = outputLineKeyValue.Value;

                            foreach (var item in patternLineItems.Items)
                            {
                                if (item != null)
                                {
                                    var token = item as PatternToken;

                                    // Get the Line Number for this token
                                    var index = rule.GetMatchLineIndex(token);

                                    // Select appropriate matched line node.
                                    var matchedLineNode = inScopeLines.ElementAt(index);

                                    // Only tokens already found on the matched line under the
                                    // target classification name, ignoring case, are passed to
                                    // ModifiedLongestPath together with the line text.
                                    var foundTokens = matchedLineNode.FoundToken.Where(t => t.Name.Equals(transformLineClassification, StringComparison.OrdinalIgnoreCase));
                                    var tokenSeries = TokenizationHelper.ModifiedLongestPath(foundTokens, matchedLineNode.LineContent);

                                    // Set classification for each token.
                                    tokenSeries.ForEach(t => t.AssignedAtomicComponent = transformLineClassification);

                                    // Update line node with transformation tokens; this included existing tokens transformed to other classification.
                                    matchedLineNode.AddTransformationTokens(transformLineClassification, tokenSeries);

                                    // Set classification to line.
                                    workInProgress.SetClassificationForLine(matchedLineNode.LineNumber, transformLineClassification);

                                    // Log: final classification for the line.
                                    this._logHelper.AppendLineFormat(" Setting Line {0} as {1} classification: {2}", matchedLineNode.LineNumber, transformLineClassification, matchedLineNode.LineContent);

                                    // Raise events for tokens under matched line node.
                                    this.RaiseTokenEvents(nonContextResource, transactionInput, workInProgress, configuration, transformLineClassification, matchedLineNode);
                                }
                            }
                        }
                    }

                    // Prepare to see which string this pattern was matched to.
                    var stringMatched = string.Join("|", inScopeLines.Select(line => line.LineContent));
                    // The rule-type event and the rule's extra events are raised once per applied
                    // rule, after all its output lines have been set.
                    this.SetTransformationEvent(rule, nonContextResource, transactionInput, workInProgress, stringMatched);
                    return true;
                }
            }

            // Reached only when rules with the right line count exist but none of their regexes
            // match.
            this._logHelper.AppendLineFormat(" None of the Organisation Transformation rule match the pattern {0}.", pattern);
            return false;
        }

        /// <summary>
        /// Raises events for tokens on the transformed line that are named after the target
        /// classification, carry a nonzero event and are listed as probability contributors of that
        /// classification. If no configured classification has the target name, FirstOrDefault
        /// yields null and ToList throws.
        /// </summary>
        private void RaiseTokenEvents(INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress, IConfiguration configuration, string transformLineClassification, LineClassificationNode matchedLineNode)
        {
            // Determine if the transformation line contains event triggers.
            var transformLineClassifications = configuration.LineClassifications.Values.Where(e => e.Name.Equals(transformLineClassification, StringComparison.OrdinalIgnoreCase)).ToList();

            // Get probability contributors of transformed classification.
            var probabilityContributors = transformLineClassifications.Select(e => e.ProbabilityContributors).FirstOrDefault().ToList();

            // Add transformed token events.
            foreach (var transformedTokenEvent in matchedLineNode.FoundToken.Where(t => t.Name.Equals(transformLineClassification, StringComparison.OrdinalIgnoreCase) && t.Event != 0 && probabilityContributors.Contains(t.Name)).ToList())
            {
                this.AddEvent(transformedTokenEvent.Event, nonContextResource, transactionInput, workInProgress);

                // Log: transformation event 2159 - transformation performed.
                this._logHelper.AppendEventNumber(transformedTokenEvent.Event);
            }
        }

        /// <summary>
        /// Builds one pattern entry per scoped line, in scope order: the first contributor, in
        /// precedence order, found among the line's highest probabilities when the first of those
        /// exceeds 30, and "U" otherwise. Example: contributors [Company, Position, Name] with
        /// highest {Name: 70, Company: 70} gives Company, while a first value of 30 gives U.
        /// </summary>
        private IEnumerable<string> GetPatternOfLines(IEnumerable<LineClassificationNode> inScopeLines, IEnumerable<string> contributors, LineProbabilityCalculation lineCalculation)
        {
            IList<string> pattern = new List<string>();

            foreach (var line in inScopeLines)
            {
                var probabilities = lineCalculation.GetHighestLineProbabilities(line.LineNumber, contributors);
                var probabilityContributors = probabilities.Keys.ToArray();

                if (probabilityContributors.Length > 0 && probabilities.First().Value > 30)
                {
                    var classified = false;
                    foreach (var contributor in contributors)
                    {
                        if (probabilityContributors.Contains(contributor))
                        {
                            pattern.Add(contributor);
                            classified = true;
                            break;
                        }
                    }

                    // Covers lines whose highest probabilities pass the threshold yet contain no
                    // contributor.
                    if (!classified)
                    {
                        pattern.Add("U");
                    }
                }
                else
                {
                    pattern.Add("U");
                }
            }

            this._logHelper.AppendTaskHeader("Pattern of lines found");
            // The log loop indexes pattern by position, which works because pattern has exactly
            // one entry per scoped line, in the same order.
            for (int i = 0; i < inScopeLines.Count(); i++)
            {
                var line = inScopeLines.ElementAt(i);
                this._logHelper.AppendLineFormat(" Line {0}: {1}", line.LineNumber, pattern[i]);
            }

            return pattern;
        }

        /// <summary>
        /// Walks every line of the probability matrix in order and collects unclassified lines that
        /// have tokens and text, stopping at the first line after a termination that IsSecondChance
        /// does not rescue. Classified and empty lines are skipped without ending the scan.
        /// </summary>
        private IEnumerable<LineClassificationNode> ScopeOrganisationLines(INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress, LineProbabilityCalculation lineCalculation, IEnumerable<string> contributors)
        {
            var lines = workInProgress.GetLineProbabilityMatrix();
            IList<LineClassificationNode> inScopeLines = new List<LineClassificationNode>();

            bool nameSequenceInversion = false;
            bool terminationClassificationFound = false;

            foreach (var line in lines)
            {
                this.LogLineInformationBreakdown(line, lineCalculation);

                // Skip lines that don't contain any tokens or line content.
                if (line.FoundToken.Count() < 1 || string.IsNullOrWhiteSpace(line.LineContent))
                {
                    continue;
                }

                // The comparison value is a known constant that varies based on culture
                // for that reason use an OrdinalIgnoreCase comparison to produce consistent results
                if (line.IsClassified)
                {
                    // A Name line met after at least one line has been scoped means a name follows
                    // organisation lines; this only sets a flag, so one resequence event is raised
                    // however many such lines occur.
                    if (line.Classification.Equals("Name", StringComparison.OrdinalIgnoreCase) && inScopeLines.Count > 0)
                    {
                        nameSequenceInversion = true;
                    }

                    continue;
                }

                // This will force the exit loop if the classifier somehow goes back up the sequence from a termination classification.
                if (!terminationClassificationFound)
                {
                    // Once set, the flag stays true, so this line and every later unclassified
                    // line must pass IsSecondChance to be scoped.
                    terminationClassificationFound = IsTerminationClassification(line, lineCalculation);
                }

                // If the termination classification has been found and no further contributors are found within the line then exit
                if (terminationClassificationFound && !IsSecondChance(line, contributors, lineCalculation))
                {
                    break;
                }

                inScopeLines.Add(line);
            }

            // GBST-20259: Raise event 1255 - lines resequenced (Name values only).
            if (nameSequenceInversion)
            {
                // Raised after the scan, at most once per execution.
                this.AddEvent(Event.LinesResequenced, nonContextResource, transactionInput, workInProgress);
            }

            this._logHelper.AppendTaskHeader("Scoped lines");
            for (int i = 0; i < inScopeLines.Count(); i++)
            {
                var line = inScopeLines.ElementAt(i);
                this._logHelper.AppendLineFormat(" Line {0}: {1}", line.LineNumber, line.LineContent);
            }

            return inScopeLines;
        }

        /// <summary>
        /// Raises one event chosen by the rule's transform type, then one for each of the rule's
        /// extra event numbers cast to Event. An unknown transform type only writes a log line but
        /// still lets the extra events be raised.
        /// </summary>
        private void SetTransformationEvent(Transformation rule, INonContextResource nonContextResource, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress, string stringMatched)
        {
            switch (rule.TransformType)
            {
                case TransformType.Explicit:
                    this.AddEvent(Event.ExplicitTransformationRuleAppliedToOrganisation, nonContextResource, transactionInput, workInProgress, TransformationPattern.Organisation, rule.TransformType, rule.DisplayPattern, stringMatched);
                    this._logHelper.AppendEventNumber(Event.ExplicitTransformationRuleAppliedToOrganisation);
                    break;
                case TransformType.Ambiguous:
                    this.AddEvent(Event.AmbiguousTransformationRuleAppliedToOrganisation, nonContextResource, transactionInput, workInProgress, TransformationPattern.Organisation, rule.TransformType, rule.DisplayPattern, stringMatched);
                    this._logHelper.AppendEventNumber(Event.AmbiguousTransformationRuleAppliedToOrganisation);
                    break;
                case TransformType.Default:
                    this.AddEvent(Event.DefaultTransformationRuleAppliedToOrganisation, nonContextResource, transactionInput, workInProgress, TransformationPattern.Organisation, rule.TransformType, rule.DisplayPattern, stringMatched);
                    this._logHelper.AppendEventNumber(Event.DefaultTransformationRuleAppliedToOrganisation);
                    break;
                default:
                    this._logHelper.AppendLineFormat("Unknown Transformation Type found : {0}", rule.TransformType);
                    break;
            }

            if (rule.EventNumbers.Count > 0)
            {
                // Add addtional events.
                foreach (var additionalEvent in rule.EventNumbers)
                {
                    var @event = (Event)additionalEvent;
                    this.AddEvent(@event, nonContextResource, transactionInput, workInProgress);
                    this._logHelper.AppendEventNumber(@event);
                }
            }
        }

        /// <summary>
        /// Logs the line's current classification, its largest probability and every probability,
        /// and runs for every matrix line, including lines that scoping later skips.
        /// </summary>
        private void LogLineInformationBreakdown(LineClassificationNode line, LineProbabilityCalculation lineCalculation)
        {
            this._logHelper.AppendTaskHeader(string.Format(CultureInfo.InvariantCulture, "[ Line {0} : {1}]", line.LineNumber, line.LineContent));

            this._logHelper.AppendLineFormat(" Current classification : {0}", string.IsNullOrEmpty(line.Classification) ? "no classification" : line.Classification);

            var lineProbabilities = lineCalculation.GetLineProbabilities(line.LineNumber);
            var highest = lineProbabilities.Values.Max();

            this._logHelper.AppendLineFormat(" Highest probability : {0}", highest);
            foreach (var lineProbability in lineProbabilities)
            {
                this._logHelper.AppendLineFormat("  {0} : {1}", lineProbability.Key, lineProbability.Value);
            }
        }

        /// <summary>
        /// Logs the matched rule's settings before its output lines are applied.
        /// </summary>
        private void LogRuleInformationBreakdown(Transformation rule)
        {
            this._logHelper.AppendLineFormat(" Pattern matched : {0}", rule.MatchPattern);
            this._logHelper.AppendLineFormat(" Display Pattern : {0}", rule.DisplayPattern);
            this._logHelper.AppendLineFormat(" Transform Type : {0}", rule.TransformType);
            this._logHelper.AppendLineFormat(" Execution Order : {0}", rule.ExecutionOrder);
        }
    }
}
