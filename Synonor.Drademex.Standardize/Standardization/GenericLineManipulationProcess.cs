/*
 * Runs the configured generic manipulation rules over lines that are not blank and have no
 * classification. DoExecute scopes the lines and loads the rules. If either set is empty, it
 * returns the work in progress unchanged. Otherwise it attaches each scoped line's contributed
 * tokens under LineManipulationTokensKey. It then passes the same key to TryManipulateLines for
 * every rule, so the tokens must be attached before any manipulation runs. ManipulateLines sets
 * the _isManipulated flag, and DoExecute reads it afterwards to decide whether to log the changed
 * lines. The messages collected in _logHelper are written out by PostExecute.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Globalization;
using Synonor.Drademex.Standardize.Model;

namespace Synonor.Drademex.Standardize.Standardization
{
    internal class GenericLineManipulationProcess : ProcessBase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(GenericLineManipulationProcess));
        /// <summary>
        /// AddManipulationTokens stores tokens under this key and TryManipulateLines reads them
        /// back under it, so both must use the same value.
        /// </summary>
        internal const string LineManipulationTokensKey = "GenericLineManipulation";

        private ProcessLogHelper _logHelper = new ProcessLogHelper(typeof(GenericLineManipulationProcess), _log);

        /// <summary>
        /// This is instance state shared by two methods. ManipulateLines resets and sets it, and
        /// DoExecute reads it right after that call.
        /// </summary>
        private bool _isManipulated = false;

        internal override IStandardizeWorkInProgress DoExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            var inScopeLines = FindInScopeLines(workInProgress);
            // This is a lazy projection over the scoped list. It becomes a separate list only when
            // ManipulateLines copies it.
            var scopedLineNumbers = inScopeLines.Select(e => e.LineNumber);
            if (!inScopeLines.Any())
            {
                _logHelper.AppendLine("No line in scope, line manipulation is not executed");
                return workInProgress;
            };

            var manipulations = LoadManipulationRules(configuration);
            if (!manipulations.Any())
            {
                _logHelper.AppendLine("No manipulation rules, line manipulation is not executed");
                return workInProgress;
            }

            // This must run before ManipulateLines, because the manipulation looks up tokens under
            // LineManipulationTokensKey.
            AddManipulationTokens(inScopeLines);

            var updatedLineNumbers = ManipulateLines(nonContextResource, manipulations, transactionInput, workInProgress, scopedLineNumbers);

            if (_isManipulated)
            {
                _logHelper.AppendLine().AppendLineFormat("Scoped line changes after manipulation: {0}", string.Join(",", updatedLineNumbers));
                _logHelper.AppendTaskHeader("Lines after manipulation");
                foreach (var updatedLineNumber in updatedLineNumbers)
                {
                    // Logs each line number returned by the last successful rule, with the content
                    // the work in progress now holds for that line.
                    _logHelper.AppendLineFormat(" Line {0}: \"{1}\"", updatedLineNumber.ToString(CultureInfo.InvariantCulture), workInProgress.GetLineProbabilityMatrix()[updatedLineNumber].LineContent);
                }
            } else
            {
                _logHelper.AppendLine("No manipulation performed.");
            }

            return workInProgress;
        }

        internal override void PreExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Pre-execution");
            // The full work-in-progress dump is built only at debug level. Otherwise an empty line
            // is appended.
            _logHelper.AppendLine(_log.IsDebugEnabled ? workInProgress.ToString() : string.Empty);
            base.PreExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        internal override void PostExecute(INonContextResource nonContextResource, IConfiguration configuration, IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Post-execution");
            _logHelper.AppendLine(_log.IsDebugEnabled ? workInProgress.ToString() : string.Empty);
            // Writes out everything collected in _logHelper during this run before the base
            // post-processing.
            _logHelper.SaveLog();
            base.PostExecute(nonContextResource, configuration, transactionInput, workInProgress);
        }

        private static IEnumerable<Manipulation> LoadManipulationRules(IConfiguration configuration)
        {
            // Rules run in ascending ExecutionOrder, so the dictionary's own order is never relied
            // on. The query is lazy, so Any, Count and the loop each read the configuration again.
            return configuration.GenericManipulationContainer.Manipulations.Values.OrderBy(e => e.ExecutionOrder);
        }

        private IEnumerable<LineClassificationNode> FindInScopeLines(IStandardizeWorkInProgress workInProgress)
        {
            _logHelper.AppendTaskHeader("Line scoping");
            var probabilityMatrix = workInProgress.GetLineProbabilityMatrix();
            IList<LineClassificationNode> inScopeLines = new List<LineClassificationNode>();
            foreach (var line in probabilityMatrix)
            {
                // Blank lines are logged as skipped and dropped before the classification check.
                if (string.IsNullOrWhiteSpace(line.LineContent))
                {
                    _logHelper.AppendLineFormat(" Line {0} is null, empty or white space, skipping line: \"{1}\"",
                            line.LineNumber.ToString(CultureInfo.InvariantCulture), line.LineContent);
                    continue;
                }

                if (line.IsClassified)
                {
                    _logHelper.AppendLineFormat(" Line {0} is not in scope: \"{1}\"",
                            line.LineNumber.ToString(CultureInfo.InvariantCulture), line.LineContent);
                }
                else
                {
                    _logHelper.AppendLineFormat(" Line {0} is in scope: \"{1}\"",
                            line.LineNumber.ToString(CultureInfo.InvariantCulture), line.LineContent);
                    inScopeLines.Add(line);
                }
            }
            return inScopeLines;
        }

        private void AddManipulationTokens(IEnumerable<LineClassificationNode> inScopeLines)
        {
            foreach (var inScopeLine in inScopeLines)
            {
                var tokens = inScopeLine.ContributtedToken;
                // The int value is used only for the log header. Convert.ToInt32 throws
                // OverflowException for a value above int.MaxValue.
                var lineNumber = System.Convert.ToInt32(inScopeLine.LineNumber);
                _logHelper.AppendTaskHeader(string.Format(CultureInfo.InvariantCulture, "[ Line {0} ]", lineNumber.ToString(CultureInfo.InvariantCulture)));
                _logHelper.AppendLineFormat(" Line Content: {0}", inScopeLine.LineContent);
                _logHelper.AppendLineFormat(" Best Fit Pattern: {0}", string.Join(string.Empty, tokens.Select(t => t.PatternValue)));
                // The line's own contributed tokens, logged above as its best-fit pattern, become
                // the input that the manipulation rules match against.
                inScopeLine.AddTransformationTokens(LineManipulationTokensKey, tokens);
            }
        }

        private IEnumerable<uint> ManipulateLines(INonContextResource nonContextResource, IEnumerable<Manipulation> manipulations,
            IStandardizeTransactionInput transactionInput, IStandardizeWorkInProgress workInProgress, IEnumerable<uint> scopedLineNumbers)
        {
            // This starts as a copy of the scoped numbers. Each successful rule replaces it, so
            // the next rule sees the lines the previous rule returned. Example: with scope {3,4},
            // if rule 1 returns {3}, rule 2 receives {3}. A rule that fails leaves the set
            // unchanged.
            IEnumerable<uint> updatedLineNumbers = new List<uint>(scopedLineNumbers);
            _logHelper.AppendTaskHeader("Match and Manipulate");
            _logHelper.AppendLineFormat("- Total rules: {0}", manipulations.Count());
            _isManipulated = false;
            foreach (var manipulation in manipulations)
            {
                IEnumerable<uint> updatedLineNumbers0 = null;
                if (workInProgress.TryManipulateLines(LineManipulationTokensKey, manipulation, updatedLineNumbers, out updatedLineNumbers0))
                {
                    _logHelper.AppendLineFormat(" ~ Applied rule {0}: {1}", manipulation.ExecutionOrder, manipulation.DisplayPattern);
                    // Each event listed on the rule is raised once for each successful application
                    // of that rule.
                    foreach (var eventNumber in manipulation.EventNumbers)
                    {
                        Event evt = (Event)eventNumber;
                        AddEvent(evt, nonContextResource, transactionInput, workInProgress);
                        _logHelper.AppendEventNumber((Event)eventNumber);
                    }
                    _isManipulated = true;
                    updatedLineNumbers = updatedLineNumbers0;
                }
            }
            // One LinesResequenced event is raised when at least one rule applied, however many
            // rules applied.
            if (_isManipulated)
            {
                _logHelper.AppendEventNumber(Event.LinesResequenced);
                AddEvent(Event.LinesResequenced, nonContextResource, transactionInput, workInProgress);
            }
            return updatedLineNumbers;
        }

    }
}
