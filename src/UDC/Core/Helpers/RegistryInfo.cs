using System.Collections.Generic;
using Microsoft.Win32;

namespace NationalInstruments.UDC.Core.Helpers
{
    internal sealed class RegistryInfo : IRegistryInfo
    {
        /// <returns>The registry value at the given registry path or an empty string.</returns>
        public string GetRegistryValue(RegistryKey registryHive, string registryPath, string registryValue)
        {
            // OpenSubKey opens read-only and returns null for a missing path; the private overload
            // turns that null into an empty string.
            using (var subKey = registryHive.OpenSubKey(registryPath))
            {
                return GetRegistryValue(subKey, registryValue);
            }
        }

        /// <summary>
        /// Gets the sub-keys under the registry sub-path and retrieves the given registry value under each sub-key.
        /// </summary>
        /// <returns>The registry value at each sub key.</returns>
        public IEnumerable<string> GetRegistryValuesUnderSubPath(RegistryKey registryHive, string registrySubPath, string registryValue)
        {
            var registryValues = new List<string>();
            using (var subKey = registryHive.OpenSubKey(registrySubPath))
            {
                // A missing sub-path yields an empty list rather than an exception.
                if (subKey != null)
                {
                    foreach (var instanceKey in subKey.GetSubKeyNames())
                    {
                        using (var productInstance = subKey.OpenSubKey(instanceKey))
                        {
                            // A sub-key without the value still adds an empty string, so the list
                            // has one entry per sub-key.
                            registryValues.Add(GetRegistryValue(productInstance, registryValue));
                        }
                    }
                }
            }
            return registryValues;
        }

        /// <summary>
        /// Does the registry Path Exist.
        /// </summary>
        /// <returns>Flag indicating whether the registry path exists or not.</returns>
        public bool DoesRegistryPathExist(RegistryKey registryHive, string registryPath)
        {
            using (var subKey = registryHive.OpenSubKey(registryPath))
            {
                return subKey != null;
            }
        }

        private string GetRegistryValue(RegistryKey subkey, string registryValue)
        {
            if (subkey != null)
            {
                // Values of any registry kind come back through ToString, e.g. a DWORD 1 gives
                // "1"; a missing value gives an empty string.
                return subkey.GetValue(registryValue)?.ToString() ?? string.Empty;
            }
            return string.Empty;
        }
    }
}
