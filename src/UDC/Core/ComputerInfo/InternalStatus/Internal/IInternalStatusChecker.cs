/*
 * Declares a check that yields a status from a server and the current status.
 */
namespace NationalInstruments.UDC.Core.ComputerInfo.InternalStatus.Internal
{
    internal interface IInternalStatusChecker
    {
        string GetInternalStatus(string serverToPing, string currentStatus);
    }
}
