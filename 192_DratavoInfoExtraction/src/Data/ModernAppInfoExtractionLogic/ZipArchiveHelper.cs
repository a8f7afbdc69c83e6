using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic
{
    using Dratavo.Utilities.Extensions;
    using Dratavo.Utilities.Zip;
    using System;
    using System.IO;

    /// <summary>
    /// Helper class that offers archive manipulation services.
    /// </summary>
    public static class ZipArchiveHelper
    {
        #region Constants

        /// <summary>
        /// Extraction failed.
        /// </summary>
        private const string ExtractFailed = "Extract zip archive failed.";

        #endregion

        #region Public Methods

        /// <summary>
        /// Extracts the specified archive file.
        /// </summary>
        /// <param name="archiveFilePathName">Name of the archive.</param>
        /// <param name="outputFolderPathName">Name of the output folder.</param>
        /// <exception cref="ZipException">Extract zip archive failed.</exception>
        public static void Extract(string archiveFilePathName, string outputFolderPathName)
        {
            // Every failure, including a bad path, is wrapped in ZipException.
            try
            {
                using (var archive = ZipFile.OpenRead(archiveFilePathName))
                {
                    archive.ExtractToDirectory(outputFolderPathName);
                }
            }
            catch (Exception e)
            {
                throw new ZipException(ExtractFailed, e);
            }
        }

        /// <summary>
        /// Extracts the specified archive file.
        /// </summary>
        /// <param name="archiveFileStream">File stream containing the data that needs to extracted.</param>
        /// <param name="outputFolderPathName">File Output folder.</param>
        /// <exception cref="ZipException">Extract zip archive failed or No file stream to zip extract.</exception>
        public static void Extract(Stream archiveFileStream, string outputFolderPathName)
        {
            if (archiveFileStream == null)
            {
                throw new ZipException("No file stream");
            }

            try
            {
                // Reading starts from the beginning whatever the caller's position was.
                archiveFileStream.Position = 0;
                // The leaveOpen argument keeps the caller's stream open after the archive is
                // disposed.
                using (var archive = new ZipArchive(archiveFileStream, ZipArchiveMode.Read, true))
                {
                    archive.ExtractToDirectory(outputFolderPathName);
                }
            }
            catch (Exception e)
            {
                throw new ZipException(ExtractFailed, e);
            }
        }

        /// <summary>
        /// Extracts the file from.
        /// </summary>
        /// <param name="archiveFileStream">Archive file stream.</param>
        /// <param name="archivedFileName">Name of the archived file.</param>
        /// <returns>extracted file stream</returns>
        /// <exception cref="ZipException"></exception>
        public static Stream ExtractFileFromZip(Stream archiveFileStream, string archivedFileName)
        {
            return ExtractFileFromZip(archiveFileStream, archivedFileName, false);
        }
        
        /// <summary>
        /// Extracts the file from.
        /// </summary>
        /// <param name="archiveFileStream">Archive file stream.</param>
        /// <param name="archivedFileName">Name of the archived file.</param>
        /// <param name="regex">Use regex (or exact match)</param>
        /// <returns>extracted file stream</returns>
        /// <exception cref="ZipException"></exception>
        public static Stream ExtractFileFromZip(Stream archiveFileStream, string archivedFileName, bool regex)
        {
            if (archiveFileStream == null)
            {
                return null;
            }

            try
            {
                archiveFileStream.Position = 0;
                using (var archive = new ZipArchive(archiveFileStream, ZipArchiveMode.Read, true))
                {
                    var entries = archive.Entries;
                    // In regex mode the name is an unanchored pattern that is case-sensitive, and
                    // the first match wins; otherwise the full entry path must match, ignoring
                    // case.
                    var zipArchiveEntry = entries.Where(item => regex ? Regex.IsMatch(item.FullName, archivedFileName) : item.FullName.Equals(archivedFileName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    if (zipArchiveEntry == null)
                    {
                        // A missing entry returns an empty stream, not null, so callers must check
                        // Length.
                        return new MemoryStream();
                    }

                    var stream = zipArchiveEntry.Open();
                    // The entry is copied into memory, so the result stays readable after the
                    // archive is disposed.
                    var fileData = stream.ToArray();
                    return new MemoryStream(fileData);
                }
            }
            catch (Exception e)
            {
                throw new ZipException(ExtractFailed, e);
            }
        }

        /// <summary>
        /// Searches the archive for an entry whose full path ends with the given archived file name.
        /// </summary>
        /// <param name="archiveFileStream">Archive file stream.</param>
        /// <param name="archivedFileName">Name of the archived file.</param>
        /// <returns>
        /// returs true if the archived file name is found within the archive
        /// </returns>
        public static bool IsFilePresentInZip(Stream archiveFileStream, string archivedFileName)
        {
            if (archiveFileStream == null || string.IsNullOrEmpty(archivedFileName))
            {
                return false;
            }

            try
            {
                archiveFileStream.Position = 0;
                using (var archive = new ZipArchive(archiveFileStream, ZipArchiveMode.Read, true))
                {
                    var entries = archive.Entries;
                    // Uses a suffix match so the name can sit in any folder; "XWMAppManifest.xml"
                    // would also match.
                    var entry = entries.Where(item => item.FullName.EndsWith(archivedFileName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    return entry != null;
                }
            }
            catch (Exception e)
            {
                // A stream that is not a valid zip throws ZipException instead of returning false.
                throw new ZipException(ExtractFailed, e);
            }
        }

        #endregion
    }
}
