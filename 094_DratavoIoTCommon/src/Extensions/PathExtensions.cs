namespace Dratavo.IoT.Common.Extensions
{
    /// <summary>
    /// Extension class for path operations in C#
    /// </summary>
    public static class PathExtensions
    {
        /// <summary>
        /// Returns the extension in the provided path string, without the preceding dot.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetExtensionWithoutDot(string path)
        {
            // Path.GetExtension is used to determine the file extension reliably.
            path = Path.GetExtension(path);

            // Isn't really a concern, but in the odd case this is null, an empty string is returned.
            if (path == null)
            {
                // Path.GetExtension returns null only for a null path, so an empty string keeps
                // callers free of null checks.
                return string.Empty;
            }

            // Removes if there is a preceding dot.
            return path.TrimStart('.');
        }
    }
}
