/*
 * Decides whether a SQL Server target names this machine: it strips the port and instance,
 * resolves the host through DNS and checks whether any IPv4 address on a local network interface
 * is among the results.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Common.Databases;

public static class SQLServerHelper
{
    public static bool SqlServerIsLocal(string server, ILogWrapper log)
    {
        var sqlServerName = server;

        // Example: "host\inst,1433" becomes "host\inst" here, then "host" after the instance split
        // below.
        if (sqlServerName.Contains(','))
        {
            sqlServerName = sqlServerName.Split(',')[0];
        }

        if (sqlServerName.Contains('\\'))
        {
            sqlServerName = sqlServerName.Split('\\')[0];
        }

        var ips = Dns.GetHostAddresses(sqlServerName);

        log.Info($"Resolved {sqlServerName} to IPs: {string.Join(",", ips.AsEnumerable())}");

        // Only IPv4 addresses are compared, so a host that matches only through an IPv6 address
        // returns false.
        return NetworkInterface.GetAllNetworkInterfaces()
                    .Select(x => x.GetIPProperties())
                    .SelectMany(x => x.UnicastAddresses)
                    .Select(x => x.Address)
                    .Where(x => x.AddressFamily == AddressFamily.InterNetwork)
                    .Any(x => ips.Contains(x));
    }
}
