/*
 * Fills MAC address, model, serial and HTTPS availability on a DiscoveryDevice from a resolved
 * Zeroconf host. It reads TXT-record properties and splits the host's display name. Services are
 * matched on the exact type strings in the constants, including the trailing "local.". Fields are
 * set with ??=, so repeated calls for the same device, as BonjourDiscoverer makes for each IP, add
 * missing values without overwriting earlier ones.
 */
using Dratavo.IoT.Protocols.Utilities.NetworkLocator.Onvif.Models;
using Zeroconf;

namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator.Bonjour;

public static class BonjourKnownServices
{
    public const string AxisVideo = "_axis-video._tcp.local.";
    public const string VapixHttp = "_vapix-http._tcp.local.";
    public const string VapixHttps = "_vapix-https._tcp.local.";
    public const string Hanwha = "_svnp._tcp.local.";

    public static void PopulateMetadata(DiscoveryDevice discoveryDevice, IZeroconfHost host)
    {
        // The switch has no default, so services that match no constant are ignored.
        foreach (var (key, service) in host.Services)
        {
            var serviceName = service.Name;
            switch (serviceName)
            {
                case AxisVideo:
                case Hanwha:
                    // The MAC address comes only from the first property set, under the key
                    // "macaddress".
                    discoveryDevice.MacAddress ??= GetValue(service, 0, "macaddress");
                    // Because && binds tighter than ||, this skips when both model and serial are
                    // already set, or when the display name cannot be split. The continue then
                    // moves to the next service.
                    if (!string.IsNullOrEmpty(discoveryDevice.Model) && !string.IsNullOrEmpty(discoveryDevice.Serial) ||
                        !TryExtractAxisOrHanwhaCameraModel(host.DisplayName, out var model, out var serialNumber))
                    {
                        continue;
                    }

                    //Extract Camera Model and sn number can be identified using below
                    discoveryDevice.Model ??= model;
                    discoveryDevice.Serial ??= serialNumber;
                    continue;

                case VapixHttps:
                    discoveryDevice.HttpsAvailable = true;
                    // HTTPS sets its flag and then also runs the HTTP branch, so serial and model
                    // are read for both types.
                    goto case VapixHttp;

                case VapixHttp:
                    // Here the serial comes from the "sn" TXT key, not from the display name.
                    discoveryDevice.Serial ??= GetValue(service, 0, "sn");
                    // Only the model is taken from the display name. Its serial part is discarded.
                    if (string.IsNullOrEmpty(discoveryDevice.Model) &&
                        TryExtractAxisOrHanwhaCameraModel(host.DisplayName, out model, out _))
                    {
                        //Extract Camera Model can be identified using below
                        discoveryDevice.Model ??= model;
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Returns null when the index is past the property sets, when that set is null, or when the
    /// key is absent.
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
    /// Splits at the last hyphen and trims both sides. "Cam X-ABC123" gives model "Cam X" and
    /// serial "ABC123". "A-B-C" gives "A-B" and "C". A hyphen at the first or last position, or no
    /// hyphen at all, returns false.
    /// </summary>
    private static bool TryExtractAxisOrHanwhaCameraModel(string value, out string? model, out string? sn)
    {
        model = null;
        sn = null;

        if (string.IsNullOrEmpty(value))
        {
            return false;
        }

        var hyphenIndex = value.LastIndexOf('-');
        if (hyphenIndex <= 0 || hyphenIndex == value.Length - 1)
        {
            return false;
        }

        model = value[..hyphenIndex].Trim();
        sn = value[(hyphenIndex + 1)..].Trim();
        return true;
    }
}
