/*
 * Wraps the Sentry calls used here: setup with an optional before-send hook, capturing exceptions
 * with scope changes, and flushing.
 */
using Sentry;
using Sentry.Protocol;
using System;

namespace NationalInstruments.ErrorReporting
{
    internal interface ISentryWrapper
    {
        void Initialize(SentryOptions options, Func<SentryEvent, SentryHint, SentryEvent> beforeSendCallback = null);

        SentryId CaptureException(Exception exception, Action<Scope> configureScope);

        void ConfigureScope(Action<Scope> configureScope);

        void Flush();
    }
}
