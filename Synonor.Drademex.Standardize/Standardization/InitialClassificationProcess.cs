/*
 * Gives lines an initial classification by regular expression. Each classification rule is tried
 * in turn against every line that is not explicitly classified. A match on a line that does not
 * yet report a classification sets that rule's classification. A match on a line that already
 * reports one changes nothing and only raises the multiple flag. At most one
 * AppliedInitialClassification event and one MultipleInitialClassificationOnSameLine event are
 * added per run, and then the log is saved.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Globalization;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal class InitialClassificationProcess : ProcessBase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(InitialClassificationProcess));

        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(InitialClassificationProcess), _log);

        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, Model.IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            bool applied = false, multiple = false;
            foreach (RegexModificationRule rule in nonContextResource.ClassificationRules)
            {
                // The line set is read again for every rule. Explicitly classified lines are never
                // tested.
                IEnumerable<LineClassificationNode> nodes = workInProgress.GetLineProbabilityMatrix().Where(line => !line.IsExplicitClassification);
                foreach (LineClassificationNode node in nodes)
                {
                    bool success = rule.RegularExpression.IsMatch(node.LineContent);
                    if (success)
                    {
                        // An existing classification is never overwritten here. The extra match is
                        // recorded only through the multiple flag.
                        if (node.IsClassified)
                        {
                            multiple = true;
                        }
                        else
                        {
                            workInProgress.SetClassificationForLine(node.LineNumber, rule.ClassificationName);
                            applied = true;
                        }
                    }

                    // The result of every rule-and-line test is logged only at debug level, and
                    // each test gets its own entry.
                    if (_log.IsDebugEnabled)
                    {
                        _logHelper.AppendLineFormat("Pattern: {0}, LineContent: {1}, Success: {2}",
                              rule.RegularExpression.ToString(), node.LineContent, success.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }

            // The events are raised after all rules have run, so at most one of each is added
            // however many lines were affected.
            if (applied)
            {
                _logHelper.AppendEventNumber(Event.AppliedInitialClassification);
                AddEvent(Event.AppliedInitialClassification, nonContextResource, transactionInput, workInProgress);
            }

            if (multiple)
            {
                _logHelper.AppendEventNumber(Event.MultipleInitialClassificationOnSameLine);
                AddEvent(Event.MultipleInitialClassificationOnSameLine, nonContextResource, transactionInput, workInProgress);
            }
            _logHelper.SaveLog();
            return workInProgress;
        }
    }
}
