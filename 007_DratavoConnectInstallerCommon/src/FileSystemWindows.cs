using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Dratavo.Connect.Installer.Common;

/// <summary>
/// Free space of a network share (UNC path), which DriveInfo cannot measure.
/// </summary>
[SupportedOSPlatform("windows")]
public static class FileSystemWindows
{
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable, out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes);

    /// <summary>
    /// driveName is the share (\\server\share) the path lies on.
    /// </summary>
    public static double GetUncFreeSpaceMb(string path, out string driveName)
    {
        driveName = Path.GetPathRoot(path);
        if (!GetDiskFreeSpaceEx(driveName, out var freeBytesAvailable, out _, out _))
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        return freeBytesAvailable / 1024d / 1024d;
    }
}
