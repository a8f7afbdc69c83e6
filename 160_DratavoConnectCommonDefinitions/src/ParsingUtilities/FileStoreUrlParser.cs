using System;
using System.Linq;

namespace Dratavo.Connect.Common.Definitions.ParsingUtilities
{
    public class FileStoreUrlParser
    {
        /// <summary>
        /// Length of a hyphenated Guid string, 36 characters; tokens are cut to this length.
        /// </summary>
        private static int expectedLength = Guid.Empty.ToString().Length;
        const string separator = "download/";

        /// <summary>
        /// Extract FileTokens from FileStoreUrl
        /// </summary>
        /// <param name="url">FileStore Url </param>
        /// <returns>Returns Filetoken if valid, otherwise returns the null value</returns>
        /// <remarks>example: <see cref="Guid.Empty"/> is valid token</remarks>
        public static string? ExtractToken(string? url)
        {
            if (string.IsNullOrWhiteSpace(url)) return null;
            try
            {
                if (!url.Contains(separator)) return null;
                // Takes the text after the first "download/" and keeps its first 36 characters. A
                // shorter remainder makes Substring throw, which the catch turns into null; any 36
                // characters are accepted, not only a valid Guid.
                string filetoken = url.Trim('/').Split(separator).ToList()[1]!.Substring(0, expectedLength);
                //The length of Token and Guid string should be the same.
                return filetoken.Length == expectedLength ? filetoken : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// For Device type certificate, find the "download/" segment and use it as a base URL. 
        /// </summary>
        /// <param name="input">FileStore URL</param>
        /// <param name="baseUrl"></param>
        /// <returns>Base url + /download/{filetoken} can be create a new download relative path.
        /// otherwise returns input url.</returns>
        public static string? BuildProperFileStoreDownloadUrl(string? input, string baseUrl = "")
        {
            (bool success, string downloadPath) = ToRelativePath(input);
            if (!success) return input;
            return baseUrl + downloadPath;
        }

        /// <summary>
        /// Extracts a relative path starting from ""/download/"
        /// </summary>
        /// <param name="fullUrl"></param>
        /// <returns>
        /// Tuple containing success flag and relative path:
        /// - (true, "/download/...") if found
        /// - (false, original input) if not found or invalid
        /// </returns>
        public static (bool success, string path) ToRelativePath(string fullUrl)
        {
            if (string.IsNullOrEmpty(fullUrl))
                return (false, fullUrl);

            string marker = "/download/";
            int markerIndex = fullUrl.IndexOf(marker, StringComparison.OrdinalIgnoreCase);

            if (markerIndex == -1)
                return (false, fullUrl);

            return (true, fullUrl.Substring(markerIndex));
        }
    }
}
