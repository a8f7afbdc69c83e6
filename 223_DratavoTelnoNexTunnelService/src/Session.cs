using System;

namespace Dratavo.TelnoNex.TunnelService
{
    /// <summary>
    /// A tunnel session is addressed by its request path: /{channel}/{host}/{port}.
    /// </summary>
    internal static class Session
    {
        /// <summary>
        /// Splits the path of the request URL into its components, e.g.
        /// "http://server/ssl/10.0.0.5/443" gives ["ssl", "10.0.0.5", "443"]; null when the URL
        /// cannot be parsed.
        /// </summary>
        public static string[] ParseRequestUrl(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return null;
            }

            return Uri.UnescapeDataString(uri.AbsolutePath).Split('/', StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
