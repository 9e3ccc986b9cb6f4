/*
 * Adjusts line-classification probabilities for every line that has no classification yet, using
 * the token context and derived influence rule sets from the configuration. DoExecute picks those
 * lines and passes them to PerformTokenContexRules. That method first removes context-rule
 * probabilities already on those lines. It then applies two kinds of rule to each token found on a
 * line: token context rules update the token's own line, and derived influence rules update the
 * next or previous in-scope line chosen by an ITargetLineStrategy. Rules are matched to a token by
 * exact name and filtered by position, confidence and the line's token count. Each step writes to
 * the per-instance _logHelper buffer, which PostExecute saves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using log4net;
using Synonor.Drademex.Standardize.Model;

namespace Synonor.Drademex.Standardize.Standardization
{
    /// <summary>
    /// TokenContextRuleSet Process
    /// </summary>
    internal class TokenContextRuleSetProcess : ProcessBase
    {
        /// <summary>
        /// One logger shared by all instances; its IsDebugEnabled flag decides whether the full
        /// work-in-progress is dumped before and after execution.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(TokenContextRuleSetProcess));
        /// <summary>
        /// Per-instance buffer that collects text across PreExecute, DoExecute and PostExecute;
        /// nothing is written out until SaveLog runs in PostExecute.
        /// </summary>
        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(TokenContextRuleSetProcess), _log);

        internal override IStandardizeWorkInProgress DoExecute(
            INonContextResource nonContextResource,
            Model.IConfiguration configuration,
            IStandardizeTransactionInput transactionInput,
            IStandardizeWorkInProgress workInProgress)
        {
            // A line is in scope when its Classification is null or empty. This is a deferred LINQ
            // query, so it is re-evaluated against the matrix each time it is enumerated below.
            IEnumerable<uint> inScopedLines = from line in workInProgress.GetLineProbabilityMatrix()
                                              where string.IsNullOrEmpty(line.Classification)
                                              select line.LineNumber;

            // The strategy is a parameter of PerformTokenContexRules, so other callers can choose
            // target lines differently; this process always uses the Scope strategy.
            workInProgress = this.PerformTokenContexRules(
                configuration, 
                workInProgress, 
                inScopedLines, 
                TargetLineStrategyFactory.Scope);

            return workInProgress;
        }

        internal IStandardizeWorkInProgress PerformTokenContexRules(
            IConfiguration configuration,
            IStandardizeWorkInProgress workInProgress, 
            IEnumerable<uint> inScopedLines, 
            ITargetLineStrategy targetLineStrategy)
        {
            // Clearing runs before any rule is applied, so the context-rule values written in this
            // pass are not mixed with ones already stored for these lines.
            workInProgress = ClearPreviousContextRuleProbablities(configuration, workInProgress, inScopedLines);

            // Contains scans inScopedLines for each matrix line, so only lines whose number is in
            // that set are processed.
            IEnumerable<LineClassificationNode> lines = from line in workInProgress.GetLineProbabilityMatrix()
                                                        where inScopedLines.Contains(line.LineNumber)
                                                        select line;

            foreach (LineClassificationNode line in lines)
            {
                // Convert.ToInt32 throws OverflowException for a line number above int.MaxValue.
                int lineNumber = Convert.ToInt32(line.LineNumber);

                IEnumerable<Token> tokens = line.FoundToken;

                foreach (Token token in tokens)
                {
                    // The same token count is logged and used by the line-count filter of the
                    // token context rules.
                    LogToken(token, lineNumber, tokens.Count());

                    // Token context rules run before derived influence rules for each token, and
                    // both write to the same workInProgress.
                    workInProgress = ApplyTokenContextRule(
                        workInProgress, 
                        configuration,
                        token,
                        tokens.Count(),
                        lineNumber);

                    workInProgress = ApplyDerivedInfluenceRule(
                        workInProgress,
                        configuration,
                        token,
                        lineNumber,
                        inScopedLines,
                        targetLineStrategy);

                    // A blank line separates one token's log block from the next.
                    _logHelper.AppendLine();
                }
            }

            return workInProgress;
        }

        #region Process Methods

        internal override void PreExecute(
            INonContextResource nonContextResource, 
            IConfiguration configuration, 
            IStandardizeTransactionInput transactionInput,
            IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Pre-execution");
            // The full work-in-progress dump is written only at debug level; otherwise an empty
            // line is added.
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

            // The buffered log is saved before the base PostExecute runs.
            _logHelper.SaveLog();

            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        #endregion Methods

        /// <summary>
        /// Used for MinusConfidence rules. A rule impact of 80 and a token probability of 30 give
        /// 50; a token probability of 90 gives -10, so the result can be negative.
        /// </summary>
        private static int CalculateProbabilityImpact(Token token, int probability)
        {
            return probability - token.Probability;
        }

        /// <summary>
        /// A rule with no position matches every token. Otherwise HasFlag requires all of the
        /// rule's bits: a rule at Start matches a token at Start|End, but a rule at Start|End does
        /// not match a token at Start only.
        /// </summary>
        private static bool IsTokenPositionMatch(Token token, TokenPosition? tokenPosition)
        {
            return !tokenPosition.HasValue || token.TokenPosition.HasFlag(tokenPosition.Value);
        }

        /// <summary>
        /// Matches when both filter values are absent. If only one is set, every comparison
        /// involves null and the method returns false, as it does for any operator other than the
        /// three listed.
        /// </summary>
        private static bool IsTokensInLineMatch(OperatorType? operatorType, uint? tokensInLine, int tokenCountInLine)
        {
            if (!operatorType.HasValue && !tokensInLine.HasValue)
            {
                return true;
            }

            // Casting to long? lets the int count be compared with the uint limit; a lifted
            // comparison with null is false. Example: LessThan with limit 3 and 2 tokens returns
            // true.
            if (operatorType == OperatorType.Equal && tokenCountInLine == (long?)tokensInLine)
            {
                return true;
            }

            if (operatorType == OperatorType.LessThan && tokenCountInLine < (long?)tokensInLine)
            {
                return true;
            }

            if (operatorType == OperatorType.MoreThan && tokenCountInLine > (long?)tokensInLine)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same rules as IsTokensInLineMatch, applied to the token's Probability. Example: MoreThan
        /// with confidence 50 matches a token with probability 60 but not one with 50.
        /// </summary>
        private static bool IsTokenConfidenceMatch(Token token, OperatorType? operatorType, uint? tokenConfidence)
        {
            if (!operatorType.HasValue && !tokenConfidence.HasValue)
            {
                return true;
            }

            if (operatorType == OperatorType.Equal && token.Probability == (long?)tokenConfidence)
            {
                return true;
            }

            if (operatorType == OperatorType.LessThan && token.Probability < (long?)tokenConfidence)
            {
                return true;
            }

            if (operatorType == OperatorType.MoreThan && token.Probability > (long?)tokenConfidence)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only used to build log text; any other operator value prints the placeholder text.
        /// </summary>
        private static string GetOperator(OperatorType operatorType)
        {
            var result = string.Empty;
            switch (operatorType)
            {
                case OperatorType.Equal:
                    result = "=";
                    break;
                case OperatorType.LessThan:
                    result = "<";
                    break;
                case OperatorType.MoreThan:
                    result = ">";
                    break;
                default:
                    result = "{Unknown Operator}";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Removes the ContextRule-type entry for each configured classification name on each
        /// in-scope line. Entries of other probability types are not touched.
        /// </summary>
        private static IStandardizeWorkInProgress ClearPreviousContextRuleProbablities(IConfiguration configuration, IStandardizeWorkInProgress workInProgress, IEnumerable<uint> inScopedLines)
        {
            // Distinct means a name shared by several configured classifications is removed only
            // once per line.
            IEnumerable<string> lineClassifications = configuration.LineClassifications.Values.Select(x => x.Name).Distinct();

            foreach (uint uintLineNumber in inScopedLines)
            {
                var lineNumber = (int)uintLineNumber;
                foreach (var lineClassification in lineClassifications)
                {
                    workInProgress.RemoveLineProbability(lineNumber, lineClassification, ClassificationProbabilityType.ContextRule);
                }
            }
            
            return workInProgress;
        }

        /// <summary>
        /// Apply Token Context Rule 
        /// </summary>
        private IStandardizeWorkInProgress ApplyTokenContextRule(
            IStandardizeWorkInProgress workInProgress,
            IConfiguration configuration,
            Token token, 
            int tokenCountInLine, 
            int lineNumber)
        {
            // Rule sets are selected by case-sensitive ordinal equality of TokenName with the
            // token's Name. ToList materializes them so Count and the loop use one snapshot.
            List<TokenContextRuleSet> tokenRuleSets = configuration.TokenContextRuleContainer.TokenContextRuleSets.Values.Where(x => x.TokenName == token.Name).ToList();

            if (tokenRuleSets.Count == 0)
            {
                _logHelper.AppendLine(" No Token Context Rules found for this token.");
                return workInProgress;
            }

            var appliedRules = new List<TokenContextRuleSet>();

            foreach (TokenContextRuleSet tokenRuleSet in tokenRuleSets)
            {
                // All three filters must pass, and a filter left unset in the rule passes.
                if (IsTokenPositionMatch(token, tokenRuleSet.TokenPosition) &&
                    IsTokenConfidenceMatch(token, tokenRuleSet.TokenConfidenceOperator, tokenRuleSet.TokenConfidence) &&
                    IsTokensInLineMatch(tokenRuleSet.TokenLineOperator, tokenRuleSet.TokenLine, tokenCountInLine))
                {
                    appliedRules.Add(tokenRuleSet);

                    string actionClassification = tokenRuleSet.ActionClassification;
                    int probabilityImpact = tokenRuleSet.ProbabilityImpact;
                    // For MinusConfidence rules, the token's probability is subtracted from the
                    // configured impact; for other types the configured impact is used as is.
                    if (tokenRuleSet.ProbabilityImpactType == ProbabilityImpactType.MinusConfidence)
                    {
                        probabilityImpact = CalculateProbabilityImpact(token, tokenRuleSet.ProbabilityImpact);
                    }

                    // Each matching rule makes its own update to the token's line. Several rules
                    // on one token, or the same rule matched by several tokens on a line, each
                    // call UpdateLineProbability.
                    workInProgress.UpdateLineProbability(
                        lineNumber,
                        actionClassification,
                        probabilityImpact,
                        ClassificationProbabilityType.ContextRule);
                }
            }

            LogAppliedTokenContextRules(appliedRules);
            
            return workInProgress;
        }

        /// <summary>
        /// Applies rules that act on a neighbouring line. The token's line number and the in-scope
        /// set are given to the strategy, which picks the target line; the impact is computed from
        /// this token's probability.
        /// </summary>
        private IStandardizeWorkInProgress ApplyDerivedInfluenceRule(
            IStandardizeWorkInProgress workInProgress,
            IConfiguration configuration,
            Token token, 
            int lineNumber, 
            IEnumerable<uint> inScopedLines, 
            ITargetLineStrategy targetLineStrategy)
        {
            IEnumerable<DerivedInfluenceRuleSet> ruleSets = configuration.TokenContextRuleContainer.DerivedInfluenceRuleSets.Values.Where(x => x.TokenName == token.Name);
            
            if (!ruleSets.Any())
            {
                _logHelper.AppendLine(" No Derived Influence Rules found for this token.");
                return workInProgress;
            }

            var appliedRules = new List<DerivedInfluenceRuleSet>();

            foreach (DerivedInfluenceRuleSet ruleSet in ruleSets)
            {
                // Only the confidence filter applies here; token position and line token count are
                // not checked.
                if(IsTokenConfidenceMatch(token, ruleSet.TokenConfidenceOperator, (uint?)ruleSet.TokenConfidence))
                {
                    uint targetLine = 0;

                    var gotLine = false;
                    // A RelativeLine other than Next or Previous leaves gotLine false, so the rule
                    // is skipped and is not logged as applied.
                    if (ruleSet.RelativeLine == RelativeLine.Next)
                    {
                        gotLine = targetLineStrategy.TryGetNextLine(inScopedLines, (uint)lineNumber, out targetLine);
                    }
                    else if (ruleSet.RelativeLine == RelativeLine.Previous)
                    {
                        gotLine = targetLineStrategy.TryGetPreviousLine(inScopedLines, (uint)lineNumber, out targetLine);
                    }

                    if (gotLine)
                    {
                        string actionClassification = ruleSet.ActionClassification; 
                        int probabilityImpact = ruleSet.ProbabilityImpact;
                        if (ruleSet.ProbabilityImpactType == ProbabilityImpactType.MinusConfidence)
                        {
                            probabilityImpact = CalculateProbabilityImpact(token, ruleSet.ProbabilityImpact);
                        }

                        // The update goes to the target line with the ContextRule type, the same
                        // type that ClearPreviousContextRuleProbablities removes for in-scope
                        // lines.
                        workInProgress.UpdateLineProbability(
                            (int)targetLine,
                            actionClassification,
                            probabilityImpact,
                            ClassificationProbabilityType.ContextRule); 
                        
                        // A rule is listed as applied only when a target line was found.
                        appliedRules.Add(ruleSet);
                    }
                }
            }

            LogAppliedDerivedInfluenceRules(appliedRules);

            return workInProgress;
        }

        private void LogToken(Token token, int lineNumber, int tokenCount)
        {
            // Header line for each token's log block; the applied-rule sections follow it,
            // indented.
            _logHelper.AppendLineFormat("Token: {0} ({1}) ~ at Line {2}, Line Token Count: {3}",
                token.Name,
                token.PatternValue,
                lineNumber,
                tokenCount); 
            _logHelper.AppendLineFormat(" - Content: {0}", token.Content);
            _logHelper.AppendLineFormat(" - Input Position: {0}", token.TokenPosition);
            _logHelper.AppendLineFormat(" - Probability: {0}", token.Probability);
        }

        private void LogAppliedTokenContextRules(List<TokenContextRuleSet> appliedRules)
        {
            // Each applied rule becomes one line, showing only the filters the rule sets. Example:
            // "  - Token at Start, Token Confidence > 50, " followed by the classification and "+
            // 40 - Confidence". Because the list is not empty, the builder always ends with a line
            // break, so the trim below stays in range.
            if (appliedRules.Count > 0)
            {
                _logHelper.AppendLine(" Token Context Rules Applied:");
                var sb = new StringBuilder();
                foreach (TokenContextRuleSet rule in appliedRules)
                {
                    sb.Append("  - ");
                    if (rule.TokenPosition.HasValue)
                    {
                        sb.AppendFormat("Token at {0}, ", rule.TokenPosition.Value.ToString());
                    }

                    if (rule.TokenConfidence.HasValue && rule.TokenConfidenceOperator.HasValue)
                    {
                        string tokenConfidenceOperator = GetOperator(rule.TokenConfidenceOperator.Value);
                        string tokenConfidence = rule.TokenConfidence.Value.ToString(CultureInfo.InvariantCulture);
                        sb.AppendFormat("Token Confidence {0} {1}, ", tokenConfidenceOperator, tokenConfidence);
                    }

                    if (rule.TokenLineOperator.HasValue && rule.TokenLine.HasValue)
                    {
                        string tokenLineOperator = GetOperator(rule.TokenLineOperator.Value);
                        string tokenLine = rule.TokenLine.Value.ToString(CultureInfo.InvariantCulture);
                        sb.AppendFormat("Line Token Count {0} {1}, ", tokenLineOperator, tokenLine);
                    }

                    // The suffix marks rules whose impact was reduced by the token's probability;
                    // the log shows the configured impact, not the computed one.
                    string probabilityStatus = rule.ProbabilityImpactType == ProbabilityImpactType.MinusConfidence ? "- Confidence" : string.Empty;
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} + {1} {2}", rule.ActionClassification, rule.ProbabilityImpact, probabilityStatus));
                }

                // Remove new line from end
                sb.Remove(sb.Length - Environment.NewLine.Length, Environment.NewLine.Length);

                _logHelper.AppendLine(sb.ToString());
            }
            else
            {
                _logHelper.AppendLine(" No Token Context Rules applied.");
            }
        }

        private void LogAppliedDerivedInfluenceRules(List<DerivedInfluenceRuleSet> appliedRules)
        {
            if (appliedRules.Count > 0)
            {
                _logHelper.AppendLine(" Derived Influence Rules Applied:");
                var sb = new StringBuilder();
                foreach (DerivedInfluenceRuleSet rule in appliedRules)
                {
                    sb.Append("  - ");
                    // Confidence is printed only when both the operator and the value are set,
                    // which are the same cases in which the filter actually compares values.
                    if (rule.TokenConfidence.HasValue && rule.TokenConfidenceOperator.HasValue)
                    {
                        string tokenConfidenceOperator = GetOperator(rule.TokenConfidenceOperator.Value);
                        string tokenConfidence = rule.TokenConfidence.Value.ToString(CultureInfo.InvariantCulture);
                        sb.AppendFormat("Token Confidence {0} {1}, ", tokenConfidenceOperator, tokenConfidence);
                    }

                    string probabilityStatus = rule.ProbabilityImpactType == ProbabilityImpactType.MinusConfidence ? "- Confidence" : string.Empty;
                    // The relative direction (Next or Previous) leads the line, followed by the
                    // classification and the configured impact.
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} line {1} + {2} {3}", rule.RelativeLine.ToString(), rule.ActionClassification, rule.ProbabilityImpact, probabilityStatus));
                }

                // Remove new line from end
                sb.Remove(sb.Length - Environment.NewLine.Length, Environment.NewLine.Length);

                _logHelper.AppendLine(sb.ToString());
            }
            else
            {
                _logHelper.AppendLine(" No Derived Influence Rules applied.");
            }
        }
    }
}
