/*
 * Holds registry locations and value names for dump settings; DumpGenerationHelper reads
 * GenerateFullDumps and the two minimum-free-space values, parsed as whole gigabytes, from
 * DumpGenerationPath under the local machine hive.
 */
namespace NationalInstruments.ErrorReporting.DumpGeneration
{
    internal class DumpGenerationConstants
    {
        public const string DumpGenerationPath = @"SOFTWARE\WOW6432Node\National Instruments\Common\Services\NIErrorReporting";
        public const string GenerateFullDumpKey = "GenerateFullDumps";
        public const string FullDumpFreeDiskSpaceKey = "MinFreeDiskSpaceGB";
        public const string MinidumpFreeDiskSpaceKey = "MinidumpMinFreeDiskSpaceGB";
        public const string EVRABEXPath = @"SOFTWARE\National Instruments\Common\Services\EVRABEX";
        public const string DumpGeneratorPathKey = "evrabex-dump";
    }
}
