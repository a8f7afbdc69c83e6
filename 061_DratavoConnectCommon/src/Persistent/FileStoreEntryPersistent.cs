/*
 * Saves and loads the concurrent dictionary of file store entries through ObjectPersister's Write
 * and Read, using the given data protector and log.
 */
using System.Collections.Concurrent;
using System.IO;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.Definitions.FileStoreModels;

namespace Dratavo.Connect.Common.Persistent
{
    public class FileStoreEntryPersistent : ObjectPersister
    {
        public static string FileName = "FileStoreEntryPersistent.dat";

        public FileStoreEntryPersistent(string path, BaseDataProtector dataProtector, ILogWrapper log)
            : base(path, dataProtector, log)
        {
        }

        /// <summary>
        /// Defaults the location to FileName inside the settings directory. FileName is a public
        /// static field, so changing it before construction changes which file is used.
        /// </summary>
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

        private static string GetPath()
        {
            return Path.Combine(Paths.GetPathSettings(), FileName);
        }
    }
}
