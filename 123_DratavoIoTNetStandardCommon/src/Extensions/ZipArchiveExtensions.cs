/*
 * Extracts zip archives into a directory, reads a single entry as text, or reads a named set of
 * entries as bytes. Extraction walks the entries in order through Copy, which skips folder
 * entries, rejects any entry whose resolved path leaves the destination, creates missing parent
 * folders and writes the file unless it already exists and overwrite is false. An exception stops
 * the walk and leaves files written before it in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.IoT.NetStandardCommon.Extensions
{
    public static class ZipArchiveExtensions
    {
        public static void ExtractToDirectoryWithExistingFiles(this ZipArchive archive, string destinationDirectoryName, bool overwrite)
        {
            // Creates the destination if needed and resolves its full path, which Copy uses as the
            // containment prefix.
            var destinationDirectoryInfo = Directory.CreateDirectory(destinationDirectoryName);
            string destinationDirectoryFullPath = destinationDirectoryInfo.FullName;

            foreach (ZipArchiveEntry file in archive.Entries)
            {
                file.Copy(destinationDirectoryFullPath, overwrite);
            }
        }

        private static void Copy(this ZipArchiveEntry file, string destinationDirectoryFullPath, bool overwrite)
        {
            // GetFullPath resolves ".." segments, so the containment check below sees the real
            // target path.
            string destinationFullPath = Path.GetFullPath(Path.Combine(destinationDirectoryFullPath, file.FullName));
          
            // Individual entries in a ZIP archive can either by files or folders.
            if (CheckIsEntryDirectory(file))
            {
                return;
            }

            // Forbid writing files outside of the destination directory - throw exception otherwise.
            string destinationDirectoryPrefix = destinationDirectoryFullPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? destinationDirectoryFullPath
                : destinationDirectoryFullPath + Path.DirectorySeparatorChar;
            // The trailing separator stops a sibling such as /data/out2 from passing as /data/out.
            // An entry "../x.txt" resolves to /data/x.txt and is rejected.
            if (!destinationFullPath.StartsWith(destinationDirectoryPrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Trying to extract file outside of destination directory");
            }

            bool fileAlreadyExists = File.Exists(destinationFullPath);
            string destinationDirectory = Path.GetDirectoryName(destinationFullPath);
            if (!Directory.Exists(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
            }

            // Writes when the file is new or overwrite is set. The existence check was already
            // made, so ExtractToFile is always told to overwrite.
            if (!fileAlreadyExists | overwrite)
            {
                file.ExtractToFile(destinationFullPath, true);
            }
        }

        public static async Task<string> ReadZipEntryAsStringAsync(this ZipArchive zipArchive, string entryName)
        {
            // Matches on Name, the file name without folders, using an ordinal, case-sensitive
            // comparison. The first match wins; no match gives null.
            ZipArchiveEntry canvasDescriptor = zipArchive.Entries.FirstOrDefault(e => string.Equals(e.Name, entryName));
            if (canvasDescriptor == null)
            {
                return null;
            }
            using (Stream stream = canvasDescriptor.Open())
            using (StreamReader reader = new StreamReader(stream))
            {
                string result = await reader.ReadToEndAsync().ConfigureAwait(false);
                stream.Close();
                return result;
            }
        }

        public static async Task< Dictionary<string, byte[]> > ReadZipEntriesAsBytesAsync(this ZipArchive zipArchive, IReadOnlyCollection<string> entryNames)
        {
            var items = zipArchive.Entries.Where(x => entryNames.Contains(x.FullName)).ToList();
            // Matching is on FullName; e.g. three requested names with two found throws with
            // "Expected count = 3; Actual count = 2".
            if (items.Count != entryNames.Count)
            {
                throw new ArgumentException($"Could not read canvas content entries (images). Expected count = {entryNames.Count}; Actual count = {items.Count}");
            }

            var contentItems = new Dictionary<string, byte[]>();
            foreach (ZipArchiveEntry entry in items)
            {
                using (Stream stream = entry.Open())
                using (var memoryStream = new MemoryStream())
                {
                    await stream.CopyToAsync(memoryStream).ConfigureAwait( false );
                    // Keys are the entry's Name, so "img/a.png" is stored as "a.png", and two
                    // files with the same name in different folders make Add throw.
                    contentItems.Add( entry.Name, memoryStream.ToArray() );
                }          
            }
            return contentItems;
        }

        private static bool CheckIsEntryDirectory(ZipArchiveEntry entry)
        {
            int nameLength = entry.Name.Length;
            // Folder entries such as "docs/" have an empty Name. A trailing slash or backslash is
            // also treated as a folder.
            return nameLength == 0 || entry.Name[nameLength - 1] == '/' || entry.Name[nameLength - 1] == '\\';
        }
    }
}
