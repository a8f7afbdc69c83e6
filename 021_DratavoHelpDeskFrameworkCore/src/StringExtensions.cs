namespace Dratavo.HelpDesk.Framework.Core
{
    using System.IO;
    using System.Linq;

    public static class StringExtensions
    {
        /// <summary>
        /// The last part of a file name with its directories and invalid characters removed, so it cannot point outside a directory.
        /// </summary>
        public static string SanitizedFileName(this string fileName)
        {
            if (fileName == null)
            {
                return null;
            }

            var name = Path.GetFileName(fileName.Replace('\\', '/').Split('/').Last());
            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Where(c => !invalid.Contains(c)).ToArray()).Trim().TrimStart('.');
        }

        /// <summary>
        /// The value cut to at most <paramref name="maxLength"/> characters; null stays null.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }
}
