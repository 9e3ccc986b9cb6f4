/*
 * Collects a step's debug text in a buffer and writes it to log4net as one entry. Every append
 * first checks IsDebugEnabled, so nothing is buffered while debug is off. SaveLog adds a closing
 * separator, writes the buffer at Debug level and clears it, so the helper can start a new
 * section. A private lock serializes access to the buffer.
 */
using System;
using System.Globalization;
using System.Text;
using log4net;

namespace Synonor.Drademex.Standardize.Formatting
{
    internal class LogHelper
    {
        #region private const
        private const string StringProcessSeparator = "----------------------------------------";
        #endregion

        private ILog _log;
        private StringBuilder _logBuilder;
        private object _logBuilderLock = new object();

        /// <summary>
        /// The heading with the type's name is written only if debug is on when the helper is
        /// built.
        /// </summary>
        public LogHelper(Type typeName, ILog logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            lock (_logBuilderLock)
            {
                _log = logger;
                _logBuilder = new StringBuilder();

                if (!_log.IsDebugEnabled) return;

                _logBuilder.AppendLine();
                _logBuilder.AppendLine(StringProcessSeparator);
                _logBuilder.AppendFormat("[{0}]", typeName.Name).AppendLine();
            }
        }

        public void AppendTaskHeader(string taskName)
        {
            if (!_log.IsDebugEnabled) return;

            lock (_logBuilderLock)
            {
                _logBuilder.AppendLine();
                _logBuilder.AppendFormat("{0}:", taskName).AppendLine();
            }
        }

        public void AppendLineFormat(string format, params object[] parameters)
        {
            if (!_log.IsDebugEnabled) return;

            lock (_logBuilderLock)
            {
                _logBuilder.AppendFormat(CultureInfo.InvariantCulture, format, parameters).AppendLine();
            }
        }

        /// <summary>
        /// No arguments, or a null array, give a blank line; otherwise the arguments are joined
        /// with ", ".
        /// </summary>
        public void AppendLine(params object[] parameters)
        {
            if (!_log.IsDebugEnabled) return;

            lock (_logBuilderLock)
            {
                if (parameters == null || parameters.Length == 0)
                {
                    _logBuilder.AppendLine();
                }
                else
                    _logBuilder.AppendLine(string.Join(", ", parameters));
            }
        }

        /// <summary>
        /// Each call appends another closing separator to the buffer before returning its text.
        /// </summary>
        public override string ToString()
        {
            if (!_log.IsDebugEnabled) return string.Empty;

            lock (_logBuilderLock)
            {
                _logBuilder.AppendLine(StringProcessSeparator);
                return _logBuilder.ToString();
            }
        }

        public void SaveLog()
        {
            if (!_log.IsDebugEnabled) return;

            lock (_logBuilderLock)
            {
                _logBuilder.AppendLine(StringProcessSeparator);
                _log.Debug(_logBuilder.ToString());
                _logBuilder.Clear();
            }
        }

        /// <summary>
        /// Writes two lines: the numeric value through the int overload, then the enum's name after
        /// " ~ ".
        /// </summary>
        internal void AppendEventNumber(EventType eventValue)
        {
            if (!_log.IsDebugEnabled) return;

            AppendEventNumber((int)eventValue);
            AppendLineFormat(" ~ {0}", eventValue);
        }

        internal void AppendEventNumber(int eventNumber)
        {
            if (!_log.IsDebugEnabled) return;

            AppendLineFormat("Raising event: {0}", eventNumber.ToString(CultureInfo.InvariantCulture));
        }
    }
}
