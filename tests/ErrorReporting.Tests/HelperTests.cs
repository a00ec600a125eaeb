/*
 * Unit tests for small helpers. They cover LinuxInfo parsing of os-release lines fed through a
 * fake IFileHelper, and RegistryInfo reads of present and missing keys. They also cover FileHelper
 * operations in a temp folder, null handling in HashCodeHelper, and ErrorLevelHelper's rejection
 * of a null level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using NationalInstruments.ErrorReporting.Helpers;
using NationalInstruments.UDC.Core.ComputerInfo.Internal;
using NationalInstruments.UDC.Core.Helpers;
using Xunit;

namespace NationalInstruments.ErrorReporting.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Hands LinuxInfo the lines of an os-release file.
        /// </summary>
        private sealed class OsReleaseLines : IFileHelper
        {
            /// <summary>
            /// ReadFile returns these lines for any path, so LinuxInfo gets them whatever file it
            /// asks for.
            /// </summary>
            private readonly string[] _lines;
            public OsReleaseLines(params string[] lines) { _lines = lines; }
            public string[] ReadFile(string path) => _lines;
            /// <summary>
            /// The other members throw, so the test fails if LinuxInfo uses anything besides
            /// ReadFile.
            /// </summary>
            public void DeleteFile(string path) => throw new NotSupportedException();
            public IEnumerable<string> EnumerateFilesInDirectory(string directory) => throw new NotSupportedException();
            public IEnumerable<string> EnumerateDirectories(string directory) => throw new NotSupportedException();
            public string DirectoryNameFromPath(string path) => throw new NotSupportedException();
            public void CreateDirectory(string directory) => throw new NotSupportedException();
            public bool FileExists(string path) => throw new NotSupportedException();
            public bool DirectoryExists(string path) => throw new NotSupportedException();
            public long FileSize(string path) => throw new NotSupportedException();
            public bool FileReadable(string path) => throw new NotSupportedException();
            public void RenameFile(string oldPath, string newPath) => throw new NotSupportedException();
        }

        [Fact]
        public void LinuxInfoStripsQuotesKeepsEqualsInValuesAndSkipsLinesWithoutValue()
        {
            // The input covers quoted values, a value containing an equals sign, an empty value
            // and a line with no equals sign.
            var info = new LinuxInfo(new OsReleaseLines("NAME=\"Debian GNU/Linux\"", "VERSION=\"12 (bookworm)\"", "URL=https://x/?a=b", "EMPTY=", "JUNK"))
                .GetLinuxOSInfo();

            // Quotes are stripped and a line is split only at its first equals sign. EMPTY and
            // JUNK are both left out.
            Assert.Equal(new Dictionary<string, string>
            {
                ["NAME"] = "Debian GNU/Linux",
                ["VERSION"] = "12 (bookworm)",
                ["URL"] = "https://x/?a=b",
            }, info);
        }

        [Fact]
        public void RegistryInfoReadsMissingPathsAsEmptyAndValuesPerSubKey()
        {
            const string path = @"SOFTWARE\ErrorReportingTests";
            using (new RegistryValues().Set(path + @"\One", "Path", "/opt/one").Set(path + @"\Two", "Other", "x"))
            {
                var registryInfo = new RegistryInfo();

                // A missing key reads as an empty string, not null and not an exception.
                Assert.Equal("", registryInfo.GetRegistryValue(Registry.LocalMachine, path + @"\Missing", "Path"));
                // Subkey One has Path. Two lacks it and yields an empty string, so a missing value
                // still counts as an entry. OrderBy makes the check independent of subkey order.
                Assert.Equal(new[] { "", "/opt/one" }, registryInfo.GetRegistryValuesUnderSubPath(Registry.LocalMachine, path, "Path").OrderBy(v => v));
                // A missing parent path yields no entries at all, unlike a missing value under an
                // existing subkey.
                Assert.Empty(registryInfo.GetRegistryValuesUnderSubPath(Registry.LocalMachine, path + @"\Missing", "Path"));
            }
        }

        [Fact]
        public void FileHelperChainsDirectoryAndFileOperations()
        {
            IFileHelper files = new FileHelper();
            string folder = Path.Combine(Path.GetTempPath(), "ErrorReportingTests-" + Guid.NewGuid());
            string first = Path.Combine(folder, "a.txt");
            string second = Path.Combine(folder, "b.txt");

            files.CreateDirectory(folder);
            File.WriteAllText(first, "one\ntwo\n");

            Assert.True(files.DirectoryExists(folder));
            // Eight bytes: two three-letter lines, each ending in a single-byte newline.
            Assert.Equal(8, files.FileSize(first));
            // A file that does not exist is reported as not readable rather than throwing.
            Assert.False(files.FileReadable(second));
            files.RenameFile(first, second);
            Assert.False(files.FileExists(first));
            // ReadFile returns the lines without their newlines and with no trailing empty entry.
            Assert.Equal(new[] { "one", "two" }, files.ReadFile(second));
            Assert.Equal(new[] { second }, files.EnumerateFilesInDirectory(folder));
            files.DeleteFile(second);
            Directory.Delete(folder);
        }

        [Fact]
        public void NullHashCombinesLikeZero()
        {
            // A null hash is combined as if it were 0, in either position.
            Assert.Equal(HashCodeHelper.CombineHashCodes(0, 7), HashCodeHelper.CombineHashCodes(null, 7));
            Assert.Equal(HashCodeHelper.CombineHashCodes(7, 0), HashCodeHelper.CombineHashCodes(7, (int?)null));
        }

        [Fact]
        public void NullSentryLevelCannotBeConverted()
        {
            // Converting a null level throws ArgumentOutOfRangeException rather than falling back
            // to a default.
            Assert.Throws<ArgumentOutOfRangeException>(() => ErrorLevelHelper.ConvertToErrorLevel(null));
        }
    }
}
