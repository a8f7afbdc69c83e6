/*
 * Checks URLs for loopback hosts, extracts a port from a server bind URL and strips braces from
 * URL templates, and holds message constants for when a loopback address is rejected or
 * discouraged.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.IoT.Common
{
    public static class URIHelper
    {
        public const string NOLOOPBACKWARNING = @"We do not recommend using a loopback address (localhost or 127.0.0.1). If you do this, it can generate incorrect links and cause remote system components not to function.";

        public const string NOLOOPBACKERROR = @"We do not allow using a loopback address (localhost or 127.0.0.1) for this operation. Please use the fully qualified domain name (FQDN) instead.";

        public const string NOLOOPBACKERRORMQTTCLUSTER = "An MQTT server registered with a loopback address (localhost or 127.0.0.1) is not supported for protocol adapter clustering. Please use the fully qualified domain name (FQDN) when registering the server in DRATAVO Connect.";

        /// <summary>
        /// Matched as prefixes of what remains after the scheme and a leading IPv6 bracket are
        /// removed.
        /// </summary>
        private static List<string> loopbackWarnables = new List<string>() { "localhost", @"127.0.0.1", @"0:0:0:0:0:0:0:1", @"::1" };

        public static bool IsLoopback(string url)
        {
            url = url.ToLower();

            var schemeIndex = url.IndexOf("://", StringComparison.Ordinal);
            if (schemeIndex >= 0)
            {
                url = url.Substring(schemeIndex + 3);
            }

            url = url.TrimStart('[');

            foreach (var warnable in loopbackWarnables)
            {
                if (url.StartsWith(warnable))
                {
                    return true;
                }
            }

            return false;
        }

        public static int GetPortFromServerBindUrl(string serverBindUrl)
        {
            if (string.IsNullOrEmpty(serverBindUrl))
            {
                throw new ArgumentException("Failed to extract port number: ServerBindUrl is null or empty");
            }

            var tokens = serverBindUrl
                .ToLowerInvariant()
                .Replace("http:", "")
                .Replace("https:", "")
                .Split(':');

            if (tokens.Length < 2)
            {
                throw new ArgumentException("Failed to extract port number:  ServerBindUrl (" + serverBindUrl + ") does not contain port information");
            }

            var slashindex = tokens[1].IndexOf('/');
            var portstr = slashindex >= 0 ? tokens[1].Substring(0, slashindex) : tokens[1];

            if (!int.TryParse(portstr.Trim(), out var portnr))
            {
                throw new ArgumentException("Failed to extract port number:  ServerBindUrl (" + serverBindUrl + ") does not contain valid port number");
            }

            return portnr;
        }

        public static Uri NormalizeTemplateUrl(string template)
        {
            return new Uri(template.Replace("{", string.Empty).Replace("}", string.Empty));
        }
    }
}
