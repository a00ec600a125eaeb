/*
 * Public exception type with the four standard constructors, including the serialization one.
 * ErrorReportingInternal creates one from the message when CaptureException receives no exception
 * object, so the message is still sent as an exception.
 */
using System;
using System.Runtime.Serialization;

namespace NationalInstruments.ErrorReporting
{
    [Serializable]
    public class StackTraceReportingException : Exception
    {
        public StackTraceReportingException()
        { }

        public StackTraceReportingException(string message)
            : base(message)
        { }

        public StackTraceReportingException(string message, Exception innerException)
            : base(message, innerException)
        { }

        protected StackTraceReportingException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        { }
    }
}
