using System.IO;

namespace Dratavo.XTSocket.Windows.NamedPipe;

internal static class PathUtil
{
    /// <summary>
    /// Path.Combine with one argument returns it unchanged; e.g. "abc" gives "net.dratavo.abc".
    /// </summary>
    public static string GetSocketPath(string programId)
    {
        return Path.Combine($"net.dratavo.{programId}");
    }
}
