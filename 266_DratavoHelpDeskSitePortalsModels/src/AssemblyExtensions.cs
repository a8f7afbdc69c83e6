namespace Dratavo.HelpDesk.Framework.Core
{
    using System.Globalization;
    using System.Reflection;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Reads facts about an assembly from its attributes.
    /// </summary>
    public static class AssemblyExtensions
    {
        /// <summary>
        /// The last four-digit year of the assembly's copyright notice, or null when it has none.
        /// </summary>
        public static int? GetCopyrightYear(Assembly assembly)
        {
            var copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
            MatchCollection years = Regex.Matches(copyright ?? string.Empty, @"\b\d{4}\b");
            return years.Count == 0 ? null : int.Parse(years[years.Count - 1].Value, CultureInfo.InvariantCulture);
        }
    }
}
