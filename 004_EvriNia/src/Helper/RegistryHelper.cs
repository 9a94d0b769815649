using System;
using Microsoft.Win32;

namespace EvriNia.Helper
{
    /// <summary>
    /// Reads values of the Windows registry; a missing key or value gives the default.
    /// </summary>
    public static class RegistryHelper
    {
        public static string HKLM_GetString(string keyName, string valueName, string defaultValue = null)
        {
            return GetValueSilently(Registry.LocalMachine, keyName, valueName) as string ?? defaultValue;
        }

        public static object GetValueSilently(RegistryKey root, string keyName, string valueName)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(keyName))
                {
                    return key?.GetValue(valueName);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
