/*
 * Maps ErrorLevel to SentryLevel by numeric cast, like ErrorLevelHelper.ConvertToSentryLevel.
 */
using Sentry;

namespace NationalInstruments.ErrorReporting.Helpers
{
    internal static class SentryLevelHelper
    {
        public static SentryLevel ConvertErrorLevel(ErrorLevel level)
        {
            return (SentryLevel)level;
        }
    }
}
