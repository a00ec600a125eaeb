/*
 * Declares running a process with a timeout and returning a status code.
 */
using System.Diagnostics;

namespace NationalInstruments.ErrorReporting.Helpers
{
    internal interface IProcessRunner
    {
        int RunProcess(ProcessStartInfo processStartInfo, int timeout);
    }
}
