namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System.IO;
    using System.Linq;

    /// <summary>
    /// The file type (extension without the dot) of a download.
    /// </summary>
    public static class FileTypeHelper
    {
        /// <summary>
        /// From the file name, else from the mime type; null when neither tells.
        /// </summary>
        public static string? ExtractFileType(string mimeType, string filePath)
        {
            var extension = Path.GetExtension(filePath ?? string.Empty).TrimStart('.');
            if (!string.IsNullOrEmpty(extension))
            {
                return extension.ToLowerInvariant();
            }

            return MimeMapping.Extensions.FirstOrDefault(pair => string.Equals(pair.Value, mimeType, System.StringComparison.OrdinalIgnoreCase)).Key;
        }
    }
}
