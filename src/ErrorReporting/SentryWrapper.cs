/*
 * Forwards each call to the static SentrySdk behind ISentryWrapper, which ErrorReportingInternal
 * takes as a constructor argument. Initialize sets the before-send callback on the options before
 * SentrySdk.Init, so the callback is in place for the first event.
 */
using System;
using Sentry;

namespace NationalInstruments.ErrorReporting
{
    internal sealed class SentryWrapper : ISentryWrapper
    {
        public void Initialize(SentryOptions options, Func<SentryEvent, SentryHint, SentryEvent> beforeSendCallback)
        {
            options.SetBeforeSend(beforeSendCallback);
            SentrySdk.Init(options);
        }

        public SentryId CaptureException(Exception exception, Action<Scope> configureScope)
        {
            return SentrySdk.CaptureException(exception, configureScope);
        }

        public void ConfigureScope(Action<Scope> configureScope)
        {
            SentrySdk.ConfigureScope(configureScope);
        }

        public void Flush()
        {
            SentrySdk.Flush();
        }
    }
}
