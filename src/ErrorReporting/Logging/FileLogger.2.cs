/*
 * Writes Sentry's diagnostics to a file, prefixing each message with the local time as
 * month-day-year and 24-hour time with milliseconds; the shorter constructor logs from the Debug
 * level up.
 */
using Sentry;
using Sentry.Infrastructure;
using System;

namespace NationalInstruments.ErrorReporting.Logging
{
    internal class FileLogger : FileDiagnosticLogger
    {
        public FileLogger(string path, bool alsoWriteToConsole = false)
            : this(path, SentryLevel.Debug, alsoWriteToConsole)
        {

        }
        public FileLogger(string path, SentryLevel minimalLevel, bool alsoWriteToConsole = false)
            : base(path, minimalLevel, alsoWriteToConsole)
        {
        }

        protected override void LogMessage(string message)
        {
            var timestampedMessage = string.Concat(DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss.fff"), " ", message);
            base.LogMessage(timestampedMessage);
        }
    }
}
