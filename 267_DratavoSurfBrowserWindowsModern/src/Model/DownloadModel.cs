using System;

namespace Dratavo.SurfBrowser.WindowsModern.Model
{
    /// <summary>
    /// A downloaded file of the profile database.
    /// </summary>
    public class DownloadModel
    {
        /// <summary>
        /// Id is the key the IDownloadService update methods take.
        /// </summary>
        public int Id { get; set; }

        public string Url { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Sizes are unsigned here, while DownloadManager tracks them as long.
        /// </summary>
        public ulong FileSize { get; set; }

        public string ContentPath { get; set; }

        public string Status { get; set; }

        public string MimeType { get; set; }

        public DateTime DownloadTime { get; set; }

        public DateTime ModifiedTime { get; set; }

        public ulong CurrentDownloadingFileSize { get; set; }

        public ulong CurrentDownloadingFilePercent { get; set; }

        public double CurrentDownloadingFileTimeLeft { get; set; }

        public string InterruptReason { get; set; }

        public bool IsDownloadChunked { get; set; }

        /// <summary>
        /// Rows belong to one user.
        /// </summary>
        public long UserId { get; set; }
    }
}
