using Dratavo.SurfBrowser.WindowsModern.Logging;
using System;
using System.Text.RegularExpressions;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    /// <summary>
    /// Provides helper methods for cleaning and normalizing URLs.
    /// </summary>
    internal static class UrlHelper
    {
        /// <summary>
        /// This limit is applied to every regex call below, so each match or replace on very long
        /// input is cut off after 2 seconds.
        /// </summary>
        private const int RegexTimeoutSeconds = 2;

        /// <summary>
        /// Removes protocol (http:// or https://), "www", trailing port number, and trailing slash from a URL.
        /// </summary>
        /// <param name="url">The original URL.</param>
        /// <returns>A cleaned-up version of the URL.</returns>
        public static (string Domain, int Port) StripUrl(string url)
        {
            // These patterns run in order after the port has already been removed. The ":\d+"
            // entry only catches a second port-like segment, or one whose number did not fit in an
            // int.
            string[] patterns =
            {
                    @"^https?://",  // Remove protocol
                    @"^www\.",      // Remove "www."
                    @":\d+",        // Remove trailing port (e.g. :1234)
                    @"/$"           // Remove trailing slash
            };

            string strippedUrl = url;
            // A value of -1 means no port was found, or the digits were too large for an int.
            int extractedPort = -1;
            TimeSpan regexTimeout = TimeSpan.FromSeconds(RegexTimeoutSeconds);

            try
            {
                // Extract port before stripping if present
                var portMatch = Regex.Match(strippedUrl, @":(\d+)", RegexOptions.None, regexTimeout);
                if (portMatch.Success && int.TryParse(portMatch.Value.Substring(1), out int port))
                {
                    extractedPort = port;
                    // Replace removes every occurrence of the matched text, not only the first.
                    strippedUrl = strippedUrl.Replace(portMatch.Value, string.Empty);
                }

                foreach (var pattern in patterns)
                {
                    strippedUrl = Regex.Replace(strippedUrl, pattern, string.Empty, RegexOptions.IgnoreCase, regexTimeout);
                }
            }
            catch (RegexMatchTimeoutException)
            {
                // Return original URL if regex takes too long (possible ReDoS)
                return (url, extractedPort);
            }

            // TrimEnd removes any remaining trailing slashes, since the regex removed only one. A
            // null url is not handled and throws from Regex.Match before this point.
            return (strippedUrl.TrimEnd('/'), extractedPort);
        }

        /// <summary>
        /// Removes the query parameters from the given URL, if any.
        /// </summary>
        /// <param name="url">Full URL string.</param>
        /// <param name="logger">Instance of logger interface.</param>
        /// <returns>URL without query parameters.</returns>
        public static string RemoveQueryParamFromUrl(string url,ITraceLogger logger)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                // Null, empty or whitespace input is returned unchanged rather than throwing.
                return url;
            }

            try
            {
                // Relative or malformed strings make Uri throw, and that is handled below.
                var uri = new Uri(url);
                // Get base URL without query or fragment
                return uri.GetLeftPart(UriPartial.Path);
            }
            catch (UriFormatException ex)
            {
                // On failure the original string is returned and the error is logged, so callers
                // always get a usable string. The logger must be non-null for this path.
                logger.Error($"Failed to Remove Query Param from url with exception {ex}");
                return url;
            }
        }
    }
}
