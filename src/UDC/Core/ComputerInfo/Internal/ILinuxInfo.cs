using System.Collections.Generic;

namespace NationalInstruments.UDC.Core.ComputerInfo.Internal
{
    internal interface ILinuxInfo
    {
        /// <summary>
        /// Returns OS info on Linux as a dictionary
        /// </summary>
        IDictionary<string, string> GetLinuxOSInfo();
    }
}
