/*
 * Lists the three internal status strings: External, Internal and Unknown.
 */
namespace NationalInstruments.UDC.Core.ComputerInfo.InternalStatus.Internal
{
    internal static class InternalStatusConstants
    {
        internal const string External = "External";
        internal const string Internal = "Internal";
        internal const string Unknown = "Unknown";
    }
}
