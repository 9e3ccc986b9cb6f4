/*
 * Collects debug text for one process in a buffer and writes it to the given log4net logger as a
 * single entry. Every append first checks IsDebugEnabled, so with debug off nothing is stored. A
 * per-instance lock guards the builder. A block opens with a blank line, a separator and the type
 * name in brackets, grows through the Append methods, and SaveLog closes it with another
 * separator, logs it and clears the buffer.
 */
using Synonor.Drademex.Standardize.Model;
using log4net;

namespace Synonor.Drademex.Standardize.Standardization
{
    using System;
    using System.Globalization;
    using System.Text;

    internal class ProcessLogHelper
    {
        private const string StringProcessSeparator = "----------------------------------------";

        private ILog _log;
        private StringBuilder _logBuilder;
        /// <summary>
        /// Guards _logBuilder so that appends from several threads land as whole lines.
        /// </summary>
        private object _logBuilderLock = new object();
        
        public ProcessLogHelper(Type typeName, ILog logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            lock (_logBuilderLock)
            {
                _log = logger;
                _logBuilder = new StringBuilder();

                // The builder is created even when debug is off, but no header is written then.
                if (!_log.IsDebugEnabled)
                {
                    return;
                }

                _logBuilder.AppendLine();
                _logBuilder.AppendLine(StringProcessSeparator);
                _logBuilder.AppendFormat("[{0}]", typeName.Name).AppendLine();
            }
        }

        public ProcessLogHelper AppendTaskHeader(string taskName)
        {
            if (!_log.IsDebugEnabled)
            {
                return this;
            }

            lock (_logBuilderLock)
            {
                _logBuilder.AppendLine();
                _logBuilder.AppendFormat("{0}:", taskName).AppendLine();
            }

            return this;
        }

        public ProcessLogHelper AppendLineFormat(string format, params object[] parameters)
        {
            if (!_log.IsDebugEnabled)
            {
                return this;
            }

            lock (_logBuilderLock)
            {
                _logBuilder.AppendFormat(CultureInfo.InvariantCulture, format, parameters).AppendLine();
            }

            return this;
        }

        public ProcessLogHelper AppendLine(params object[] parameters)
        {
            if (!_log.IsDebugEnabled)
            {
                return this;
            }

            lock (_logBuilderLock)
            {
                if (parameters != null && parameters.Length > 0)
                {
                    // string.Join separates the values with a comma and a space, so
                    // AppendLine("Found token", token) writes "Found token, " followed by the
                    // token's text; calling it with no arguments writes a blank line.
                    _logBuilder.AppendLine(string.Join(", ", parameters));
                }
                else
                {
                    _logBuilder.AppendLine();
                }
            }

            return this;
        }

        public override string ToString()
        {
            if (!_log.IsDebugEnabled)
            {
                return String.Empty;
            }

            lock (_logBuilderLock)
            {
                // Appends a closing separator on every call, so calling ToString twice leaves two
                // separators in the buffer.
                _logBuilder.AppendLine(StringProcessSeparator);
                return _logBuilder.ToString();
            }
        }

        public void SaveLog()
        {
            if (!_log.IsDebugEnabled)
            {
                return;
            }

            lock (_logBuilderLock)
            {
                _logBuilder.AppendLine(StringProcessSeparator);
                _log.Debug(_logBuilder.ToString());
                // After the clear, the opening header is not rewritten, so a later block logged by
                // the same instance starts without the type name.
                _logBuilder.Clear();
            }
        }

        internal void AppendEventNumber(Event eventValue)
        {
            if (!_log.IsDebugEnabled)
            {
                return;
            }

            // Writes two lines; for an Event whose value is 7, that is "Raising event: 7" and then
            // " ~ " followed by the enum's name.
            AppendEventNumber((uint)eventValue);
            AppendLineFormat(" ~ {0}", eventValue);
        }

        internal void AppendEventNumber(uint eventNumber)
        {
            if (!_log.IsDebugEnabled)
            {
                return;
            }

            AppendLineFormat("Raising event: {0}", eventNumber.ToString(CultureInfo.InvariantCulture));
        }
    }
}
