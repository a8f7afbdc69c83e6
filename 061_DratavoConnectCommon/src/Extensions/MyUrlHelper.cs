using System;
using System.Linq;

namespace Dratavo.Connect.Common.Extensions
{
    /// <summary>
    /// URL helper methods.
    /// </summary>
    public class MyUrlHelper
    {
        /// <summary>
        /// Gets the domain from the URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>Returns the domain.</returns>
        public static string GetDomain(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            // Only leading and trailing whitespace is removed; whitespace inside the text is kept
            // and may make parsing fail, which returns null.
            if (url.Any(char.IsWhiteSpace))
            {
                url = url.Trim();
            }

            if (!url.Contains("://", StringComparison.Ordinal))
            {
                url = "http://" + url;
            }

            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return null;
            }

            // Host excludes the scheme, port, path and query.
            return uri.Host;
        }
    }
}
