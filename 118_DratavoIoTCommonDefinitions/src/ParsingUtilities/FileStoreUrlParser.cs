using System.Linq;

namespace Dratavo.IoT.Common.Definitions.ParsingUtilities;

public class FileStoreUrlParser
{
    private const string separator = "download/";
    /// <summary>
    /// A formatted Guid is 36 characters, for example 8-4-4-4-12 hex digits plus four hyphens.
    /// </summary>
    private static int expectedLength = Guid.Empty.ToString().Length;

    /// <summary>
    /// Extracts a file token from a URL where separator is "download/"
    /// </summary>
    /// <param name="url">string in the form of a url</param>
    /// <returns>Token if it exists in the url</returns>
    public static string ExtractToken(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        try
        {
            if (!url.Contains(separator))
            {
                return null;
            }

            // Only the part after the first separator is used; a URL ending in the separator has
            // an empty part, so Substring throws and the catch returns null.
            var extension = url.Trim('/')
                .Split(separator)
                .ToList()[1];

            // Anything after the first 36 characters, such as a file name or query, is dropped.
            var token = extension.Substring(0, expectedLength);
            return token.Length == expectedLength ? token : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

/// <summary>
    /// Converts host URLs from full format (e.g. {scheme}://{host}/download/{token}) to a relative one prefixed with the given base URL.
    /// </summary>
    public static string BuildProperFileStoreDownloadUrl(string input, string baseUrl = "")
    {
        // On failure the input is returned unchanged and baseUrl is not applied.
        var (success, url) = ToRelativePath(input);
        if (!success)
        {
            return input;
        }
        return baseUrl + url;
    }

    public static (bool, string) ToRelativePath(string fullUrl)
    {
        if (string.IsNullOrEmpty(fullUrl))
        {
            return (false, fullUrl);
        }
        const string downloadPathSegment = "/download/";
        // Case insensitive, unlike ExtractToken, which matches "download/" with exact case.
        var index = fullUrl.IndexOf(downloadPathSegment, StringComparison.OrdinalIgnoreCase);
        if (index == -1)
        {
            return (false, fullUrl);
        }
        return (true, fullUrl[index..]);
    }

}
