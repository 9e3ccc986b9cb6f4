/*
 * Runs one formatting pass and packs its outcome into a result. ProcessFormatting takes a fresh
 * resource snapshot from the transaction and runs a new FormatLayoutProcess on a new
 * work-in-progress. It then copies the applied layout name, size limits, formatted lines and
 * events into a FormatResult. With debug logging on, it also writes the lines and the event type
 * ids, grouped by the type that raised them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using log4net;

namespace Synonor.Drademex.Standardize.Formatting
{
    internal class FormatProcessManager : IFormatProcessManager
    {
        #region Private Fields

        private readonly ILog _log = LogManager.GetLogger(typeof(FormatProcessManager));

        #endregion

        #region Public Methods

        public override IFormatResult ProcessFormatting(FormatTransaction transaction, IFormatInput formatInput)
        {
            return ExecuteFormatProcess(transaction, formatInput);
        }

        #endregion

        #region Private Methods

        private FormatResult ExecuteFormatProcess(FormatTransaction transaction, IFormatInput formatInput)
        {
            FormatResource nonContextResource = transaction.GetNonContextResource();
            // A new process per call keeps its per-run fields and log buffer separate between
            // calls, since one manager is shared by all transactions.
            FormatProcessBase layoutProcess = new FormatLayoutProcess();
            IFormatWorkInProgress workInProgress = layoutProcess.Execute(nonContextResource, formatInput, new FormatWorkInProgress());

            return PrepareFormatResult(workInProgress, nonContextResource);
        }

        private FormatResult PrepareFormatResult(IFormatWorkInProgress workInProgress, IFormatResource nonContextResource)
        {
            FormatResult result = new FormatResult();
            result.AppliedLayout = workInProgress.AppliedLayout;
            result.FormatMaxLength = nonContextResource.Length;
            result.FormatMaxLine = nonContextResource.NumberOfLine;

            var events = workInProgress.Events;

            // Lines arrive in ascending line number, already renumbered from zero by the layout
            // step.
            foreach (var formattedLine in workInProgress.FormattedLines)
            {
                result.InsertFormattedLine(formattedLine);
            }

            // Only the event values are passed on; the raising type is used just for the debug log
            // below.
            result.InsertEvents(events.Select(e => e.Value));

            if (_log.IsDebugEnabled)
            {
                StringBuilder logBuilder = new StringBuilder(Environment.NewLine);
                logBuilder.AppendLine("[ Formatted Result ]");
                for (int lineNumber = 0; lineNumber < workInProgress.FormattedLines.Count; lineNumber++)
                {
                    logBuilder.AppendFormat(CultureInfo.InvariantCulture, " Line {0}: \"{1}\"", lineNumber, workInProgress.FormattedLines[lineNumber]).AppendLine();
                }
                logBuilder.AppendLine();

                var eventMapsByConsumers = events.GroupBy(e => e.Key);
                foreach (var eventMapByConsumer in eventMapsByConsumers)
                {
                    var eventsRaisedByProvider = eventMapByConsumer.Select(
                        e => e.Value.TypeId.ToString(CultureInfo.InvariantCulture));
                    string providerEvents = string.Join(",", eventsRaisedByProvider);
                    string consumerIdentifier = eventMapByConsumer != null ? eventMapByConsumer.Key.Name : "Null";
                    logBuilder.AppendFormat("{0} raise events {1}", consumerIdentifier, providerEvents);
                    logBuilder.AppendLine();
                }
                _log.Debug(logBuilder.ToString());
            }

            return result;
        }
        #endregion
    }
}
