using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Serilog;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Installer.Common;

public static class Pathing
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Win32 call that returns 0 when localName (e.g. "F:") is a mapped network drive and writes
    /// the remote name into remoteName. length is counted in characters.
    /// </summary>
    [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int WNetGetConnection(
        [MarshalAs(UnmanagedType.LPTStr)] string localName,
        [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
        ref int length
    );

    /// <summary>
    /// Gets the UNC path of the supplied path if it is mapped to a network drive.
    /// Otherwise will return the path unchanged.
    /// </summary>
    public static string GetUNCPath(string originalPath)
    {
        // Any failure, including a null path or mpr.dll being absent off Windows, is logged and
        // the input is returned.
        try
        {
            // Holds 512 characters. A longer remote name makes the call fail, and the path is then
            // returned unchanged.
            var sb = new StringBuilder(512);
            var size = sb.Capacity;

            // look for drive-letter path (i.e. F:\x)
            if (originalPath.Length > 2 && originalPath[1] == ':')
            {
                var c = originalPath[0];
                if (c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z')
                {
                    // Test if it is a mapped network drive
                    // Will not work if the program is run as a service instead of a console application.
                    var error = WNetGetConnection(originalPath.Substring(0, 2), sb, ref size);
                    if (error == 0)
                    {
                        // The part after the drive root is appended to the remote name. For
                        // example, F:\data\x mapped to \\srv\share gives \\srv\share\data\x.
                        var path = Path.GetFullPath(originalPath).Substring(Path.GetPathRoot(originalPath)!.Length);
                        return Path.Combine(sb.ToString().TrimEnd(), path);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to convert '{OriginalPath}' to UNC path", originalPath ?? "?");
        }

        return originalPath;
    }
}
