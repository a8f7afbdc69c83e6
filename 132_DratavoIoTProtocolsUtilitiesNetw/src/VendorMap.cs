/*
 * Loads a table from MAC prefixes to hardware vendor names out of a tab-separated resource
 * embedded in the assembly, and looks up a MAC's vendor by its first three dash-separated groups.
 * If loading fails it is logged, and Oui keeps whatever was read, so GetVendor returns null for
 * the missing prefixes.
 */
using System.Reflection;

using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator;

public class VendorMap
{
    public const string OUIFILE = "oui-mac-prefix.txt";
    private readonly object lockObj = new();

    public Dictionary<string, string> Oui { get; set; } = [];

    public VendorMap(string file = OUIFILE)
    {
        try
        {
            var assm = Assembly.GetExecutingAssembly();
            using var stream = assm.GetManifestResourceStream($"{assm.GetName().Name}.{file}");
            if (stream == null)
            {
                Log.Error($"{file} can't be read");
                return;
            }

            using var f = new StreamReader(stream);
            string? line;
            while ((line = f.ReadLine()) != null)
            {
                var segments = line.Split(['\t'], StringSplitOptions.RemoveEmptyEntries);
                // The first field is the key; the vendor is the third field when present,
                // otherwise the second, and a later line with the same key replaces an earlier
                // one.
                Oui[segments[0].Trim()] = segments.Length > 2 ? segments[2].Trim() : segments[1].Trim();
            }
        }
        catch (Exception ex)
        {
            Log.Error("Failed to load oui file", ex);
        }
    }

    /// <summary>
    /// Find out what hardware vendor is associated with the MAC address
    /// </summary>
    /// <param name="mac">MAC address</param>
    /// <returns>Vendor or null</returns>
    public string? GetVendor(string mac)
    {
        lock (lockObj)
        {
            var k = 0;
            var i = 0;
            // The scan stops at the third dash, so "00-1a-2B-44-55-66" gives i = 8 and the key
            // "001A2B"; a string with no dashes is used whole, uppercased.
            for (; i < mac.Length; i++)
            {
                if (mac[i] == '-')
                {
                    k++;
                    if (k == 3)
                    {
                        break;
                    }
                }
            }

            var s = mac.Substring(0, i).Replace("-", string.Empty).ToUpper();
            return Oui.TryGetValue(s, out var vendor) ? vendor : null;
        }
    }

    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);
}
