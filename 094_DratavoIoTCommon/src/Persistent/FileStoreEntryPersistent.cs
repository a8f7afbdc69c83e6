/*
 * Saves and loads a concurrent dictionary of file store entries through the ObjectPersister base,
 * which receives the path, data protector and logger. When no path is given, it uses a file named
 * FileName inside the settings directory.
 */
using System.Collections.Concurrent;
using System.IO;

using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.Common.Persistent;

public class FileStoreEntryPersistent : ObjectPersister
{
    /// <summary>
    /// Public, static and mutable: the no-path constructor reads it at construction, so changing it
    /// affects only instances created afterwards.
    /// </summary>
    public static string FileName = "FileStoreEntryPersistent.dat";

    public FileStoreEntryPersistent(string path, BaseDataProtector dataProtector, ILogWrapper log)
        : base(path, dataProtector, log)
    {
    }

    public FileStoreEntryPersistent(BaseDataProtector dataProtector, ILogWrapper log)
        : this(GetPath(), dataProtector, log)
    {
    }

    public void Save(ConcurrentDictionary<string, FileStoreEntry> data)
    {
        Write(data);
    }

    public ConcurrentDictionary<string, FileStoreEntry> Load()
    {
        return Read<ConcurrentDictionary<string, FileStoreEntry>>();
    }

    /// <summary>
    /// Joins the settings directory from Paths.GetPathSettings with FileName.
    /// </summary>
    private static string GetPath()
    {
        var path = Paths.GetPathSettings();
        var pathCombined = Path.Combine(path, FileName);
        return pathCombined;
    }
}
