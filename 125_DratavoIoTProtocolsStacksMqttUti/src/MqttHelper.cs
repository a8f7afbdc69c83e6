/*
 * Static helpers for MQTT clients. They match topics against filters that use the + and #
 * wildcards, list this host's IPv4 addresses, and turn a connect status byte into readable text.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;

using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Dratavo.IoT.Common.Logging;

public static class MqttHelper
{
    private const string ConnectionError = "Connection Refused";
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// The order follows the MQTT 3.1.1 CONNACK return codes 1 to 5, so index status - 1 selects
    /// the text.
    /// </summary>
    private static readonly string[] ConnectionErrors =
    {
        "Unacceptable protocol version",
        "Identifier rejected",
        "Server unavailable",
        "Bad user name or password",
        "Not authorized"
    };

    /// <summary>
    /// Walks both strings with one cursor each. A + in the filter moves the topic cursor to the
    /// next '/' or to the end. A # at the start or after '/' matches the rest. For example, "a/b/c"
    /// matches "a/+/c" and "a" matches "a/#".
    /// </summary>
    public static bool IsMatchingTopic(string topic, string wildcard)
    {
        var t = -1;
        var w = -1;

        while (true)
        {
            t++;
            w++;

            if (t >= topic.Length && w >= wildcard.Length)
            {
                return true;
            }

            if (w >= wildcard.Length)
            {
                return false;
            }

            if (t >= topic.Length)
            {
                // This handles a topic that ends where the filter still has "/#". That suffix also
                // matches the parent level.
                if (wildcard[w] == '/' && wildcard[w + 1] == '#')
                {
                    return true;
                }

                return false;
            }

            var tc = topic[t];
            var wc = wildcard[w];

            if (wc == '#' && (w == 0 || wildcard[w - 1] == '/'))
            {
                return true;
            }

            if (wc == '+')
            {
                w++;
                while (tc != '/')
                {
                    t++;
                    if (t >= topic.Length)
                    {
                        break;
                    }

                    tc = topic[t];
                }
            }
            else if (tc != wc)
            {
                break;
            }
        }

        return false;
    }

    /// <summary>
    /// Only IPv4 addresses are kept, joined with "; ". The result is empty text if the host has
    /// none.
    /// </summary>
    public static string GetLocalIpAddresses()
    {
        var host = Dns.GetHostEntry(Dns.GetHostName());

        return string.Join("; ", host.AddressList.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork));
    }

    /// <summary>
    /// Status 4 gives "Connection Refused, Bad user name or password". Status 0, or anything above
    /// 5, gives just "Connection Refused".
    /// </summary>
    public static string GetConnectErrorMsg(byte status)
    {
        if (status >= 1 && status <= ConnectionErrors.Length)
        {
            return $"{ConnectionError}, {ConnectionErrors[status - 1]}";
        }

        return ConnectionError;
    }
}
