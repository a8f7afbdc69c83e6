using System.Net;
using System.Net.NetworkInformation;

namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     The networking utilities.
/// </summary>
public static class NetworkingUtils
{
    /// <summary>
    ///     The method to return the FQDN of the computer.
    /// </summary>
    /// <returns>
    ///     The string value.
    /// </returns>
    public static string GetFqdn()
    {
        // An empty domain gives ".", which is appended, so a host with no domain comes out as
        // "host.".
        var hostDomain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
        var host = Dns.GetHostName();

        hostDomain = "." + hostDomain;
        // Keeps a host name that already carries the domain from being doubled.
        if (!host.EndsWith(hostDomain))
        {
            host += hostDomain;
        }
        return host;
    }
}
