/*
 * A Sentry file diagnostic logger that puts the local time in front of each message before the
 * base class writes it. It can also echo to the console, and its minimum level defaults to Debug.
 */
using System;
using System.Globalization;
using Sentry;
using Sentry.Infrastructure;

namespace NationalInstruments.ErrorReporting.Logging
{
    internal sealed class FileLogger : FileDiagnosticLogger
    {
        public FileLogger(string path, bool alsoWriteToConsole = false)
            : this(path, SentryLevel.Debug, alsoWriteToConsole)
        { }

        public FileLogger(string path, SentryLevel minimalLevel, bool alsoWriteToConsole = false)
            : base(path, minimalLevel, alsoWriteToConsole)
        { }

        protected override void LogMessage(string message)
        {
            // Month-day-year with milliseconds, formatted with the invariant culture so the stamp
            // does not change with the machine's locale.
            message = DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + message;
            base.LogMessage(message);
        }
    }
}
