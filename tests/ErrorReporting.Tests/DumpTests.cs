/*
 * Tests dump handling by substituting a shell script for the registered dump tool. WriteTool makes
 * an executable script that saves its arguments, and RegistryValues points the tool's registry
 * value at it. The tests check which dumps a fatal event attaches or keeps on disk, and how level,
 * registry policy and free disk space pick the dump type. They also check what arguments the
 * generator passes and how it reports failures. Each test that makes a temp folder deletes it
 * afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NationalInstruments.ErrorReporting.DumpGeneration;
using NationalInstruments.ErrorReporting.Helpers;
using NationalInstruments.ErrorReporting.Logging;
using NationalInstruments.UDC.Core.Helpers;
using Xunit;

namespace NationalInstruments.ErrorReporting.Tests
{
    public class DumpTests
    {
        /// <summary>
        /// Registry key holding the dump policy values: full dumps and the two free-space limits.
        /// </summary>
        private const string DumpPolicyPath = @"SOFTWARE\WOW6432Node\National Instruments\Common\Services\NIErrorReporting";
        /// <summary>
        /// Registry key holding DumpGeneratorPath, the tool that the generator runs.
        /// </summary>
        private const string DumpToolPath = @"SOFTWARE\National Instruments\Common\Services\EVRABEXCommon";

        /// <summary>
        /// Writes a dump tool script that records its arguments next to itself and runs body.
        /// </summary>
        private static string WriteTool(string folder, string body)
        {
            string tool = Path.Combine(folder, "dump-tool");
            // printf with a %s and newline format writes one argument per line, so ReadAllLines
            // later returns the exact argument list, even for paths with spaces.
            File.WriteAllText(tool, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.args\"\n" + body + "\n");
            // The script needs execute permission before the generator can run it, and WaitForExit
            // makes sure the permission is set first.
            Process.Start("chmod", $"+x \"{tool}\"").WaitForExit();
            return tool;
        }

        private static string NewFolder()
        {
            // A unique folder per call keeps runs from colliding in the shared temp folder.
            string folder = Path.Combine(Path.GetTempPath(), "ErrorReportingTests-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A MiniDump is attached to the event and removed from disk unless CacheMiniDumpsOnDisk is
        /// true. A Full dump stays on disk and is not attached.
        /// </summary>
        [Theory]
        [InlineData(DumpType.MiniDump, false, true, false)]
        [InlineData(DumpType.MiniDump, true, true, true)]
        [InlineData(DumpType.Full, false, false, true)]
        public void FatalEventGetsItsDump(DumpType dumpType, bool cacheMiniDumps, bool attached, bool keptOnDisk)
        {
            string folder = NewFolder();
            string dumpPath = Path.Combine(folder, "dumps");
            using (var listener = new Listener())
            using (var registry = new RegistryValues().Set(DumpToolPath, "DumpGeneratorPath", WriteTool(folder, "printf dump > \"$4\"")))
            {
                Reporter.Start(listener, $", \"CacheMiniDumpsOnDisk\": {cacheMiniDumps.ToString().ToLowerInvariant()}", dumpType: dumpType, dumpPath: dumpPath);

                ErrorReporter.CaptureException(new InvalidOperationException("fatal"), ErrorLevel.Fatal);
                ErrorReporter.Flush();

                // The dump file is named after the event id, with a .dmp extension.
                string dumpFile = (string)Assert.Single(listener.Events)["event_id"] + ".dmp";
                Assert.Equal(attached ? new[] { dumpFile } : new string[0], listener.Attachments.Select(a => (string)a["filename"]));
                Assert.Equal(keptOnDisk, File.Exists(Path.Combine(dumpPath, dumpFile)));
            }
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A non-fatal level gets no dump. GenerateFullDumps set to 1 turns a MiniDump request into
        /// Full. A huge minidump limit blocks a MiniDump but not a Full request, whose own limit is
        /// unset. A non-numeric limit does not block a MiniDump.
        /// </summary>
        [Theory]
        [InlineData(ErrorLevel.Error, DumpType.MiniDump, null, null, null, DumpType.None)]
        [InlineData(ErrorLevel.Fatal, DumpType.MiniDump, "1", null, null, DumpType.Full)]
        [InlineData(ErrorLevel.Fatal, DumpType.MiniDump, null, "999999999", null, DumpType.None)]
        [InlineData(ErrorLevel.Fatal, DumpType.Full, null, "999999999", null, DumpType.Full)]
        [InlineData(ErrorLevel.Fatal, DumpType.MiniDump, null, "many", null, DumpType.MiniDump)]
        public void DumpTypeFollowsLevelRegistryPolicyAndFreeSpace(ErrorLevel level, DumpType requested, string generateFullDumps,
            string miniDumpLimitGB, string fullDumpLimitGB, DumpType expected)
        {
            using (var registry = new RegistryValues())
            {
                if (generateFullDumps != null) registry.Set(DumpPolicyPath, "GenerateFullDumps", generateFullDumps);
                if (miniDumpLimitGB != null) registry.Set(DumpPolicyPath, "MinidumpMinFreeDiskSpaceGB", miniDumpLimitGB);
                if (fullDumpLimitGB != null) registry.Set(DumpPolicyPath, "MinFreeDiskSpaceGB", fullDumpLimitGB);
                var disk = new DiskSpaceInfo();
                // Free space is measured on the root of the temp folder's drive.
                disk.Initialize(Path.GetPathRoot(Path.GetTempPath()));

                Assert.Equal(expected, DumpGenerationHelper.ShouldGenerateDumpsForDumpType(new RegistryInfo(), disk, level, requested, new DebugLogger()));
            }
        }

        [Fact]
        public void DumpGeneratorPassesProcessOutputAndTypeToTheRegisteredTool()
        {
            string folder = NewFolder();
            string tool = WriteTool(folder, "exit 0");
            string output = Path.Combine(folder, "a dump.dmp");
            using (var registry = new RegistryValues().Set(DumpToolPath, "DumpGeneratorPath", tool))
            {
                var generator = new DumpGenerator();
                // The process id 1234 is only passed through to the tool; the script never uses
                // it.
                generator.Initialize(1234, new RegistryInfo(), new DebugLogger());

                Assert.True(generator.GenerateDump(DumpType.Full, output, 10000));
                // The arguments arrive in this order, and the type is spelled as the enum name.
                Assert.Equal(new[] { "--process-id", "1234", "--output", output, "--type", "Full" }, File.ReadAllLines(tool + ".args"));
            }
            Directory.Delete(folder, true);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DumpGeneratorFailsWhenTheToolFailsOrIsMissing(bool toolExists)
        {
            string folder = NewFolder();
            // Covers both a tool that exits with a non-zero code and a registered path where no
            // file exists.
            string tool = toolExists ? WriteTool(folder, "exit 3") : Path.Combine(folder, "missing-tool");
            using (var registry = new RegistryValues().Set(DumpToolPath, "DumpGeneratorPath", tool))
            {
                var generator = new DumpGenerator();
                generator.Initialize(1234, new RegistryInfo(), new DebugLogger());

                Assert.False(generator.GenerateDump(DumpType.MiniDump, Path.Combine(folder, "a.dmp"), 10000));
            }
            Directory.Delete(folder, true);
        }
    }
}
