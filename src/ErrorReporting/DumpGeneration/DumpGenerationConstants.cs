/*
 * Holds registry key paths and value names for dump settings: the full-dump switch, minimum free
 * disk space in GB for full dumps and for minidumps, and the dump generator path.
 */
namespace NationalInstruments.ErrorReporting.DumpGeneration
{
    internal sealed class DumpGenerationConstants
    {
        /// <summary>
        /// WOW6432Node is the 32-bit view of the registry on 64-bit Windows.
        /// </summary>
        public const string DumpSpaceRegistryPath = @"SOFTWARE\WOW6432Node\National Instruments\Common\Services\BraroVia";
        public const string GenerateFullDumpKey = "GenerateFullDumps";
        public const string FullDumpFreeDiskSpaceKey = "MinFreeDiskSpaceGB";
        public const string MiniDumpFreeDiskSpaceKey = "MinidumpMinFreeDiskSpaceGB";
        public const string EVRABEXCommonRegistryPath = @"SOFTWARE\National Instruments\Common\Services\EVRABEXCommon";
        public const string DumpGeneratorPathKey = "DumpGeneratorPath";
    }
}
