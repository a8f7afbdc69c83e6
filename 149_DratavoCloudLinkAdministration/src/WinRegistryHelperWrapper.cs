using System;
using Microsoft.Win32;

namespace Dratavo.CloudLink.Administration
{
    /// <summary>
    /// Reads values under HKEY_LOCAL_MACHINE; there is no registry off Windows, where every value is absent.
    /// </summary>
    internal static class WinRegistryHelperWrapper
    {
        public static object GetLocalMachineValue(string keyPath, string valueName)
        {
            if (!OperatingSystem.IsWindows())
            {
                return null;
            }

            using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                return key?.GetValue(valueName);
            }
        }
    }
}
