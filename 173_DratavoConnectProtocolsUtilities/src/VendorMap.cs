using Dratavo.Connect.Common.Logging;
using System.Reflection;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator;

/// <summary>
/// Vendor map That maps the MAC to Vendor
/// </summary>
public class VendorMap
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// The file containing the vendor ID mapping 
    /// </summary>
    public const string OUIFILE = "oui-mac-prefix.txt";

    /// <summary> 
    /// Represents IEEE OUI to Organization mapping
    /// </summary>
    public Dictionary<string, string> Oui { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// To make the method thread safe
    /// </summary>
    private readonly object lockObj = new object();

    public VendorMap(string file = OUIFILE)
    {
        try
        {
            var assembly = Assembly.GetExecutingAssembly();
            using (var oui = assembly.GetManifestResourceStream(assembly.GetName().Name + "." + file))
            {
                if (oui == null)
                {
                    Log.Error($"{file} can't be read");
                    return;
                }
                else
                {
                    using (var rd = new StreamReader(oui))
                    {
                        string line;
                        while ((line = rd.ReadLine()) != null)
                        {
                            // Each line is tab-separated: prefix, then a short name and an
                            // optional long name. The long name in the third column is preferred
                            // when present.
                            var split = line.Split(['\t'], StringSplitOptions.RemoveEmptyEntries);
                            // A line with no tab leaves only one entry, so split[1] throws and the
                            // catch below ends loading with the entries read so far.
                            Oui[split[0].Trim()] = split.Length > 2 ? split[2].Trim() : split[1].Trim();
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Failed to load oui file", ex);
        }
    }
    /// <summary>
    /// The method takes MAC Address as the input and returns the vendor associated with it 
    /// </summary>
    public string GetVendor(string mac)
    {
        lock (lockObj)
        {
            var macCounter = 0;
            var i = 0;
            // Stops at the third dash, so a prefix is read from dash-separated MACs only.
            // "00-1A-2B-3C-4D-5E" gives "001A2B". A MAC with other separators is used whole and
            // will not match.
            for (; i < mac.Length; ++i)
            {
                if (mac[i] == '-')
                {
                    ++macCounter;
                    if (macCounter == 3)
                    {
                        break;
                    }
                }
            }

            var prefix = mac.Substring(0, i).Replace("-", string.Empty).ToUpper();
            return Oui.TryGetValue(prefix, out var vendor) ? vendor : null;
        }
    }
}
