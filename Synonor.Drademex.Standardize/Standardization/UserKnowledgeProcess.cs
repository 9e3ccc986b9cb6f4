using System;
using System.Collections.Generic;
using System.Linq;
using Synonor.Drademex.Standardize.Model;
using log4net;

namespace Synonor.Drademex.Standardize.Standardization
{
    /// <summary>
    /// A proces that uses user knowledge to adjust the probabilities of classifications 
    /// </summary>
    internal class UserKnowledgeProcess : ProcessBase
    {
        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(UserKnowledgeProcess), _log);

        /// <summary>
        /// The implementation of the pre-execution of a process
        /// </summary>
        /// <param name="nonContextResource">The instance of NonContextResource</param>
        /// <param name="configuration">The layout configuration</param>
        /// <param name="transactionInput">The standardize input data</param>
        /// <param name="workInProgress">The data from the current process and a bridge that will be handed off to the future processes</param>
        /// <remarks>Implements Step 1a of User Knowledge</remarks>
        internal override void PreExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Pre-execution");

            // add line probability matrix to the log 
            _logHelper.AppendLine(_log.IsDebugEnabled ? workInProgress.ToString() : string.Empty);
            
            // The matrix is logged before the base step runs, so the log shows the probabilities
            // before any user knowledge is applied.
            base.PreExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }
        
        /// <summary>
        /// The implementation of the main execution of the process
        /// </summary>
        /// <param name="nonContextResource">The instance of NonContextResource</param>
        /// <param name="configuration">The layout configuration</param>
        /// <param name="transactionInput">The standardize input data</param>
        /// <param name="workInProgress">The data from the current process and a bridge that will be handed off to the future processes</param>
        /// <returns>Work in progress that contains the new liveness probablities</returns>
        /// <remarks>Implements Step 2 of User Knowledge</remarks>
        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            // get all unclassified lines in the probability matrix
            var linesUnClassified = workInProgress.GetLineProbabilityMatrix().Where(lineNode => !lineNode.IsClassified);
            // Deferred query: it is re-evaluated on each use, so the neighbour lookups see the
            // unclassified lines as they stand at that moment, not a snapshot taken here.
            var unclassifiedLinesNumbers = linesUnClassified.Select(lineNode => lineNode.LineNumber);

            // Only lines that were unclassified on entry are walked; a line the user hint names
            // may itself be classified, but neighbours are found only among unclassified line
            // numbers.
            foreach (LineClassificationNode lineNode in linesUnClassified)
            {
                // A line with no user influence classification has no knowledge to apply and no
                // log entry is written for it.
                if (string.IsNullOrEmpty(lineNode.UserInfluenceClassification))
                {
                    continue;
                }

                // get the user knowledge definitions that have the same classification and level of influence similar to the unclassified 
                IEnumerable<UserKnowledgeDefinition> knowledgeDefinitions =
                    nonContextResource.UserKnowledgeDefinitions.Where(
                        knowledge => knowledge.Classification.Equals(lineNode.UserInfluenceClassification, StringComparison.OrdinalIgnoreCase) &&
                                     (int) knowledge.InfluenceLevel == (int) lineNode.UserInfluenceType);

                // Every matching definition is applied in turn, so several definitions for the
                // same classification and level each add their own update, possibly to different
                // lines.
                foreach (UserKnowledgeDefinition knowledgeDefinition in knowledgeDefinitions)
                {
                    bool doApply = false;
                    // Stays zero unless a target is found; doApply guards its use, so line zero is
                    // never updated by default.
                    uint lineToInfluence = 0;

                    switch (knowledgeDefinition.TargetLine)
                    {
                        // Current always applies, to the hinted line itself.
                        case TargetLine.Current:
                            doApply = true;
                            lineToInfluence = lineNode.LineNumber;
                            break;
                        case TargetLine.Next:
                            // Next and Previous apply only when the scope strategy finds a
                            // neighbouring unclassified line; if none exists the definition is
                            // skipped rather than raising an error.
                            doApply = TargetLineStrategyFactory.Scope.TryGetNextLine(unclassifiedLinesNumbers, lineNode.LineNumber, out lineToInfluence);
                            break;
                        case TargetLine.Previous:
                            doApply = TargetLineStrategyFactory.Scope.TryGetPreviousLine(unclassifiedLinesNumbers, lineNode.LineNumber, out lineToInfluence);
                            break;
                        default:
                            // An unrecognised TargetLine value stops the whole process instead of
                            // being ignored silently.
                            throw new StandardizeException("Invalid target line in user knowledge.");
                    }

                    if (doApply)
                    {
                        // update the probabilities of the target line here
                        workInProgress.UpdateLineProbability(
                            (int) lineToInfluence,
                            knowledgeDefinition.InfluenceTarget,
                            knowledgeDefinition.Confidence,
                            ClassificationProbabilityType.UserKnowledge);
                    }
                }


                // Count() runs the definition query again; the figure is the number of matching
                // definitions, not the number actually applied.
                _logHelper.AppendLineFormat(
                       "Found {0} User Knowledge for {1}.",
                       knowledgeDefinitions.Count(),
                       lineNode.UserInfluenceClassification
                       );
            }
            
            return workInProgress;
        }

        /// <summary>
        /// The implementation of the post-execution of a process
        /// </summary>
        /// <param name="nonContextResource">The instance of NonContextResource</param>
        /// <param name="configuration">The layout configuration</param>
        /// <param name="transactionInput">The standardize input data</param>
        /// <param name="workInProgress">The data from the current process and a bridge that will be handed off to the future processes</param>
        internal override void PostExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Post-execution");

            // add line probability matrix to the log 
            _logHelper.AppendLine(_log.IsDebugEnabled ? workInProgress.ToString() : string.Empty);
            // The log is saved only here; if DoExecute throws, the entries gathered so far are not
            // saved by this class.
            _logHelper.SaveLog();

            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        /// <summary>
        /// Logger instance
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(UserKnowledgeProcess));
    }
}
