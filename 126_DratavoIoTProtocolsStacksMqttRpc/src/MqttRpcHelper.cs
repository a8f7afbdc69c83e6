/*
 * Static helpers for the MQTT RPC stack that list local IPv4 addresses, take a file name from a
 * URL, look up error texts by code and build connection-refused messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc
{
    using Microsoft.Extensions.Configuration;
    using Dratavo.IoT.Protocols.Stacks.Base;
    
    public static class MqttRpcHelper
    {
        private const string ConnectionError = "Connection Refused";

        /// <summary>
        /// The order matters, because the connect status minus one is used as the index into this
        /// list.
        /// </summary>
        private static readonly string[] ConnectionErrors =
        [
            "Unacceptable protocol version",
            "Identifier rejected",
            "Server unavailable",
            "Bad user name or password",
            "Not authorized"
        ];

        public static string GetLocalIpAddresses()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            // Only IPv4 addresses are kept and they are joined with "; ", so a host with none
            // gives an empty string.
            return string.Join("; ", host.AddressList.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork));
        }

        public static string GetFileName(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return null;
            // The last '/' segment is returned, so "a/b/fw.bin" gives "fw.bin" and a trailing
            // slash gives an empty string.
            var parts = url.Split('/');
            return parts[^1];
        }

        internal static string GetError(Dictionary<int, string> source, int errorCode)
        {
            // An empty string, not null, is returned when the table is null or has no entry for
            // the code.
            var result = "";
            if (source == null) return result;

            if (source.TryGetValue(errorCode, out var errorMsg)) result = errorMsg;

            return result;
        }

        /// <summary>
        /// The status indexes the message list from one, so status 1 gives "Unacceptable protocol
        /// version" and any other status gives only the generic text.
        /// </summary>
        public static string GetConnectErrorMsg(byte status)
        {
            return status >= 1 && status <= ConnectionErrors.Length ? $"{ConnectionError}, {ConnectionErrors[status - 1]}" : ConnectionError;
        }

    }
}
