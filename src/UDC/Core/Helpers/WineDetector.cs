using Microsoft.Win32;

namespace NationalInstruments.UDC.Core.Helpers
{
    internal sealed class WineDetector
    {
        /// <summary>
        /// Relative to the hive passed in, so this is Software\Wine under HKEY_LOCAL_MACHINE.
        /// </summary>
        internal const string WineRegistryPath = "Software\\Wine";

        private readonly IRegistryInfo _registryInfo;

        /// <summary>
        /// Constructs and intializes the WineDetector class with the shim layer.
        /// </summary>
        /// <param name="registryInfo">manages the WineDetector registry access.</param>
        public WineDetector(IRegistryInfo registryInfo)
        {
            _registryInfo = registryInfo;
        }
        
        /// <summary>
        /// Checks whether the Wine config registry entry exists under HKEY_LOCAL_MACHINE. If exists then Wine is installed and running.
        /// </summary>
        /// <returns> returns boolean. True to denote that Wine is running or false to denote that the product is running on windows.</returns>
        public bool CheckUnderWine()
        {
            // Only the key's existence is checked; none of its values are read.
            return _registryInfo.DoesRegistryPathExist(Registry.LocalMachine, WineRegistryPath);
        }
    }
}
