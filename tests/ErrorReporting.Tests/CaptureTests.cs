/*
 * Checks end to end what ErrorReporter sends. Each test starts the reporter against a loopback
 * Listener that stands in for both the event server and the config server, captures, calls Flush
 * and then inspects the decoded events. Reporter.Start builds the settings file and the product
 * identity, so defaults such as Product and 1.0 come from it. The cases cover when initialization
 * succeeds, message-only reports, tagging, enrichment from settings, environment selection and the
 * debug log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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
                // Takes the last entry of the exception list, which is where the test expects the
                // captured exception.
                var exception = sentryEvent["exception"]["values"].Last;
                Assert.Equal("System.InvalidOperationException", (string)exception["type"]);
                Assert.Equal("boom", (string)exception["value"]);
                Assert.Equal("warning", (string)sentryEvent["level"]);
                // The release is the default product name and version from Reporter.Start, joined
                // by an at sign.
                Assert.Equal("Product@1.0", (string)sentryEvent["release"]);
                // The error id follows a default entry in the fingerprint and is also sent as the
                // ErrorId tag.
                Assert.Equal(new[] { "{{ default }}", "ERR-42" }, sentryEvent["fingerprint"].ToObject<string[]>());
                Assert.Equal("ERR-42", (string)Reporter.Tags(sentryEvent)["ErrorId"]);
                // The message text travels in the Extra context, not as the exception value.
                Assert.Equal("what happened", (string)sentryEvent["contexts"]["Extra"]["message"]);
            }
        }

        /// <summary>
        /// Only the first row initializes. An empty name, a blank version, Enabled set to false in
        /// the settings, or a Software\Wine registry key each leave ErrorReporter uninitialized.
        /// </summary>
        [Theory]
        [InlineData("Product", "1.0", "", false, true)]
        [InlineData("", "1.0", "", false, false)]
        [InlineData("Product", " ", "", false, false)]
        [InlineData("Product", "1.0", ", \"Enabled\": false", false, false)]
        [InlineData("Product", "1.0", "", true, false)]
        public void InitializeNeedsNameVersionEnabledSettingsAndNoWine(string productName, string productVersion, string extraSettings, bool underWine, bool initialized)
        {
            using (var listener = new Listener())
            using (var registry = new RegistryValues())
            {
                if (underWine)
                {
                    // RegistryValues puts the key back on Dispose, so later tests do not see it.
                    registry.Set(@"Software\Wine", "Version", "wine-9.0");
                }

                Reporter.Start(listener, extraSettings, productName: productName, productVersion: productVersion);

                Assert.Equal(initialized, ErrorReporter.IsInitialized());
            }
        }

        [Fact]
        public void MessageWithoutExceptionArrivesAsStackTraceReportingExceptionWithoutFingerprint()
        {
            using (var listener = new Listener())
            {
                Reporter.Start(listener);

                ErrorReporter.CaptureException(null, ErrorLevel.Error, "", "only a message");
                ErrorReporter.Flush();

                var sentryEvent = Assert.Single(listener.Events);
                var exception = sentryEvent["exception"]["values"].Last;
                // With no exception, the message is wrapped in a StackTraceReportingException
                // whose value is the message.
                Assert.Equal(typeof(StackTraceReportingException).FullName, (string)exception["type"]);
                Assert.Equal("only a message", (string)exception["value"]);
                // An empty error id adds neither a fingerprint nor an ErrorId tag.
                Assert.Null(sentryEvent["fingerprint"]);
                Assert.Null(Reporter.Tags(sentryEvent)["ErrorId"]);
            }
        }

        [Fact]
        public void NothingIsSentWithoutExceptionOrMessageOrBeforeInitialize()
        {
            using (var listener = new Listener())
            {
                Reporter.Start(listener);
                // This is a separate ErrorReportingInternal that is never passed to Initialize,
                // with debug off and a settings file holding only null. Its capture must send
                // nothing.
                var notInitialized = new ErrorReportingInternal(false, udcSettingsFileParser: new SettingsFile("null"));

                // There is neither an exception nor a message, so an error id alone does not
                // produce an event.
                ErrorReporter.CaptureException(null, ErrorLevel.Fatal, "ERR-1", "");
                notInitialized.CaptureException(new InvalidOperationException("ignored"), ErrorLevel.Fatal);
                ErrorReporter.Flush();

                Assert.Empty(listener.Events);
            }
        }

        [Fact]
        public void LaterEventCarriesTheTagAndHasArrivedWhenFlushReturns()
        {
            using (var listener = new Listener())
            {
                Reporter.Start(listener);

                // The tag is set before the capture. The assert reads the events right after
                // Flush, so Flush must wait for delivery.
                ErrorReporter.SetStringTag("build", "nightly");
                ErrorReporter.CaptureException(new InvalidOperationException("tagged"), ErrorLevel.Error);
                ErrorReporter.Flush();

                Assert.Equal("nightly", (string)Reporter.Tags(Assert.Single(listener.Events))["build"]);
            }
        }

        [Fact]
        public void EventIsEnrichedWithInternalStatusHostTagsAndUser()
        {
            // The listener serves Body as the web pipeline config. With a non-empty ServerToPing
            // the environment is expected to be Internal, even though UDCCommon has no MS entry.
            using (var listener = new Listener { Body = "{ \"CommonSettings\": { \"UploadServer\": \"localhost\", \"ServerToPing\": \"localhost\" } }" })
            {
                // UDCCommon supplies UID, which is expected as the event's user id.
                Reporter.Start(listener, udcCommon: "{ \"UID\": \"user-7\" }");

                ErrorReporter.CaptureException(new InvalidOperationException("enriched"), ErrorLevel.Error);
                ErrorReporter.Flush();

                var sentryEvent = Assert.Single(listener.Events);
                var tags = Reporter.Tags(sentryEvent);
                Assert.Equal("Internal", (string)sentryEvent["environment"]);
                Assert.Equal("user-7", (string)sentryEvent["user"]["id"]);
                // Expects Linux as the host OS name, so this check depends on running on Linux.
                Assert.Equal("Linux", (string)tags["host.os.name"]);
                Assert.NotNull(tags["host.os"]);
                Assert.Equal("ErrorReporting.dll", (string)tags["evrabex.client.name"]);
                Assert.NotNull(tags["evrabex.client.version"]);
                Assert.NotNull(tags["product.assembly.name"]);
            }
        }

        /// <summary>
        /// With an empty ServerToPing, the environment comes from UDCCommon's MS value. Without MS,
        /// or when the config is missing (a null Body makes the listener answer 404), the
        /// environment is Unknown.
        /// </summary>
        [Theory]
        [InlineData("{ \"CommonSettings\": { \"UploadServer\": \"u\", \"ServerToPing\": \"\" } }", "{ \"MS\": \"Internal\" }", "Internal")]
        [InlineData("{ \"CommonSettings\": { \"UploadServer\": \"u\", \"ServerToPing\": \"\" } }", "{}", "Unknown")]
        [InlineData(null, "{}", "Unknown")]
        public void EnvironmentFollowsSettingsAndWebPipelineConfig(string config, string udcCommon, string environment)
        {
            using (var listener = new Listener { Body = config })
            {
                Reporter.Start(listener, udcCommon: udcCommon);

                ErrorReporter.CaptureException(new InvalidOperationException("status"), ErrorLevel.Error);
                ErrorReporter.Flush();

                Assert.Equal(environment, (string)Assert.Single(listener.Events)["environment"]);
            }
        }

        /// <summary>
        /// Debug logging is turned on either by the debug argument or by Debug true in the EVRABEX
        /// settings, and both rows must produce a log.
        /// </summary>
        [Theory]
        [InlineData(true, "")]
        [InlineData(false, ", \"Debug\": true")]
        public void DebugWritesATimestampedLogToTheTempFolder(bool debug, string extraSettings)
        {
            using (var listener = new Listener())
            {
                // Existing log files are recorded first, so the new one can be found as the only
                // addition.
                var before = Directory.GetFiles(Path.GetTempPath(), "ErrorReporting-*.txt");

                Reporter.Start(listener, extraSettings, debug: debug);
                // The logger writes through a buffer; a long message, logged at once when it is
                // captured without an exception, pushes the earlier lines out to the file.
                ErrorReporter.CaptureException(null, ErrorLevel.Error, "", new string('x', 16384));
                ErrorReporter.Flush();

                string log = Assert.Single(Directory.GetFiles(Path.GetTempPath(), "ErrorReporting-*.txt").Except(before));
                // The logger holds the file without sharing, which Mono enforces within the process,
                // so another process reads it.
                var cat = Process.Start(new ProcessStartInfo("cat", $"\"{log}\"") { UseShellExecute = false, RedirectStandardOutput = true });
                string[] lines = cat.StandardOutput.ReadToEnd().Split('\n');
                // Expects a timestamp with three-digit milliseconds, an Info level, and the
                // product name and version from Reporter.Start's defaults.
                Assert.Contains(lines, line => Regex.IsMatch(line, @"^\d\d-\d\d-\d{4} \d\d:\d\d:\d\d\.\d{3} +Info: Error reporting initialized for Product 1\.0\.$"));
            }
        }
    }
}
