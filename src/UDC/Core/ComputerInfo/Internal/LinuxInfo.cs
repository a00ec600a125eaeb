/*
 * Reads the os-release file line by line through the injected file helper and turns each KEY=value
 * line into a dictionary entry, with surrounding whitespace and double quotes removed.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.UDC.Core.Helpers;

namespace NationalInstruments.UDC.Core.ComputerInfo.Internal
{
    internal sealed class LinuxInfo : ILinuxInfo
    {
        private const int MaxTokens = 2;
        /// <summary>
        /// The Linux file /etc/os-release is addressed here through a Windows-style Z: drive path.
        /// </summary>
        private const string OsInfoPath = @"Z:\etc\os-release";
        private readonly IFileHelper _fileHelper;
        private readonly string[] _splitCharacter = { "=" };

        public LinuxInfo() : this(new FileHelper())
        {
        }

        internal LinuxInfo(IFileHelper fileHelper)
        {
            _fileHelper = fileHelper;
        }

        /// <summary>
        /// This method uses the /etc/os-release file to get info about the current Linux OS.
        /// See https://www.freedesktop.org/software/systemd/man/os-release.html for more info.
        /// </summary>
        /// <returns>Dictionary of Linux OS settings.</returns>
        public IDictionary<string, string> GetLinuxOSInfo()
        {
            var linuxSettings = new Dictionary<string, string>();
            var lines = _fileHelper.ReadFile(OsInfoPath);
            foreach (var line in lines)
            {
                // Splitting into at most two tokens keeps any later '=' inside the value; a line
                // with no '=', an empty key or an empty value gives fewer than two tokens and is
                // skipped.
                var split = line.Split(_splitCharacter, MaxTokens,StringSplitOptions.RemoveEmptyEntries);
                if (split.Length == MaxTokens)
                {
                    var setting = split[0].Trim();
                    var value = split[1].Trim().Trim('"');
                    // Add throws if the same key appears twice in the file. Example:
                    // VERSION_ID="1.0" is stored as key VERSION_ID with value 1.0.
                    linuxSettings.Add(setting, value);
                }
            }
            return linuxSettings;
        }
    }
}
