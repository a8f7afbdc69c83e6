/*
 * Backs up files to temporary copies and later copies them back, tracking each original path's
 * latest backup in one dictionary.
 */
using Dratavo.IoT.Common.LocalSettings;
using System.IO;
using System.Collections.Generic;

namespace Dratavo.IoT.Common
{
    public class TempFileManager
    {
        private Dictionary<string, string> realToTempFileMap = new Dictionary<string, string>();

        public void Stash(string fullPath)
        {
            var fullTempPath = Paths.GetTempFilePath();
            File.Copy(fullPath, fullTempPath, overwrite: true);
            realToTempFileMap[fullPath] = fullTempPath;
        }

        public void RestoreAll()
        {
            // Iterates a snapshot so entries can be removed inside the loop; if a copy or delete
            // throws, that entry and any not yet reached stay tracked and the exception
            // propagates.
            foreach (var realToTempKvp in new List<KeyValuePair<string, string>>(realToTempFileMap))
            {
                var realPath = realToTempKvp.Key;
                var tempPath = realToTempKvp.Value;

                File.Copy(tempPath, realPath, overwrite: true);
                File.Delete(tempPath);
                realToTempFileMap.Remove(realPath);
            }
            realToTempFileMap.Clear();
        }
    }
}
