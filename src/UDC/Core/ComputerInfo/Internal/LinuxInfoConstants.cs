/*
 * Holds key names and OS name strings for Linux, with a separate name for running under Wine.
 */
namespace NationalInstruments.UDC.Core.ComputerInfo.Internal
{
    internal static class LinuxInfoConstants
    {
        internal const string OsVersion = "VERSION";
        internal const string OsDistro = "NAME";
        internal const string OsName = "Linux";
        internal const string WineOsName = "Linux Wine";
    }
}
