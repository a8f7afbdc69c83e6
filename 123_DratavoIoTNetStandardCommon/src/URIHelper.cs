/*
 * Works on server URL strings: a prefix test for loopback hosts together with the messages shown
 * to users, port extraction from a bind URL, and removal of template braces before building a Uri.
 * Only NormalizeTemplateUrl parses with Uri; the other two work on raw text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.NetStandardCommon
{
    public static class URIHelper
    {
        public const string NOLOOPBACKWARNING = "We do not recommend using a loopback address (localhost or 127.0.0.1). If you do this, it can generate incorrect links and cause remote system components not to function.";
        public const string NOLOOPBACKERROR = "We do not allow using a loopback address (localhost or 127.0.0.1) for this operation. Please use the fully qualified domain name (FQDN) instead.";
        public const string NOLOOPBACKERRORMQTTCLUSTER = "An MQTT server registered with a loopback address (localhost or 127.0.0.1) is not supported for protocol adapter clustering. Please use the fully qualified domain name (FQDN) when registering the server in DRATAVO Connect.";

        /// <summary>
        /// Both the full and the compressed IPv6 loopback forms are listed; the brackets around
        /// IPv6 hosts are stripped in IsLoopback.
        /// </summary>
        static List<string> loopbackWarnables = new List<string>()
            {
                "localhost",
                "127.0.0.1",
                "0:0:0:0:0:0:0:1",
                "::1"
            };

        public static bool IsLoopback(string url)
        {
            // Lowercasing makes "LocalHost" match; a null url throws here.
            url = url.ToLower();
            int schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
            if (schemeEnd >= 0)
            {
                url = url.Substring(schemeEnd + 3).TrimStart('[');
            }
            
            return loopbackWarnables.Any(url.StartsWith);
        }

        public static int GetPortFromServerBindUrl(string serverBindUrl)
        {
            if (string.IsNullOrEmpty(serverBindUrl))
            {
                throw new ArgumentException("Failed to extract port number: ServerBindUrl is null or empty");
            }

            string input = serverBindUrl.ToLowerInvariant().Replace("http:", "").Replace("https:", "");

            string[] parts = input.Split(':');
            if (parts.Length < 2)
            {
                throw new ArgumentException("Failed to extract port number:  ServerBindUrl (" + serverBindUrl + ") does not contain port information");
            }

            int index = parts[1].IndexOf('/');
            // Only the text before the first '/' is kept: "443/" gives "443".
            string portString = index >= 0 ? parts[1].Substring(0, index) : parts[1];

            // The range is not checked, so any parsable int, including 0 or a negative number, is
            // returned.
            if (!int.TryParse(portString.Trim(), out var port))
            {
                throw new ArgumentException("Failed to extract port number:  ServerBindUrl (" + serverBindUrl + ") does not contain valid port number");
            }

            return port;
        }

        /// <summary>
        /// Normalize url template in DRATAVO Connect
        /// </summary>
        /// <param name="template">Template used anytimes to PA to MS communication happens</param>
        /// <returns>url in Uri representation witout trailing slash</returns>
        public static Uri NormalizeTemplateUrl(string template)
        {
            return new Uri(template.Replace("{", "").Replace("}", ""));
        }
    }
}
