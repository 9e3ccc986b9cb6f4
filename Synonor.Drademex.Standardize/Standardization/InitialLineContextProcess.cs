/*
 * Seeds InitialLineContext probabilities for lines with a null or empty classification. It uses
 * the configured context whose Group equals the number of such lines. Each of those lines is
 * numbered from 1 in matrix order. For every configured classification name, the line gets the
 * score that the context defines at its position. When that score is null, any earlier
 * InitialLineContext probability for the pair is removed. PreExecute and PostExecute dump the work
 * in progress at debug level, and PostExecute saves the log.
 */
using Synonor.Drademex.Standardize.Model;
using log4net;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal class InitialLineContextProcess : ProcessBase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(InitialLineContextProcess));

        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(InitialLineContextProcess), _log);

        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, Model.IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            //Get number of line to filter
            IEnumerable<LineClassificationNode> lines = workInProgress.GetLineProbabilityMatrix().Where(l => string.IsNullOrEmpty(l.Classification));
            // The lazy query is enumerated here for the count and again by the loop below.
            int numberOfLine = lines.Count();
            //Get the Dictionary of line context
            ReadOnlyDictionary<string, InitialLineContext> initialLineContexts = configuration.InitialLineContextContainer.InitialLineContexts;

            //Get the Dictionary of line scores
            ReadOnlyDictionary<string, LineClassification> classifications = configuration.LineClassifications;

            //Get list of classification name
            List<string> classificationNames = new List<string>();
            foreach (KeyValuePair<string, LineClassification> item in classifications)
            {
                classificationNames.Add(item.Value.Name);
            }

            InitialLineContext initialLineContext = null;
            // initialLineContext stays null when there are no such lines or no context has a
            // matching Group. Example: 3 unclassified lines select the context with Group 3. If
            // there is none, every value below is null and only removals happen.
            if (numberOfLine > 0)
            {
                //in case the Initial line contexts have a context with duplicated numbers, it doesn't matter which one will be expanded.
                initialLineContext = initialLineContexts.Values.FirstOrDefault(i => i.Group == numberOfLine);
            }

            //Each line
            int index = 1;
            foreach (LineClassificationNode line in lines)
            {
                //for each classification name
                foreach (string s in classificationNames)
                {
                    try
                    {
                        // Example: the second line and classification "X" read
                        // LineContextRules[2].InitialScores["X"].Score. A missing position or
                        // classification key throws KeyNotFoundException, which is caught below.
                        int? val = initialLineContext != null ? initialLineContext.LineContextRules[(uint)index].InitialScores[s].Score : default(int?);
                        if (val.HasValue)
                        {
                            workInProgress.SetLineProbability((int)line.LineNumber, s, val.Value, ClassificationProbabilityType.InitialLineContext);
                        }
                        else
                        {
                            workInProgress.RemoveLineProbability((int)line.LineNumber, s, ClassificationProbabilityType.InitialLineContext);
                        }
                    }
                    catch (KeyNotFoundException e)
                    {
                        // When a key is missing, that line and classification keep whatever
                        // InitialLineContext probability they had. This differs from a null score,
                        // which removes the probability.
                        _log.Debug(e.Message);
                    }
                }

                // The index advances once per line, giving 1-based positions that are cast to uint
                // to look up the context rules.
                index++;
            }

            return workInProgress;
        }

        internal override void PreExecute(INonContextResource nonContextResource, Model.IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Pre-execution");
            _logHelper.AppendLine(_log.IsDebugEnabled ? workInProgress.ToString() : string.Empty);
            base.PreExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        internal override void PostExecute(INonContextResource nonContextResource, Model.IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Post-execution");
            _logHelper.AppendLine(_log.IsDebugEnabled ? workInProgress.ToString() : string.Empty);
            _logHelper.SaveLog();
            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }
    }
}
