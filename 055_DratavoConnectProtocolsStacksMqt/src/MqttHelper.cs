/*
 * Static MQTT helpers that match a topic against a subscription filter with + and # wildcards,
 * list the host's IPv4 addresses, and turn a refused-connection status byte into a message.
 */
using Dratavo.Connect.Common.Logging;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities
{
    public static class MqttHelper
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        private const string
            //MQTT connection error code descriptions
            ConnectionError = "Connection Refused";
        /// <summary>
        /// Indexed by the refusal code minus one, so status 1 gives the first entry. Any other status
        /// yields only the prefix.
        /// </summary>
        static readonly string[] ConnectionErrors =
        [
            "Unacceptable protocol version",
            "Identifier rejected",
            "Server unavailable",
            "Bad user name or password",
            "Not authorized"
        ];

        /// <summary>
        /// Walks both strings in step. A '+' skips the topic up to the next '/', and the character
        /// after the '+' is then passed over together with that '/'. For example, "a/b/c" matches
        /// "a/+/c", and it also matches "a/#".
        /// </summary>
        public static bool IsMatchingTopic(string topic, string wildcard)
        {
            var i = -1;
            var j = -1;
            while (true)
            {
                i++;
                j++;
                if (i >= topic.Length && j >= wildcard.Length)
                {
                    return true;
                }
                if (j >= wildcard.Length)
                {
                    return false;
                }
                // The topic ended first; it still matches when the rest of the filter starts with
                // "/#", so "a" matches "a/#".
                if (i >= topic.Length)
                {
                    if (wildcard[j] == '/' && j + 1 < wildcard.Length && wildcard[j + 1] == '#')
                    {
                        return true;
                    }
                    return false;
                }

                var topicChar = topic[i];
                var wildcardChar = wildcard[j];

                // '#' counts as a wildcard only at the start of the filter or right after '/', and
                // then it accepts the rest of the topic.
                if (wildcardChar == '#' && (j == 0 || wildcard[j - 1] == '/'))
                {
                    return true;
                }

                if (wildcardChar == '+')
                {
                    j++;
                    while (topicChar != '/')
                    {
                        i++;
                        if (i >= topic.Length)
                        {
                            break;
                        }
                        topicChar = topic[i];
                    }
                }
                else if (topicChar != wildcardChar)
                {
                    break;
                }
            }

            return false;
        }

        public static string GetLocalIpAddresses()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            // Only IPv4 addresses are kept, joined with "; "; a host with none gives an empty
            // string.
            return string.Join("; ", host.AddressList
                .Where(ip => ip.AddressFamily == AddressFamily.InterNetwork));
        }

        /// <summary>
        /// For example, status 4 gives "Connection Refused, Bad user name or password".
        /// </summary>
        public static string GetConnectErrorMsg(byte status)
        {
            if (status < 1 || status > ConnectionErrors.Length)
            {
                return ConnectionError;
            }
            else
            {
                return ConnectionError + ", " + ConnectionErrors[status - 1];
            }

        }
    }
}
