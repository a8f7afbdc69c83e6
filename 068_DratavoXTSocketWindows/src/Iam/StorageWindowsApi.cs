using Dratavo.XTSocket.Common.Iam.Interfaces;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Dratavo.XTSocket.Windows.Iam;

/// <summary>
/// The application keeps its data in %LOCALAPPDATA%\{process name} and its cache in the Cache
/// folder below it.
/// </summary>
internal class StorageWindowsApi : IStorageApi
{
    public long FetchAppCacheSize() => SizeInMiB(Path.Combine(GetDataFolder(), "Cache"));

    public long FetchInternalStorageSize() => SizeInMiB(GetDataFolder());

    private static string GetDataFolder()
    {
        using var process = Process.GetCurrentProcess();
        // The folder name follows the process name, so renaming the executable points to another
        // folder.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), process.ProcessName);
    }

    private static long SizeInMiB(string folder)
    {
        var directory = new DirectoryInfo(folder);
        if (!directory.Exists)
        {
            return 0;
        }

        // Unreadable entries are skipped rather than throwing, so they are not counted.
        var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true };
        // The result truncates: 3,000,000 bytes gives 2 MiB, and anything under 1 MiB gives 0.
        return directory.EnumerateFiles("*", options).Sum(file => file.Length) / (1024 * 1024);
    }
}
