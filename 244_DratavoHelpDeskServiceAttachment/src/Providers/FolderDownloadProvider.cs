/*
 * Keeps download requests as JSON files named by fresh GUIDs in the download folder and reads them
 * back while they are still valid. Validity comes from file timestamps. The last-write time starts
 * a rolling window that ExtendDownload resets, and the creation time caps the total lifetime.
 * DeleteExpiredDownloads removes files with the same check. Lookups reduce the id to its file-name
 * part before joining it to the folder.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Service.Contracts.Attachment;
using log4net;

namespace Dratavo.HelpDesk.Service.Attachment.RestApi.Providers
{
    public class FolderDownloadProvider : IDownloadProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FolderDownloadProvider));

        public FolderDownloadProvider(IFolderProvider folderProvider, AttachmentServiceConfig configSettings)
        {
            FolderProvider = folderProvider;
            ConfigSettings = configSettings;
        }

        public IFolderProvider FolderProvider { get; set; }

        public AttachmentServiceConfig ConfigSettings { get; set; }

        #region IDownloadProvider members
        /// <summary>
        /// Returns the new id, or with returnUri the configured base followed by the id. A slash is
        /// added only when the base lacks one, so "dl" gives "dl/&lt;id&gt;".
        /// </summary>
        public string CreateDownload(CreateDownloadModel attachment, bool returnUri = false)
        {
            Log.TraceBegin();

            if (attachment == null)
            {
                throw new ArgumentNullException("attachment");
            }

            var downloadPath = FolderProvider.GetDownloadPath();

            var downloadId = Guid.NewGuid().ToString();

            var returnVal = downloadId;

            var fileContents = JsonConvert.SerializeObject(attachment);

            // Write the file to disk
            File.WriteAllText(Path.Combine(downloadPath, downloadId), fileContents);

            if (returnUri)
            {
                returnVal = TerminatePath(ConfigSettings.DownloadUri) + downloadId;
            }

            Log.TraceEnd();
            return returnVal;
        }

        /// <summary>
        /// Returns null instead of throwing when the download is missing or expired, and sanitizes
        /// the stored file name on every read.
        /// </summary>
        public CreateDownloadModel GetDownload(string downloadId)
        {
            Log.TraceBegin();

            // Error check
            if (downloadId == null)
            {
                throw new ArgumentNullException("downloadId");
            }

            if (downloadId.Length == 0)
            {
                throw new ArgumentException("No download id specified.", "downloadId");
            }
            
            CreateDownloadModel attachment = null;

            // location where we would expect our files/info to be
            var filePath = Path.Combine(FolderProvider.GetDownloadPath(), Path.GetFileName(downloadId));

            // Path.GetFileName has already dropped any directory part of the id, so "..\\x" is
            // looked up as "x" inside the download folder.
            if (File.Exists(filePath))
            {
                if (!IsExpired(filePath))
                {
                    attachment = JsonConvert.DeserializeObject<CreateDownloadModel>(File.ReadAllText(filePath));
                    attachment.FileName = attachment.FileName.SanitizedFileName();
                }
                else
                {
                    Log.DebugFormat("Download {0} expired", downloadId);
                }
            }
            else
            {
                Log.DebugFormat("Download {0} does not exist", downloadId);
            }

            Log.TraceEnd();
            return attachment;
        }

        /// <summary>
        /// Touching the last-write time restarts the rolling window, while the creation time is
        /// left alone, so the overall cap still applies. Unlike GetDownload, a missing or expired
        /// download raises NotFoundException.
        /// </summary>
        public void ExtendDownload(string downloadId)
        {
            Log.TraceBegin();

            // Error check
            if (downloadId == null)
            {
                throw new ArgumentNullException("downloadId");
            }

            if (downloadId.Length == 0)
            {
                throw new ArgumentException("No download id specified.", "downloadId");
            }

            // location where we would expect our files/info to be
            var filePath = Path.Combine(FolderProvider.GetDownloadPath(), Path.GetFileName(downloadId));

            if (File.Exists(filePath) && !IsExpired(filePath))
            {
                File.SetLastWriteTimeUtc(filePath, DateTime.UtcNow);
            }
            else
            {
                throw new NotFoundException("Download does not exist.");
            }

            Log.TraceEnd();
        }

        public void DeleteExpiredDownloads()
        {
            Log.TraceBegin();

            // Get config settings for our share (files to move)
            var path = FolderProvider.GetDownloadPath();

            var files = Directory.GetFiles(path);

            if (!files.IsNullOrEmpty())
            {
                foreach (var file in files)
                {
                    if (IsExpired(file))
                    {
                        Log.DebugFormat("Deleting file {0}", file);

                        File.Delete(file);
                    }
                }
            }
            else
            {
                Log.DebugFormat("No files in {0}", path);
            }
            
            Log.TraceEnd();
        }
        #endregion

        /// <summary>
        /// A download expires when either limit is passed. With a 1-hour expiry and a 24-hour cap,
        /// a file written 30 minutes ago but created 25 hours ago is expired because of the cap.
        /// </summary>
        private bool IsExpired(string downloadFile)
        {
            // get last modified (and created) timestamps
            var createTime = File.GetCreationTimeUtc(downloadFile);
            var lastWrittenToTime = File.GetLastWriteTimeUtc(downloadFile);

            // if we are passed the expiry time 
            return (DateTime.UtcNow - lastWrittenToTime > ConfigSettings.DownloadExpiryTimeSpan) // not extended
                        || (DateTime.UtcNow - createTime > ConfigSettings.DownloadMaxExtensionTimeSpan); // expired
        }

        #region Helpers
        /// <summary>
        /// Adds a trailing slash only when it is missing, so the id is appended directly after it.
        /// </summary>
        private static string TerminatePath(string path)
        {
            if (!path.EndsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                path = path + '/';
            }
            return path;
        }
        #endregion
    }
}
