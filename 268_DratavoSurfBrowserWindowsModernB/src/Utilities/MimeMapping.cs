namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Mime type of a file name or url by its extension (System.Web.MimeMapping is .NET Framework
    /// only).
    /// </summary>
    public static class MimeMapping
    {
        private const string DefaultMimeType = "application/octet-stream";

        /// <summary>
        /// Keys are extensions without the dot and are compared ignoring case, so "PDF" and "pdf"
        /// map alike.
        /// </summary>
        internal static readonly Dictionary<string, string> Extensions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "pdf", "application/pdf" }, { "zip", "application/zip" }, { "json", "application/json" }, { "xml", "application/xml" },
            { "doc", "application/msword" }, { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { "xls", "application/vnd.ms-excel" }, { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { "ppt", "application/vnd.ms-powerpoint" }, { "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { "exe", "application/x-msdownload" }, { "msi", "application/x-msi" }, { "txt", "text/plain" }, { "csv", "text/csv" },
            { "htm", "text/html" }, { "html", "text/html" }, { "css", "text/css" }, { "js", "text/javascript" },
            { "png", "image/png" }, { "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "gif", "image/gif" }, { "bmp", "image/bmp" },
            { "svg", "image/svg+xml" }, { "ico", "image/x-icon" }, { "mp3", "audio/mpeg" }, { "wav", "audio/wav" }, { "mp4", "video/mp4" },
        };

        public static string GetMimeMapping(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return DefaultMimeType;
            }

            var path = Uri.TryCreate(fileName, UriKind.Absolute, out var uri) && !uri.IsFile ? uri.AbsolutePath : fileName;
            // An unknown or missing extension falls back to the octet-stream default, never to
            // null.
            return Extensions.TryGetValue(Path.GetExtension(path).TrimStart('.'), out var mimeType) ? mimeType : DefaultMimeType;
        }
    }
}
