/*
 * Passes calls straight to the static SentrySdk so ErrorReportingInternal can take an
 * ISentryWrapper substitute. Init attaches the before-send callback to the options before starting
 * the SDK, so it covers every event, and all calls act on the one global SDK.
 */
using System;
using Sentry;

namespace NationalInstruments.ErrorReporting
{
    internal sealed class SentryWrapper : ISentryWrapper
    {
        public void Init(SentryOptions options, Func<SentryEvent, Hint, SentryEvent> beforeSendCallback)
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
