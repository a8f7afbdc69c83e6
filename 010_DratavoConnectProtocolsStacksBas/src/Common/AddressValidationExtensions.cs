using System.Net;

namespace Dratavo.Connect.Common;

/// <summary>
/// Address check of the bulk-import rows (declared nowhere in the tree; written from its callers, the bulk-import
/// handlers here and in the REST adapter).
/// </summary>
public static class AddressValidationExtensions
{
    /// <summary>
    /// True for an IP address, an IP endpoint (address:port) or a fully qualified host name, with or without a port.
    /// </summary>
    public static bool IsValidAddress(this string address)
    {
        if (string.IsNullOrWhiteSpace(address))
            return false;

        if (IPEndPoint.TryParse(address, out _))
            return true;

        var host = address;
        var colon = address.LastIndexOf(':');
        if (colon > 0)
        {
            if (!ushort.TryParse(address.AsSpan(colon + 1), out var port) || port == 0)
                return false;
            host = address[..colon];
        }

        return Uri.CheckHostName(host) == UriHostNameType.Dns;
    }
}
