using Sentry;
using Sentry.Extensibility;
using Sentry.Infrastructure;

namespace NationalInstruments.ErrorReporting.Logging
{
    /// <summary>
    /// A logger that discards every message, used until Init switches to file logging.
    /// </summary>
    internal class DebugLogger : DiagnosticLogger
    {
        public DebugLogger(SentryLevel minimalLevel = SentryLevel.Debug)
            : base(minimalLevel)
        {
        }

        protected override void LogMessage(string message)
        {
            // Default behaviour on this call is to write the message to Console output.
            // We want to avoid attaching a console to every process using error reporting.
        }
    }
}
