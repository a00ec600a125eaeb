/*
 * Converts between ErrorLevel and SentryLevel by numeric cast, so both enums must share values; a
 * null Sentry level is rejected with ArgumentOutOfRangeException.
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
            if (!level.HasValue)
            {
                throw new ArgumentOutOfRangeException("Sentry level should not be null");
            }

            return (ErrorLevel)level.Value;
        }
    }
}
