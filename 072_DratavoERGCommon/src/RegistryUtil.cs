/*
 * Reads, writes and deletes named values under a subkey of a caller-supplied registry key. Read
 * turns failures into null, while Write and DeleteKey pass exceptions to the caller.
 */
using Microsoft.Win32;
using System;

namespace Dratavo.ERG.Common
{
    public class RegistryUtil
    {
        /// <summary>
        /// A missing value also gives null, since GetValue then returns null and ToString throws
        /// inside the try.
        /// </summary>
        public string Read(string KeyName,string subKey,RegistryKey rk)
        {
            RegistryKey skey = rk.OpenSubKey(subKey);
            if (skey == null)
                return null;

            try
            {
                return skey.GetValue(KeyName).ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool Write(string KeyName,string subKey, object Value,RegistryKey rk)
        {
            try
            {
                // Opens the subkey, or creates it when absent.
                RegistryKey skey = rk.CreateSubKey(subKey);
                // Save the value
                skey.SetValue(KeyName, Value);
                return true;
            }

            // throws when trying to write to forbidden registry key
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Removes a named value, not a key, creating the subkey if absent; DeleteValue throws when
        /// the value is missing.
        /// </summary>
        public bool DeleteKey(string KeyName,string subKey, RegistryKey rk)
        {
            try
            {
                RegistryKey skey = rk.CreateSubKey(subKey);
                if (skey == null)
                    return true;
                else
                    skey.DeleteValue(KeyName);

                return true;
            }

            // throw when trying to write to forbidden registry key
            catch
            {
                throw;
            }
        }
    }
}
