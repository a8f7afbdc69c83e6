namespace Dratavo.Connect.ProtocolDefinitions.Parser.Extensions;


/// <summary>
/// Extension forms of PropertyHelper's checks, as the parser classes call them (id.Exists("id")).
/// </summary>
internal static class PropertyHelperExtensions
{
    public static bool Exists(this object obj, string name) => PropertyHelper.Exists(obj, name);

    public static bool IsValidRestrictedId(this string id, bool allowDots = false) => PropertyHelper.IsValidRestrictedId(id, allowDots);

    public static bool IsValidSegmentId(this string id) => PropertyHelper.IsValidSegmentId(id);

    public static bool IsValidReferenceId(this string id) => PropertyHelper.IsValidReferenceId(id);
}
