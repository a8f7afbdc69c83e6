using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using log4net;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt
{
    public static class MqttHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly string[] ConnectionErrors =
        {
            "Unacceptable protocol version",
            "Identifier rejected",
            "Server unavailable",
            "Bad user name or password",
            "Not authorized"
        };

        private const string ConnectionError = "Connection Refused";

        /// <summary>
        ///     Determine if the given topic (name) matches the given search query (filter).
        ///     ex: "device/apis/99", "device/apis/+" will match.
        /// </summary>
        /// <param name="topic">Topic/Channel (e.g. "device/apis/99")</param>
        /// <param name="wildcard">Filter (search query) with wildcard (e.g. "device/apis/+")</param>
        /// <returns>is matching with the given description and wildcard</returns>
        public static bool IsMatchingTopic(string topic, string wildcard)
        {
            var tArr = topic.Split('/');
            var wArr = wildcard.Split('/');

            for (var i = 0; i < tArr.Length; i++)
            {
                if (i >= wArr.Length)
                    return false;
                if (wArr[i].Equals("+"))
                    continue;
                if (wArr[i].Equals("#"))
                    return true;
                if (!wArr[i].Equals(tArr[i]))
                    return false;
            }

            // Handle cases like "a/b" && "a/b/#"
            if (wArr.Length > tArr.Length && wArr[tArr.Length].Equals("#"))
                return true;

            // Handle cases like "a/b/c" && "a/b/c"
            return wArr.Length == tArr.Length;
        }

        public static string GetLocalIpAddresses()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());

            return string.Join("; ", host.AddressList.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork));
        }

        public static string GetConnectErrorMsg(byte status)
        {
            return status >= 1 && status <= ConnectionErrors.Length
                ? $"{ConnectionError}, {ConnectionErrors[status - 1]}"
                : ConnectionError;
        }
    }
}
