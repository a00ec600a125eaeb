/*
 * A Sentry diagnostic logger that filters messages by the minimum level and then discards all of
 * them; it is the silent default before debug logging is enabled.
 */
using Sentry;
using Sentry.Infrastructure;

namespace NationalInstruments.ErrorReporting.Logging
{
    internal sealed class DebugLogger : DiagnosticLogger
    {
        public DebugLogger(SentryLevel minimalLevel = SentryLevel.Debug) : base(minimalLevel)
        {
        }

        protected override void LogMessage(string message)
        {
        }
    }
}
