using Microsoft.AspNetCore.StaticFiles;

namespace Dratavo.Connect.ManagementServer.Services.FileStore;

/// <summary>
/// Maps a MIME content type back to a file extension using the same table that serves static
/// files.
/// </summary>
public static class ContentTypes
{
    private static readonly Dictionary<string, string> ExtensionsByContentType = new CustomContentTypeProvider().Mappings
        .GroupBy(x => x.Value, StringComparer.OrdinalIgnoreCase)
        .ToDictionary(g => g.Key, g => g.OrderBy(x => x.Key.Length).ThenBy(x => x.Key, StringComparer.Ordinal).First().Key.TrimStart('.'), StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The extension (without the dot) for the content type, e.g. "csv" for "text/csv"; null when
    /// the type is unknown. Parameters such as "; charset=utf-8" are ignored.
    /// </summary>
    public static string? ContentTypeToFileExtension(string? contentType)
    {
        if (string.IsNullOrWhiteSpace(contentType))
        {
            return null;
        }

        var mediaType = contentType.Split(';')[0].Trim();
        return ExtensionsByContentType.TryGetValue(mediaType, out var extension) ? extension : null;
    }
}
