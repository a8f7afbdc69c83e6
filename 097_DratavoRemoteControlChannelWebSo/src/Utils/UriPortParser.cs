/*
 * Reads the port from an address string, returning the caller's default when the address has no
 * colon or no colon followed by digits.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Dratavo.RemoteControl.Channel.WebSocket.Utils
{
    public static class UriPortParser
    {
        public static int ParseOrDefault(string address, int defaultPort)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (!address.Contains(ConstSeparator, StringComparison.OrdinalIgnoreCase))
            {
                return defaultPort;
            }

            var portRegex = new Regex("(?<port>:\\d+)",
                RegexOptions.None,
                TimeSpan.FromSeconds(2));
            var match = portRegex.Match(address);
            if (match.Success && 0 < match.Length)
            {
                // Drops the leading colon, so ":8080" parses to 8080.
                return int.Parse(match.Result(ConstMatchPort).Substring(1), CultureInfo.CurrentCulture);
            }

            return defaultPort;
        }

        private const string ConstSeparator = ":";
        private const string ConstMatchPort = "${port}";
    }
}
