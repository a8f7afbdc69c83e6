/*
 * Converts a path on a mapped network drive into UNC form by asking the Windows WNetGetConnection
 * API in mpr.dll for the remote name behind the drive letter. A path that does not start with a
 * drive letter, a drive that is not mapped, a non-zero API result or any exception leaves the
 * original path as the return value. Callers therefore always get a usable path back, converted or
 * not.
 */
using Dratavo.IoT.Common.Logging;
using System.Runtime.InteropServices;
using System.Text;
namespace Dratavo.IoT.Installer.Common
{
    public static class Pathing
    {
        private static readonly Serilog.ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        [DllImport("mpr.dll", EntryPoint = "WNetGetConnection", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string localName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName, ref int length);

        public static string GetUNCPath(string originalPath)
        {
            try
            {
                // The buffer holds 512 characters, and its size is passed by reference so the API
                // can report the length it needs.
                StringBuilder sb = new StringBuilder(512);
                int size = sb.Capacity;

                // look for the {LETTER}: combination ...
                if (originalPath.Length > 2 && originalPath[1] == ':')
                {
                    // don't be limited by casing ...
                    char driveLetter = originalPath[0];
                    if ((driveLetter >= 'a' && driveLetter <= 'z') || (driveLetter >= 'A' && driveLetter <= 'Z'))
                    {
                        var error = WNetGetConnection(originalPath.Substring(0, 2), sb, ref size);
                        if (error == 0)
                        {
                            // The part after the drive root is appended to the remote name:
                            // "Z:\Data\a.txt" on a drive mapped to "\\host\share" gives
                            // "\\host\share\Data\a.txt".
                            var uncFolderPath = Path.GetFullPath(originalPath).Substring(Path.GetPathRoot(originalPath).Length);
                            return Path.Combine(sb.ToString().TrimEnd(), uncFolderPath);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // When originalPath is null, "?" is logged in its place.
                Log.Error(e, "Failed to convert '{OriginalPath}' to UNC path", originalPath ?? "?");
            }

            return originalPath;
        }
    }
}
