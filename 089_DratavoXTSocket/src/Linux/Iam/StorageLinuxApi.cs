using System.Diagnostics;
using Dratavo.XTSocket.Common.Iam.Interfaces;

namespace Dratavo.XTSocket.Linux.Iam;

/// <summary>
/// XDG folders: data in ~/.local/share/{process name}, cache in $XDG_CACHE_HOME or
/// ~/.cache/{process name}.
/// </summary>
internal class StorageLinuxApi : IStorageApi
{
    public long FetchAppCacheSize()
    {
        var cacheHome = Environment.GetEnvironmentVariable("XDG_CACHE_HOME");
        if (string.IsNullOrEmpty(cacheHome))
        {
            cacheHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cache");
        }

        return SizeInMiB(Path.Combine(cacheHome, GetProcessName()));
    }

    public long FetchInternalStorageSize()
    {
        return SizeInMiB(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), GetProcessName()));
    }

    private static string GetProcessName()
    {
        using var process = Process.GetCurrentProcess();
        return process.ProcessName;
    }

    private static long SizeInMiB(string folder)
    {
        var directory = new DirectoryInfo(folder);
        if (!directory.Exists)
        {
            return 0;
        }

        var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true };
        return directory.EnumerateFiles("*", options).Sum(file => file.Length) / (1024 * 1024);
    }
}
