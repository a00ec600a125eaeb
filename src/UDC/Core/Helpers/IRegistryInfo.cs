/*
 * Abstracts registry reads against a given hive: a single value, the values under a sub path, and
 * whether a path exists.
 */
using Microsoft.Win32;
using System.Collections.Generic;

namespace NationalInstruments.UDC.Core.Helpers
{
    internal interface IRegistryInfo
    {
        string GetRegistryValue(RegistryKey registryHive, string registryPath, string registryValue);

        IEnumerable<string> GetRegistryValuesUnderSubPath(RegistryKey registryHive, string registrySubPath, string registryValue);

        bool DoesRegistryPathExist(RegistryKey registryHive, string registryPath);
    }
}
