/*
 * Stateless helpers for the MQTT-RPC stack: they list local IPv4 addresses, take the last path
 * segment of a URL, look up error text by code, and turn an MQTT connect refusal code into a
 * message.
 */
using System.Net;
using System.Net.Sockets;


namespace Dratavo.Connect.Protocols.Stacks.MqttRpc
{
    public static class MqttRpcHelper
    {
        private const string ConnectionError = "Connection Refused";

        public static string GetLocalIpAddresses()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            // Only IPv4 entries are kept and joined with "; ", so a host without any gives an
            // empty string.
            return string.Join("; ", host.AddressList.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork));//ipv4 only
        }

        public static string? GetFileName(string? url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }
            // Splits on '/' only, so "a/b/fw.bin" gives "fw.bin"; a trailing slash gives an empty
            // string, a string without '/' comes back whole, and any query string stays attached.
            var parts = url.Split('/');
            var fileName = parts[^1];

            return fileName;
        }

        internal static string GetError(Dictionary<int, string>? source, int errorCode)
        {
            // An unknown code or a null table gives an empty string, never null.
            var errorMsg = "";
            if (source != null && source.TryGetValue(errorCode, out string? msg))
            {
                errorMsg = msg;
            }
            return errorMsg;
        }

        /// <summary>
        /// Status is used as a one-based index into the reason list, so 1 maps to the first entry and 5 to
        /// the last. Any other value gets the plain refusal text.
        /// </summary>
        public static string GetConnectErrorMsg(byte status)
        {
            if (status >= 1 && status <= ConnectionErrors.Length)
            {
                // For example, status 4 gives "Connection Refused, Bad user name or password".
                return $"Connection Refused, {ConnectionErrors[status - 1]}";
            }
            return ConnectionError;
        }

        private static readonly string[] ConnectionErrors =
        [
            "Unacceptable protocol version",
            "Identifier rejected",
            "Server unavailable",
            "Bad user name or password",
            "Not authorized"
        ];
    }
}
