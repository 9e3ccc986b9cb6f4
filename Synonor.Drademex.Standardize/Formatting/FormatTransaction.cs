/*
 * Entry point for formatting one input within a session. Format runs the process manager and then
 * records the result's events, lines and a sampling entry in the session. The manager is static,
 * created once under a double-checked lock and shared by every transaction. Each run gets a new
 * resource snapshot of the session's current settings.
 */
using System;
using log4net;
using Synonor.Drademex.Standardize.Formatting.Validators;

namespace Synonor.Drademex.Standardize.Formatting
{
    public class FormatTransaction
    {
        #region Constructor

        internal FormatTransaction(FormatSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            _session = session;
        }

        #endregion

        #region Fields

        private log4net.ILog _log = LogManager.GetLogger(typeof(FormatTransaction));

        private FormatSession _session;
        private static object _threadLock = new object();
        private static IFormatProcessManager _processManager;

        #endregion

        #region Methods

        /// <summary>
        /// A null input throws before any work; the session is updated only after formatting
        /// returns, so an exception during formatting records nothing.
        /// </summary>
        public IFormatResult Format(IFormatInput formatInput)
        {
            if (formatInput == null)
            {
                throw new ArgumentNullException("formatInput");
            }

            IFormatResult formatResult = StartFormattingProcess(formatInput);

            _session.AddMultipleEvents(formatResult.EventList, formatResult.FormattedLines);
            _session.AddSamplingResult(formatInput, formatResult);

            return formatResult;
        }

        internal FormatResource GetNonContextResource()
        {
            return new FormatResource(_session.FormatSeverityEvents, _session.FormatConfigurations, _session.LayoutNominations, _session.Length, _session.NumberOfLine);
        }

        private IFormatResult StartFormattingProcess(IFormatInput formatInput)
        {
            _log.Debug("Start Process Formatting");

            if (_processManager == null)
            {
                lock (_threadLock)
                {
                    if (_processManager == null)
                    {
                        _processManager = new FormatProcessManager();
                    }
                }
            }

            return _processManager.ProcessFormatting(this, formatInput);
        }
        #endregion
    }
}
