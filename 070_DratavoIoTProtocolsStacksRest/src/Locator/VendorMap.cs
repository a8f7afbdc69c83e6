using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using log4net;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Locator
{
    public class VendorMap
    {
        public const string OUIFILE = "Locator.oui-mac-prefix.txt";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly object lockObj = new Object();

        public Dictionary<string, string> Oui { get; set; } = new Dictionary<string, string>();

        public bool Initialize(string file= OUIFILE)
        {
            try
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                using (Stream stream = myAssembly.GetManifestResourceStream(myAssembly.GetName().Name + "." + file))
                {
                    if (stream == null)
                    {
                        Log.Error(file + " can't be read");
                        return false;
                    }

                    using (var reader = new StreamReader(stream))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            var fields = line.Split('\t');
                            Oui[fields[0]] = fields[1];
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error($"Failed :{e}");
                return false;
            }
        }

        /// <summary>
        /// The key is the text before the third dash, with dashes removed, in uppercase:
        /// "aa-bb-cc-dd-ee-ff" → "AABBCC". With fewer dashes the whole string is used.
        /// </summary>
        public string GetVendor(string mac)
        {
            lock (lockObj)
            {
                var count = 0;
                int i;
                for (i = 0; i < mac.Length; i++)
                {
                    if (mac[i] == '-')
                    {
                        count++;
                        if (count == 3)
                        {
                            break;
                        }
                    }
                }

                var key = mac.Substring(0, i).Replace("-", string.Empty).ToUpper();
                return Oui.TryGetValue(key, out var value) ? value : null;
            }
        }
    }
}
