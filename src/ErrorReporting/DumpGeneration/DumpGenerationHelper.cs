/*
 * Decides which dump type, if any, to write for a reported error, based on the error level,
 * registry settings and free disk space. ShouldGenerateDumpsForDumpType picks full or mini dumps.
 * DoesRootDriveHaveEnoughSpace then compares free space to a per-type registry limit, and both
 * methods read the registry through TryGetRegistryValue. Every failure is logged and resolved to a
 * fallback value rather than thrown.
 */
using Microsoft.Win32;
using NationalInstruments.ErrorReporting.Helpers;
using NationalInstruments.UDC.Core.Helpers;
using Sentry.Extensibility;
using System;
using System.Globalization;

namespace NationalInstruments.ErrorReporting.DumpGeneration
{
    internal sealed class DumpGenerationHelper
    {
        private const int Gigabyte = 1024 * 1024 * 1024;

        private const string ErrorReporterRegistryPath = @"SOFTWARE\WOW6432Node\National Instruments\Common\Services\NIErrorReporting";

        public static DumpType ShouldGenerateDumpsForDumpType(IRegistryInfo registryInfo, IDiskSpaceInfo driveInfo, ErrorLevel errorLevel, DumpType requestedDumpType, IDiagnosticLogger logger)
        {

            try
            {
                // Given the enum order, Debug, Info, Warning and Error all skip dumps; only Fatal
                // continues.
                if (errorLevel <= ErrorLevel.Error)
                {
                    logger.LogInfo($"Skip generating dump for {nameof(ErrorLevel)}.{errorLevel}");
                    return DumpType.None;
                }

                // A registry value of "1" forces full dumps, and a failed read falls back to "0",
                // meaning no forcing.
                var generateFullDumps = TryGetRegistryValue(registryInfo, Registry.LocalMachine, ErrorReporterRegistryPath, DumpGenerationConstants.GenerateFullDumpKey, "0", logger) == "1";

                // Any requested type other than Full, including None, becomes MiniDump here unless
                // the registry forces full dumps.
                var shouldGenerateFullDumps = requestedDumpType == DumpType.Full || generateFullDumps;
                // Full and mini dumps each have their own free-space limit key.
                var dumpLimitKey = shouldGenerateFullDumps ? DumpGenerationConstants.FullDumpFreeDiskSpaceKey : DumpGenerationConstants.MiniDumpFreeDiskSpaceKey;

                if (DoesRootDriveHaveEnoughSpace(registryInfo, driveInfo, dumpLimitKey, logger))
                {
                    return shouldGenerateFullDumps ? DumpType.Full : DumpType.MiniDump;
                }

                logger.LogWarning($"Insufficient space for dump type {(shouldGenerateFullDumps ? DumpType.Full : DumpType.MiniDump)}.");
                return DumpType.None;
            }
            catch (Exception e)
            {
                logger.LogError("Error in ShouldGenerateDumpsForDumpType.", e);
                return DumpType.None;
            }
        }

        private static bool DoesRootDriveHaveEnoughSpace(IRegistryInfo registryInfo, IDiskSpaceInfo driveInfo, string dumpLimitKey, IDiagnosticLogger logger)
        {
            try
            {
                var requiredDiskSpace = TryGetRegistryValue(registryInfo, Registry.LocalMachine, ErrorReporterRegistryPath, dumpLimitKey, string.Empty, logger);
                // A missing or empty limit means no limit, so the dump is allowed.
                if (string.IsNullOrEmpty(requiredDiskSpace))
                {
                    return true;
                }

                int limit = int.Parse(requiredDiskSpace, CultureInfo.InvariantCulture);

                // Integer division floors free space to whole gigabytes, and the limit itself is
                // enough. With 10.9 GB free and a limit of 10, it checks 10 >= 10, which is true.
                return driveInfo.GetAvailableSpaceInBytes() / Gigabyte >= limit;
            }
            catch (Exception e)
            {
                logger.LogError("Error in DoesRootDriveHaveEnoughSpace.", e);
                // A non-numeric limit or a failing drive query is treated as enough space.
                return true;
            }
        }

        /// <summary>
        /// Only exceptions produce defaultValue; any value the registry reader returns, null
        /// included, is passed back unchanged.
        /// </summary>
        private static string TryGetRegistryValue(IRegistryInfo registryInfo, RegistryKey hive, string registryPath, string registryKey, string defaultValue, IDiagnosticLogger logger = null)
        {
            try
            {
                return registryInfo.GetRegistryValue(hive, registryPath, registryKey);
            }
            catch (Exception e)
            {
                logger.LogError("Error in TryGetRegistryValue.", e);
                return defaultValue;
            }
        }
    }
}
