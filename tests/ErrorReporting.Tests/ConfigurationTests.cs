/*
 * Tests the configuration pieces apart from ErrorReporter. It covers how the web pipeline parser
 * flattens config JSON into ordered settings and what it rejects. It also covers how the
 * downloader handles a body, a failing status or a slow reply, and how the settings file parser
 * keeps defaults.
 */
using System;
using System.Linq;
using System.Net.Http;
using NationalInstruments.ErrorReporting.Configuration;
using NationalInstruments.UDC.Core.Configuration.WebPipelineConfiguration.Internal;
using Xunit;

namespace NationalInstruments.ErrorReporting.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void ParserOrdersCommonProductAndVersionSettings()
        {
            // The version-specific section is keyed by the parser assembly's own version, so the
            // test reads that version to build a matching key.
            string version = typeof(WebPipelineConfigurationParser).Assembly.GetName().Version.ToString();
            string blob = @"{
                ""CommonSettings"": { ""UploadServer"": ""upload"", ""ServerToPing"": ""common-ping"", ""WebPipelineKS"": ""0"" },
                ""ProductSpecificSettings"": { ""ProductA"": { ""Name"": ""a"", ""Count"": 5, ""On"": true, ""List"": [""x""] } },
                ""UDCVersionSpecificCommonSettings"": {
                    """ + version + @""": { ""ServerToPing"": ""version-ping"", ""WebPipelineKS"": ""1"" },
                    ""0.0.0.1"": { ""UploadServer"": ""other-version"" } } }";

            var settings = new WebPipelineConfigurationParser().Parse(blob).ToList();

            Assert.Equal(new[]
            {
                (null, "UploadServer", "upload"),
                (null, "WebPipelineKS", "0"),
                ("ProductA", "Name", "a"),
                (null, "ServerToPing", "version-ping"),
                (null, "WebPipelineKS" + version, "1"),
            }, settings.Select(s => (s.Product, s.Key, s.Value)));
            // TryGetValue looks up the parsed settings by key and finds the version section's
            // value.
            Assert.True(settings.TryGetValue("ServerToPing", out string serverToPing));
            Assert.Equal("version-ping", serverToPing);
        }

        [Theory]
        [InlineData("{ \"ProductSpecificSettings\": {} }")]
        [InlineData("{ \"CommonSettings\": { \"ServerToPing\": \"localhost\" } }")]
        public void ParserRejectsConfigWithoutCommonSettingsOrUploadServer(string blob)
        {
            // ToList forces the enumeration, so a throw that happens while iterating is still
            // caught.
            Assert.Throws<ArgumentException>(() => new WebPipelineConfigurationParser().Parse(blob).ToList());
        }

        [Fact]
        public void DownloaderReturnsTheBody()
        {
            using (var listener = new Listener { Body = "{ \"CommonSettings\": {} }" })
            {
                Assert.Equal(listener.Body, new WebPipelineConfigurationDownloader().Download(new Uri(listener.ConfigUrl)));
            }
        }

        [Theory]
        [InlineData(500, 0, typeof(HttpRequestException))]
        [InlineData(200, 3000, typeof(TimeoutException))]
        public void DownloaderThrowsOnFailureStatusOrTimeout(int status, int delayMs, Type exceptionType)
        {
            using (var listener = new Listener { Body = "{}", Status = status, DelayMs = delayMs })
            {
                // The timeout is one second. A 3000 ms delay exceeds it, while the 500 row fails
                // on status alone.
                var downloader = new WebPipelineConfigurationDownloader(TimeSpan.FromMilliseconds(1000));

                Assert.IsType(exceptionType, Record.Exception(() => downloader.Download(new Uri(listener.ConfigUrl))));
            }
        }

        [Theory]
        [InlineData("null", false)]
        [InlineData("{ \"EVRABEX\": { \"Debug\": true } }", true)]
        public void SettingsFileKeepsDefaultsForWhatItLeavesOut(string json, bool debug)
        {
            // The expected value is a default settings object with only Debug changed, so the
            // Equals comparison also checks every other default.
            var expected = new UDCSettingsFile();
            expected.EVRABEX.Debug = debug;

            Assert.Equal(expected, new SettingsFile(json).ParseTopLevelSettings(null));
        }
    }
}
