/*
 * Converts between ErrorLevel and the Sentry SDK's SentryLevel by direct numeric cast, so the two
 * enums must keep matching values; a null SentryLevel throws instead.
 */
using System;
using Sentry;

namespace NationalInstruments.ErrorReporting.Helpers
{
    internal static class ErrorLevelHelper
    {
        public static SentryLevel ConvertToSentryLevel(ErrorLevel level)
        {
            return (SentryLevel)level;
        }

        public static ErrorLevel ConvertToErrorLevel(SentryLevel? level)
        {
            if (level == null)
            {
                throw new ArgumentOutOfRangeException(nameof(level), "SentryLevel should not be null");
            }

            return (ErrorLevel)level;
        }  
     }
}
