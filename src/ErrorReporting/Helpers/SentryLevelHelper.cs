using Sentry;

namespace NationalInstruments.ErrorReporting.Helpers
{
    /// <summary>
    /// Converts the EVRABEX ErrorLevel to Sentry's SentryLevel
    /// </summary>
    internal static class SentryLevelHelper
    {
        /// <summary>
        /// Uses the same numeric cast as ErrorLevelHelper.ConvertToSentryLevel.
        /// </summary>
        public static SentryLevel ConvertErrorLevel(ErrorLevel level)
        {
            return (SentryLevel)level;
        }
    }
}
