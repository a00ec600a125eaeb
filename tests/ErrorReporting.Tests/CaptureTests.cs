using System;
using Xunit;

namespace NationalInstruments.ErrorReporting.Tests
{
    public class CaptureTests
    {
        [Fact]
        public void CapturedExceptionArrivesWithLevelFingerprintTagAndMessage()
        {
            using (var listener = new Listener())
            {
                Reporter.Start(listener);

                ErrorReporter.CaptureException(new InvalidOperationException("boom"), ErrorLevel.Warning, "ERR-42", "what happened");
                ErrorReporter.Flush();

                var sentryEvent = Assert.Single(listener.Events);
                var exception = sentryEvent["exception"]["values"].Last;
                Assert.Equal("System.InvalidOperationException", (string)exception["type"]);
                Assert.Equal("boom", (string)exception["value"]);
                Assert.Equal("warning", (string)sentryEvent["level"]);
                Assert.Equal(new[] { "{{ default }}", "ERR-42" }, sentryEvent["fingerprint"].ToObject<string[]>());
                Assert.Equal("ERR-42", (string)Reporter.Tags(sentryEvent)["ErrorId"]);
                Assert.Equal("what happened", (string)sentryEvent["contexts"]["Extra"]["message"]);
            }
        }
    }
}
