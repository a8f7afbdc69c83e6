using Dratavo.Connect.Common.Definitions;

namespace Dratavo.Connect.SemanticEngine.Parser
{
    /// <summary>
    /// Extension forms of PropertyHelper's checks, as the parser classes call them (id.Exists("id")).
    /// </summary>
    internal static class PropertyHelperExtensions
    {
        public static bool Exists(this object obj, string name) => PropertyHelper.Exists(obj, name);

        public static bool IsValidRestrictedId(this string id, bool allowDots) => PropertyHelper.IsValidRestrictedId(id, allowDots);
    }
}
