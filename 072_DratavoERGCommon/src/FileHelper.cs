/*
 * Appends text lines to size-limited log files through one shared instance, rolling over to
 * numbered sibling files. GetInstance creates that instance lazily under the same lock that
 * WriteIntoFile holds while it picks a target file and appends, so writers on any thread are
 * serialized. WriteIntoFile picks the most recently written file sharing the name's base, and
 * derives the next suffixed name when a nonzero size limit has been reached.
 */
using Dratavo.ERG.Infrastructure;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Dratavo.ERG.Common;

namespace Dratavo.ERG.Common
{
    /// <summary>
    /// File Helper class
    /// </summary>
    public class FileHelper : IFileHelper
    {
        /// <summary>
        /// Guards both singleton creation and every file selection and append.
        /// </summary>
        private static object lockObject = new object();

        /// <summary>
        /// Singleton instance object.
        /// </summary>
        static FileHelper classObj;

        private FileHelper() { }

        public static FileHelper GetInstance()
        {
            lock (lockObject)
            {
                if (classObj == null)
                {
                    classObj = new FileHelper();
                }
            }
            return classObj;
        }

        public void WriteIntoFile(string filePath, string fileName, string text, int maxFileSize = 0)
        {
            // Any exception in the body is swallowed, such as one from a name without a dot, null
            // text or an IO failure, so a failed write is silent to the caller.
            try
            {
                // The extension runs from the first dot, so "app.log.txt" gives ".log.txt" and a
                // base of "app".
                string fileExtension = fileName.Substring(fileName.IndexOf("."));
                string baseName = fileName.Replace(fileExtension, string.Empty);
                // Empty or whitespace-only text writes nothing.
                if (text.Trim().Length > 0)
                {
                    lock (lockObject)
                    {
                        if (!Directory.Exists(filePath))
                            Directory.CreateDirectory(filePath);

                        if (Directory.Exists(filePath))
                        {
                            FileInfo[] allFiles = new DirectoryInfo(filePath).GetFiles();
                            // Candidates are files whose names begin with the base, oldest write
                            // first, so the last entry is the latest written.
                            var list = allFiles.Where(x => x.Name.StartsWith(fileName.Replace(fileExtension, string.Empty))).OrderBy(f => f.LastWriteTime).ToList();
                            if (list.Count > 0)
                            {
                                // filePath is joined to names by plain concatenation, so it must
                                // end with a directory separator.
                                FileInfo info = allFiles.Length > 0 ? new FileInfo(filePath + list[list.Count - 1].Name) : null;
                                if (info != null && info.Exists)
                                {
                                    fileName = list[list.Count - 1].Name;
                                }
                                // Rollover needs a nonzero maxFileSize; with the default 0, writes
                                // keep going to the latest file.
                                if (info != null && info.Length >= maxFileSize)
                                {
                                    if (maxFileSize != 0)
                                    {
                                        // The base name of the given file name is the fixed
                                        // prefix, and the remainder is the rollover suffix. For
                                        // example, with "app_log_2024.txt" a suffix of "_3"
                                        // becomes "_4".
                                        int prefixLength = baseName.Length;
                                        string value = info.Name.Replace(fileExtension, string.Empty).Substring(prefixLength);
                                        if (value.Length > 0)
                                        {
                                            int tmpVal = 0;
                                            // A suffix that doesn't parse after its first
                                            // character leaves tmpVal at 0, so "_x" becomes "_1".
                                            int.TryParse(value.Substring(1), out tmpVal);
                                            // Only the trailing digits are swapped, so "_9"
                                            // becomes "_" plus "10", giving "_10".
                                            fileName = fileName.Substring(0, prefixLength) + fileName.Substring(prefixLength).Replace(value, value.Substring(0, value.Length - tmpVal.ToString().Length) + (tmpVal + 1).ToString());
                                        }
                                        else
                                        {
                                            // The latest file is the unsuffixed base, so "app.txt"
                                            // rolls to "app_1.txt".
                                            fileName = fileName.Replace(fileExtension, "_1" + fileExtension);
                                        }
                                    }
                                }
                            }
                        }
                        // Opens in append mode with UTF-8 and adds the text as one line.
                        using (StreamWriter outputFile = new StreamWriter(filePath + fileName, true, System.Text.Encoding.UTF8))
                        {
                            outputFile.WriteLine(text);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
