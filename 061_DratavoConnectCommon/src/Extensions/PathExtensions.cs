using System;
using System.IO;

namespace Dratavo.Connect.Common.Extensions
{
    /// <summary>
    /// Path helper extensions.
    /// </summary>
    public static class PathExtensions
    {
        /// <summary>
        /// Gets the file extension without the leading dot.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <returns>The extension without dot, or empty string if no extension.</returns>
        public static string GetExtensionWithoutDot(this string path)
        {
            // Path.GetExtension returns null for a null path, which becomes an empty string; for a
            // path such as "a.txt" it returns ".txt", so only the leading dot is trimmed.
            return Path.GetExtension(path)?.TrimStart('.') ?? string.Empty;
        }
    }
}
