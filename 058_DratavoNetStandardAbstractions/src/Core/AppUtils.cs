using System;
using System.IO;

namespace Dratavo.NetStandard.Utils
{
    /// <summary>
    /// Application paths and crash logging.
    /// </summary>
    public static class AppUtils
    {
        /// <summary>
        /// A path under the user's application data folder (%AppData% on Windows, ~/.config elsewhere).
        /// </summary>
        public static string GetAppDataRelativePath(params string[] relativePath)
        {
            var parts = new string[relativePath.Length + 1];
            parts[0] = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            Array.Copy(relativePath, 0, parts, 1, relativePath.Length);
            return Path.Combine(parts);
        }

        /// <summary>
        /// Appends the time and the exception's full text to the file, creating its folder.
        /// </summary>
        public static void AppendException(Exception exception, string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.AppendAllText(filePath, $"{DateTime.UtcNow:O} {exception}{Environment.NewLine}");
        }
    }
}
