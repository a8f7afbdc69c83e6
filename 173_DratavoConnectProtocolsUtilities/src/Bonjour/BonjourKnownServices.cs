using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Onvif.Models;
using Zeroconf;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator.Bonjour;

// ReSharper disable InconsistentNaming
public static class BonjourKnownServices
{
    public const string AxisVideo = "_axis-video._tcp.local.";
    public const string VapixHttp = "_vapix-http._tcp.local.";
    public const string VapixHttps = "_vapix-https._tcp.local.";
    public const string Hanwha = "_svnp._tcp.local.";

    public static void PopulateMetadata(DiscoveryDevice discoveryDevice, IZeroconfHost host)
    {
        //The protocols _axis-video, _vapix-http and _svnp (Hanwha) are only available in HTTP. The protocol _vapix-https is only available in HTTPS
        //_vapix-https requires some parameters from _vapix-http. So we need to scan for both if we want to cover HTTP and HTTPS devices
        foreach (var (_, service) in host.Services)
        {
            switch (service.Name)
            {
                //Example for _axis-video service:
                //Interfaces: eth: 172.28.7.3
                //ipFromMessage = 172.28.7.3
                //Services:
                //    _axis-video._tcp.local.
                //      Properties[0]
                //    sn=ACCC8EED814B
                //      Properties[1]
                //    macaddress=accc8eed814b
                //    path=axis-cgi/mediaclip.cgi
                //    model=AXIS M3205-LVE
                //    version=3.0
                //    LifetimeTimer: 65229
                //    Replies: 0
                //    ProtocolType: Udp
                //    ResourceRecords:
                //      Name = _axis-video._tcp.local.
                //        ResourceRecords.Count()=3
                //        rr.Name=ACCC8EED814B [-92] TXT [-84]
                //        TTL=4500`
                case AxisVideo:
                // Axis video and Hanwha share one path: MAC from the TXT record, model and serial
                // parsed from the display name.
                case Hanwha:
                    discoveryDevice.MacAddress ??= GetValue(service, 0, "macaddress");
                    // Skip the name parsing once both model and serial are already known.
                    if (!string.IsNullOrEmpty(discoveryDevice.Model) && !string.IsNullOrEmpty(discoveryDevice.Serial))
                    {
                        break;
                    }

                    if (TryExtractAxisOrHanwhaCameraModel(host.DisplayName, out var model, out var serial))
                    {
                        discoveryDevice.Model ??= model;
                        discoveryDevice.Serial ??= serial;
                    }

                    break;

                //   Example for _vapix-https service
                //   Interfaces: eth: 172.28.10.76
                //    ipFromMessage = 172.28.10.76
                //    Services:
                //    _vapix-https._tcp.local.
                //    Properties[0]
                //    serialnumber=ACCC8EEFD247
                //    model=AXIS P1435-LE
                //    version=11.11.113.3
                //    macaddress=accc8eefd247
                //    os=Light embedded
                //    httpPath=axis-cgi/param.cgi
                //    axisBoa=axis-cgi/boaparams.cgi
                //    ProtocolType: Udp
                case VapixHttps:
                    discoveryDevice.HttpsAvailable = true;
                    // Only the "sn" key is read here, even though the sample record lists the
                    // serial under "serialnumber".
                    discoveryDevice.Serial ??= GetValue(service, 0, "sn");
                    if (!string.IsNullOrEmpty(discoveryDevice.Model))
                    {
                        break;
                    }

                    if (TryExtractAxisOrHanwhaCameraModel(host.DisplayName, out var modelName, out var _))
                    {
                        discoveryDevice.Model ??= modelName;
                    }

                    break;
                //   Example for _vapix-http service
                //   Interfaces: eth: 172.28.9.185
                //    ipFromMessage = 172.28.9.185
                //    Services:
                //    _vapix-http._tcp.local.
                //    Properties[0]
                //      sn=ACCC8EC5EC1F
                //    macaddress=accc8ec5ec1f 
                //    path=axis-cgi/mediaclip.cgi 
                //    model=Q6035-E PTZ Dome Network Camera 
                //    version=5.51
                case VapixHttp:
                    discoveryDevice.Serial ??= GetValue(service, 0, "sn");
                    if (string.IsNullOrEmpty(discoveryDevice.Model) && TryExtractAxisOrHanwhaCameraModel(host.DisplayName, out modelName, out var _))
                    {
                        discoveryDevice.Model ??= modelName;
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Reads one key from the given TXT property set and returns null when the key or the set is
    /// absent.
    /// </summary>
    private static string? GetValue(IService service, int propertySet, string key)
    {
        string? value = null;
        if (propertySet < service.Properties.Count)
        {
            service.Properties[propertySet]?.TryGetValue(key, out value);
        }
        return value;
    }

    /// <summary>
    /// Splits at the last hyphen, so "AXIS M3205-LVE - ACCC8EED814B" gives model "AXIS M3205-LVE"
    /// and serial "ACCC8EED814B".
    /// </summary>
    private static bool TryExtractAxisOrHanwhaCameraModel(string value, out string? model, out string? sn)
    {
        model = null;
        sn = null;

        if (string.IsNullOrEmpty(value))
        {
            return false;
        }

        var index = value.LastIndexOf('-');
        // Fails when there is no hyphen, it comes first, or it comes last, so neither part is
        // empty before trimming.
        if (index <= 0 || index == value.Length - 1)
        {
            return false;
        }
        model = value.Substring(0, index).Trim();
        sn = value[(index + 1)..].Trim();
        return true;
    }
}
