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
    }
}
