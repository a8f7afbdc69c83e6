using System;
using System.Security.Cryptography;
using System.Text;

namespace Dratavo.Connect.Installer.Common
{
    public static class ConnectInstanceIdHelper
    {
        public static string CreateConnectInstanceId(string value)
        {
            // Null, empty or whitespace-only input yields null instead of a hash.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            var sb = new StringBuilder();
            
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(value));

                foreach (var b in hash)
                {
                    // Each of the 16 digest bytes becomes two lowercase hex digits, e.g. 0x0A
                    // gives "0a".
                    sb.Append(b.ToString("x2"));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// A new id for a fresh installation, from a random GUID.
        /// </summary>
        public static string CreateConnectInstanceIdFromGuid()
        {
            return CreateConnectInstanceId(Guid.NewGuid().ToString());
        }

        public static string CreateConnectInstanceIdFromAccessUrlAndPort(string serverAccessUrl, int protocolAdapterPort)
        {
            var serverHost = "127.0.0.1";

            // Fixing scheme. Expecting at least http
            if (serverAccessUrl != null && !serverAccessUrl.StartsWith("https://") && !serverAccessUrl.StartsWith("http://"))
            {
                // Adding a scheme lets a bare host parse as an absolute URI; a null URL skips
                // this, fails TryCreate and keeps the default host.
                serverAccessUrl = "https://" + serverAccessUrl;
            }

            if (Uri.TryCreate(serverAccessUrl, UriKind.Absolute, out var url) &&
                (url.HostNameType == UriHostNameType.Dns || url.HostNameType == UriHostNameType.IPv4 || url.HostNameType == UriHostNameType.IPv6) &&
                url.Host != "localhost" && url.Host != "[::1]" && url.Host != "[0:0:0:0:0:0:0:1]")
            {
                serverHost = url.Host;
            }

            // The port is part of the hashed text, so the same host with ports 8080 and 8081 gives
            // two different ids.
            return CreateConnectInstanceId($"{serverHost}:{protocolAdapterPort}");
        }
    }
}
