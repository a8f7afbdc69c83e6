/*
 * Maps MAC address prefixes to vendor names. The table is loaded from a tab-separated resource
 * embedded in this assembly, and a MAC is looked up by its first three hyphen-separated groups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Dratavo.IoT.NetStandardCommon.Logging;

namespace Dratavo.IoT.Protocols.Stacks.Rest.NetworkLocator
{
    public class VendorMap
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        public const string OUIFILE = "oui-mac-prefix.txt";
        private readonly object lockObj = new object();

        public Dictionary<string, string> Oui { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The resource name is the assembly name, a dot, then file. Each line is split on tabs
        /// with empty fields dropped: the first field is the key, and the vendor is the third field
        /// if there is one, else the second. A later duplicate key overwrites an earlier one. A
        /// line with fewer than two fields throws, which stops loading and keeps the entries read
        /// so far.
        /// </summary>
        public VendorMap(string file = OUIFILE)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                using (var stream = assembly.GetManifestResourceStream(assembly.GetName().Name + "."+file))
                {
                    if (stream == null)
                    {
                        Log.Error(file+" can't be read");
                        return;
                    }


                    using (var reader = new StreamReader(stream))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            string[] oui = line.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                            Oui[oui[0]] = oui.Length > 2 ? oui[2] : oui[1];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to load oui file",ex);
            }
        }

        /// <summary>
        /// Keeps the text before the third '-' and removes the hyphens, so "00-1a-2b-3c-4d-5e"
        /// gives "001A2B". Only '-' counts as a separator; with fewer than three, the whole string
        /// is used. Keys in the file must be uppercase with no separators to match, and an unknown
        /// prefix gives null.
        /// </summary>
        public string GetVendor(string mac)
        {
            lock (lockObj)
            {
                int separatorCount = 0;
                int i;
                for (i = 0; i < mac.Length; ++i)
                {
                    if (mac[i] != '-') continue;
                    ++separatorCount;
                    if (separatorCount == 3)
                        break;
                }

                string identifier = mac[..i].Replace("-", string.Empty).ToUpper();
                return Oui.TryGetValue(identifier, out string value)?value:null;
            }
        }
    }
}
