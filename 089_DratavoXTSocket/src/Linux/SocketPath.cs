using Dratavo.XTSocket.Windows.NamedPipe;

namespace Dratavo.XTSocket.Linux;

/// <summary>
/// Producers bind "net.dratavo.{progId}" in one socket folder: $XTSOCKET_DIR when set, otherwise
/// "xtsocket" in the temp folder.
/// </summary>
internal static class SocketPath
{
    public const string DirectoryVariable = "XTSOCKET_DIR";
    public const string Prefix = "net.dratavo.";

    public static string GetSocketDirectory()
    {
        var directory = Environment.GetEnvironmentVariable(DirectoryVariable);
        return string.IsNullOrEmpty(directory) ? Path.Combine(Path.GetTempPath(), "xtsocket") : directory;
    }

    public static string GetSocketPath(string programId)
    {
        return Path.Combine(GetSocketDirectory(), PathUtil.GetSocketPath(programId));
    }
}
