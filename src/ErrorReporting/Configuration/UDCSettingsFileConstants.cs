using NationalInstruments.UDC.Core.Helpers;
using System;
using System.IO;

namespace NationalInstruments.ErrorReporting.Configuration
{
    internal static class UDCSettingsFileConstants
    {
        /// <summary>
        /// This path is returned under Wine instead of the ProgramData location.
        /// </summary>
        internal const string DefaultConfigurationFilePathNameLinux = @"/var/local/brivevan/udc/settings.json";

        internal const string DefaultConfigurationFileSubPathWin32 = @"National Instruments\UDC\settings.json";

        /// <summary>
        /// Resolved once, when the class is first used.
        /// </summary>
        internal static readonly string ProgramDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        /// <summary>
        /// The ProgramData folder joined with National Instruments\UDC\settings.json.
        /// </summary>
        internal static readonly string DefaultConfigurationFilePathWin32 = Path.Combine(
            ProgramDataPath,
            DefaultConfigurationFileSubPathWin32);

        /// <summary>
        /// Gets the path of the location where the UDCSettings file is present.
        /// </summary>
        /// <param name="wineDetector">Detects whether the process runs under Wine.</param>
        /// <returns>The path to the UDCSettings file configured on the device.</returns>
        public static string GetUDCSettingsPath(WineDetector wineDetector)
        {
            // Wine is checked first and takes precedence over the Windows path.
            if (wineDetector.CheckUnderWine())
            {
                return DefaultConfigurationFilePathNameLinux;
            }

            return DefaultConfigurationFilePathWin32;
        }
    }
}
