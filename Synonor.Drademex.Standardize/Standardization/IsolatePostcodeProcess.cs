/*
 * Picks the single most likely postcode token from the address lines, moves it out of its line
 * into the isolated tokens and the postcode atomic components, and flags low confidence. DoExecute
 * ranks lines by CalculateLineTotalProbability through FindLineWithHighestProbability, takes the
 * best Postcode token on the winning line and rewrites that line without it. It then runs three
 * confidence checks that together raise at most one LowConfidenceOnPostcodeIsolation event.
 * Whatever was chosen, every Postcode token is then removed from every line, so later processes
 * see none. Log text builds up in _logHelper during DoExecute and is written out in PostExecute.
 */
using Synonor.Drademex.Standardize.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal class IsolatePostcodeProcess : ProcessBase
    {
        /// <summary>
        /// Floor for the chosen line's Postcode probability plus the chosen token's probability; a
        /// sum below 25 flags low confidence, while exactly 25 passes.
        /// </summary>
        private const int PostcodeProbabilityConfidenceThreshold = 25;
        /// <summary>
        /// Minimum gap between the two best-scoring Postcode tokens across all lines; a gap under
        /// 10 marks the choice as ambiguous.
        /// </summary>
        private const int PostcodeProbabilityDifferenceThreshold = 10;
                
        private static readonly ILog _log = LogManager.GetLogger(typeof(IsolatePostcodeProcess));

        /// <summary>
        /// Matched against Token.Name to pick postcode tokens, used as the key for line
        /// classification probabilities, and matched against LineClassification.Name to find the
        /// atomic components.
        /// </summary>
        private const string PostcodeClassificationName = "Postcode";
        /// <summary>
        /// Prefix for atomic component names, so a component named X is stored as Postcode.X.
        /// </summary>
        private const string AtomicComponentPrefix = "Postcode.";

        /// <summary>
        /// Per-instance buffer that DoExecute appends to and PostExecute saves.
        /// </summary>
        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(IsolatePostcodeProcess), _log);

        public IsolatePostcodeProcess() : base() { }

        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            // Null when no line carries a Postcode token; that skips isolation and the events, but
            // not the token removal at the end.
            LineClassificationNode lineWithHighestProbability = FindLineWithHighestProbability(workInProgress);

            Token postcode = null;
            bool raiseEvent = false;
            if (lineWithHighestProbability != null)
            {
                IList<Token> postcodeTokens = lineWithHighestProbability.FoundToken.Where(t => t.Name == PostcodeClassificationName).ToList();
                if (postcodeTokens.Count > 0)
                {
                    if (postcodeTokens.Count > 1)
                    {
                        // Example: probabilities 30, 45 and 45 keep both 45s, and LastOrDefault
                        // takes the later of them.
                        int maxTokenProbability = postcodeTokens.Max(t => t.Probability);
                        // Pick the last one since Heart of Address will most likey be on the right side of the line.
                        postcode = postcodeTokens.Where(t => t.Probability == maxTokenProbability).LastOrDefault();
                    }
                    else
                    {
                        // Only one postcode token found.
                        postcode = postcodeTokens.First();
                    }

                    if (postcode != null)
                    {
                        workInProgress.AddIsolatedTokens(Convert.ToInt32(lineWithHighestProbability.LineNumber), postcode);
                        // Replace drops every occurrence of the postcode text in the line, not
                        // just the one at the token's position, and TrimWordSeperator then tidies
                        // the separators left behind.
                        string newLineContent = lineWithHighestProbability.LineContent.Replace(postcode.Content, string.Empty);
                        newLineContent = TokenizationHelper.TrimWordSeperator(newLineContent);
                        workInProgress.SetLineContent(Convert.ToInt32(lineWithHighestProbability.LineNumber), newLineContent);

                        //Get atomic component out of Postcode Classification.
                        LineClassification postcodeClassification = configuration.LineClassifications.Values
                                                                   .FirstOrDefault(c => c.Name == PostcodeClassificationName);
                        // Without a Postcode classification in the configuration no atomic
                        // components are added, but the isolated token and the rewritten line
                        // still stand.
                        if (postcodeClassification != null)
                        {
                            foreach (string atomicComponent in postcodeClassification.AtomicComponents)
                            {
                                // Every atomic component of the classification receives the whole
                                // postcode text; nothing is split between them.
                                ClassifiedLineItem atomicLine = new ClassifiedLineItem(AtomicComponentPrefix + atomicComponent, postcode.Content);
                                workInProgress.AddAtomicComponents(atomicLine);
                            }
                        }

                        // Scores the chosen token against the line's entry in its classification
                        // probability table, not against the summed total that was used to rank
                        // the lines.
                        if(PostcodeLineBelowConfidenceThreshold(lineWithHighestProbability, postcode.Probability))
                        {
                            raiseEvent = true;
                            _logHelper.AppendLine("Postcode token with highest confidence is below threshold level.");
                        }
                    }

                    // Runs over every line, not only the chosen one, so two strong postcodes on
                    // different lines also count as ambiguous.
                    if(TwoHighestBelowThreshold(workInProgress))
                    {
                        raiseEvent = true;
                        _logHelper.AppendLine("Confidence gap between two best postcode tokens tokens are below threshold level.");
                    }

                    // Level holds the configuration's type; falling back to the global
                    // configuration counts as low confidence on its own, whatever the token scores
                    // are.
                    if (configuration.Level == typeof(GlobalConfiguration))
                    {
                        raiseEvent = true;
                        _logHelper.AppendLine("Global Configuration is used to perform Postcode isolation.");
                    }

                    // The event is added once even when several checks fire; the log lines above
                    // record which ones did.
                    if (raiseEvent)
                    {
                        AddEvent(Event.LowConfidenceOnPostcodeIsolation, nonContextResource, transactionInput, workInProgress);
                        _logHelper.AppendEventNumber(Event.LowConfidenceOnPostcodeIsolation);
                    }

                    _logHelper.AppendTaskHeader("Found postcode line").AppendLine(lineWithHighestProbability.LineNumber.ToString(CultureInfo.InvariantCulture));
                    _logHelper.AppendTaskHeader("Found postcode tokens");
                    foreach (var postcodeToken in postcodeTokens)
                    {
                        _logHelper.AppendLine(postcodeToken);
                        // Logged for every candidate token, using the same line-table sum that the
                        // confidence threshold test uses.
                        int finalPostcodeProbability = GetFinalPostcodeProbability(lineWithHighestProbability, postcodeToken.Probability);
                        string output = "Final postcode probability: " + finalPostcodeProbability;
                        _logHelper.AppendLine(output);
                    }
                    _logHelper.AppendTaskHeader("Isolated postcode");
                    _logHelper.AppendLine(postcode);
                }
            }
            else
            {
                _logHelper.AppendTaskHeader("No postcode line found");
            }

            // Remove found postcode tokens.
            foreach (var lineClassificationNode in workInProgress.GetLineProbabilityMatrix())
            {
                int lineNumber = Convert.ToInt32(lineClassificationNode.LineNumber);
                // Collected into a list first, so that RemoveFoundToken does not change the token
                // sequence while it is being walked.
                IList<Token> postcodeTokens = lineClassificationNode.FoundToken.Where(t => t.Name == PostcodeClassificationName).ToList();
                foreach (var token in postcodeTokens)
                {
                    // Runs whether or not a postcode was isolated, so candidates that were not
                    // picked are discarded too.
                    workInProgress.RemoveFoundToken(lineNumber, token.WordPosition);
                }
            }

            return workInProgress;
        }

        internal override void PostExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            // Writes the log accumulated during DoExecute before the base post-execution step
            // runs.
            _logHelper.SaveLog();

            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        /// <summary>
        /// Finds the line with the highest probabilities calculaing the combuned total of the combined token and classification with the
        /// same name.
        /// </summary>
        /// <param name="workInProgress">Object containing found tokens and classifications probabilities.</param>
        /// <returns></returns>
        private static LineClassificationNode FindLineWithHighestProbability(IStandardizeWorkInProgress workInProgress)
        {
            // Keeps the best line seen so far; lines without Postcode tokens score null and are
            // skipped.
            LineClassificationNode targetLine = null;
            foreach (LineClassificationNode lineClassificationNode in workInProgress.GetLineProbabilityMatrix())
            {
                int? newLineProbability = CalculateLineTotalProbability(lineClassificationNode);
                if (newLineProbability != null)
                {
                    if (targetLine != null)
                    {
                        // The current best is rescored on each pass; targetLine only ever holds a
                        // line whose score was non-null, so the cast always has a value.
                        int currentHighestLine = (int)CalculateLineTotalProbability(targetLine);
                        if (newLineProbability >= currentHighestLine)
                        {
                            targetLine = lineClassificationNode;
                        }
                    }
                    else
                    {
                        targetLine = lineClassificationNode;
                    }
                }
            }
            return targetLine;
        }

        /// <summary>
        /// Checks the top two postcode tokens come from the top two lines with their combined probabilities for the total (classification probability+token probability)
        /// </summary>
        /// <param name="workInProgress">Object containing found tokens and classifications probabilities.</param>
        /// <returns></returns>
        private static bool TwoHighestBelowThreshold(IStandardizeWorkInProgress workInProgress)
        {
            bool raiseTwoHighestBelowThresholdEvent = false;

            //add up probability for each token
            Dictionary<Token, int> tokenList = new Dictionary<Token, int>();
            foreach (LineClassificationNode lineClassificationNode in workInProgress.GetLineProbabilityMatrix())
            {
                foreach (var token in lineClassificationNode.FoundToken.Where(t => t.Name == PostcodeClassificationName))
                {
                    // Each token scores its line's Postcode total from GetTotalProbability plus
                    // its own probability; a line with no such total contributes 0.
                    int probablity = 0;
                    var lineClassification = lineClassificationNode.GetTotalProbability(PostcodeClassificationName);
                    if (lineClassification != null)
                        probablity = lineClassification.Value;
                    probablity += token.Probability;
                    tokenList.Add(token, probablity);
                }
            }

            // With one token or none there is no runner-up, so no ambiguity is reported.
            if (tokenList.Count > 1)
            {
                var highestTokens = tokenList.OrderByDescending(t => t.Value).Take(2);
                // Example: scores 70 and 62 leave a gap of 8, below 10, so the event is raised;
                // two equal top scores leave 0 and always raise it.
                if(highestTokens.ElementAt(0).Value - highestTokens.ElementAt(1).Value < PostcodeProbabilityDifferenceThreshold)
                {
                    raiseTwoHighestBelowThresholdEvent = true;
                }               
            }

            return raiseTwoHighestBelowThresholdEvent;
        }

        /// <summary>
        /// Sums every Postcode token on the line and adds the line's Postcode total only when at
        /// least one token exists; tokens of 15 and 20 with a total of 30 give 65, while a line
        /// with a total but no tokens gives null.
        /// </summary>
        private static int? CalculateLineTotalProbability(LineClassificationNode lineNode)
        {
            int totalProbability = 0;
            bool isFoundPostcodeTokenFound = false;
            foreach (Token token in lineNode.FoundToken.Where(t => t.Name == PostcodeClassificationName))
            {
                isFoundPostcodeTokenFound = true;
                totalProbability += token.Probability;
            }

            int? totalClassificationProbability = lineNode.GetTotalProbability(PostcodeClassificationName);
            if (isFoundPostcodeTokenFound && totalClassificationProbability != null)
            {
                totalProbability += totalClassificationProbability.Value;
            }

            if (isFoundPostcodeTokenFound)
            {
                return totalProbability;
            }
            return null;
        }

        private static bool PostcodeLineBelowConfidenceThreshold(LineClassificationNode lineWithHighestProbability, int tokenProbability)
        {
            // Example: a line entry of 10 plus a token of 12 makes 22, under 25, so true; 15 plus
            // 10 is exactly 25 and passes.
            if (GetPoscodeLineProbability(lineWithHighestProbability) + tokenProbability < PostcodeProbabilityConfidenceThreshold)
            {
                return true;
            }
            return false;
        }

        private static int GetPoscodeLineProbability(LineClassificationNode lineWithHighestProbability)
        {
            // A chosen line without a "Postcode" entry counts as zero.
            int lineProbability;
            if (lineWithHighestProbability.GetLineClassificationProbability().TryGetValue(PostcodeClassificationName, out lineProbability))
            {
                return lineProbability;
            }
            return 0;
        }

        private static int GetFinalPostcodeProbability(LineClassificationNode lineWithHighestProbability, int tokenProbability)
        {
            // Feeds only the log; it is the same sum that PostcodeLineBelowConfidenceThreshold
            // compares with 25.
            return GetPoscodeLineProbability(lineWithHighestProbability) + tokenProbability;
        }
    }

}
