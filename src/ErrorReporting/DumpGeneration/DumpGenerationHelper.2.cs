using NationalInstruments.ErrorReporting.Helpers;
using NationalInstruments.UDC.Core.Helpers;
using System;
using Sentry.Extensibility;
using Microsoft.Win32;

namespace NationalInstruments.ErrorReporting.DumpGeneration
{
    internal class DumpGenerationHelper
    {
        /// <summary>
        /// 1073741824, which still fits in an int.
        /// </summary>
        private const int GigaByte = 1024 * 1024 * 1024;

        /// <summary>
        /// Determine which dump type, if any, should be generated for the given error level.
        /// </summary>
        public static DumpType ShouldGenerateDumpsForDumpType(IRegistryInfo registryInfo, IDiskSpaceInfo driveInfo, ErrorLevel errorLevel, DumpType requestedDumpType, IDiagnosticLogger logger)
        {
            try
            {
                // We generate dumps only for fatal or runtime errors.
                if (errorLevel <= ErrorLevel.Error)
                {
                    logger.LogInfo($"Skip generating dump for {nameof(ErrorLevel)}.{errorLevel}");
                    return DumpType.None;
                }

                // Always prefer miniDumps and only generate Full dumps if an explicit Machine policy is set.
                var generateFullDumps = TryGetRegistryValue(registryInfo, Registry.LocalMachine, DumpGenerationConstants.DumpGenerationPath, DumpGenerationConstants.GenerateFullDumpKey, "0", logger) == "1";
                // A full dump is chosen if either the caller or the machine policy asks for one;
                // otherwise a minidump.
                var dumpTypeRequested = requestedDumpType == DumpType.Full || generateFullDumps ? DumpType.Full : DumpType.Minidump;

                var registryKey = dumpTypeRequested == DumpType.Full ? DumpGenerationConstants.FullDumpFreeDiskSpaceKey : DumpGenerationConstants.MinidumpFreeDiskSpaceKey;
                if (DoesRootDriveHaveEnoughSpace(registryInfo, driveInfo, registryKey, logger))
                {
                    return dumpTypeRequested;
                }

                logger.LogWarning($"Insufficient space for dump type {dumpTypeRequested}.");
                return DumpType.None;
            }
            catch (Exception ex)
            {
                logger.LogError("Error in ShouldGenerateDumpsForDumpType.", ex);
                return DumpType.None;
            }
        }

        private static bool DoesRootDriveHaveEnoughSpace(IRegistryInfo registryInfo, IDiskSpaceInfo driveInfo, string dumpLimitKey, IDiagnosticLogger logger)
        {
            try
            {
                // No minimum space configured::Assume success
                var minimumSpaceGB = TryGetRegistryValue(registryInfo, Registry.LocalMachine, DumpGenerationConstants.DumpGenerationPath, dumpLimitKey, string.Empty, logger);
                if (string.IsNullOrEmpty(minimumSpaceGB))
                {
                    return true;
                }

                // A value that is not a number throws, and the catch treats that as enough space.
                var minimumSpace = int.Parse(minimumSpaceGB);
                // Integer division rounds down and the limit itself is enough: with 5.9 GB free
                // and a limit of 5, 5 >= 5 is true.
                return (driveInfo.GetAvailableSpaceInBytes() / GigaByte) >= minimumSpace;
            }
            catch (Exception ex)
            {
                logger.LogError("Error in DoesRootDriveHaveEnoughSpace.", ex);
                // If we are unable to find the path in the registry - we assume it is sufficient.
                return true;
            }
        }

        /// <summary>
        /// On failure it returns defaultValue. Calling it with a null logger would throw inside the
        /// catch.
        /// </summary>
        private static string TryGetRegistryValue(IRegistryInfo registryInfo, RegistryKey hive, string registryPath, string registryKey, string defaultValue, IDiagnosticLogger logger = null)
        {
            try
            {
                return registryInfo.GetRegistryValue(hive, registryPath, registryKey);
            }
            catch (Exception ex)
            {
                logger.LogError("Error in TryGetRegistryValue.", ex);
                return defaultValue;
            }
        }
    }
}
