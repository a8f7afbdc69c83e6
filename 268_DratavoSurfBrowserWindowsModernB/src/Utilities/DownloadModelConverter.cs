namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System;
    using System.IO;
    using Microsoft.Web.WebView2.Core;
    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;
    using Dratavo.SurfBrowser.WindowsModern.Model;

    /// <summary>
    /// Downloads of the web view to download rows, and rows to the items of the downloads page.
    /// </summary>
    public static class DownloadModelConverter
    {
        /// <summary>
        /// Builds a snapshot of the download as it is at the moment of the call. DownloadTime is
        /// the local time of this call, not when the download started.
        /// </summary>
        public static DownloadModel ToModel(CoreWebView2DownloadOperation download, string status)
        {
            return new DownloadModel
            {
                Url = download.Uri,
                FileName = Path.GetFileName(download.ResultFilePath),
                ContentPath = download.ResultFilePath,
                FileSize = (ulong)Math.Max(0, (long)(download.TotalBytesToReceive ?? 0)),
                CurrentDownloadingFileSize = (ulong)Math.Max(0, download.BytesReceived),
                Status = status,
                MimeType = download.MimeType,
                InterruptReason = download.InterruptReason.ToString(),
                DownloadTime = DateTime.Now,
            };
        }

        public static DownloadItemViewModel ToViewModel(DownloadModel download)
        {
            return new DownloadItemViewModel
            {
                DownloadedFileId = download.Id,
                DownloadedFileTitle = download.FileName,
                DownloadedFileUrl = download.Url,
                DownloadedFileType = Path.GetExtension(download.FileName ?? string.Empty).TrimStart('.'),
                DownloadedFileStatus = download.Status,
                DownloadedFileLocation = download.ContentPath,
                DownloadingFilePausedReason = download.InterruptReason,
                DownloadedFileSize = download.FileSize,
                CurrentDownloadingFileSize = download.CurrentDownloadingFileSize,
                CurrentDownloadingFilePercent = download.CurrentDownloadingFilePercent,
                EstimatedEndTime = download.CurrentDownloadingFileTimeLeft,
                DownloadedTime = download.DownloadTime,
                DownloadedDateTime = download.DownloadTime,
                IsDownloadChunked = download.IsDownloadChunked,
            };
        }
    }
}
