/*
 * Declares a download manager that keeps download resources in a string-keyed dictionary, reports
 * progress and state changes through settable delegates, and supports adding, pausing, resuming,
 * retrying and cancelling downloads.
 */
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using System;
using System.Collections.Generic;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities.DownloadManager
{ 
    public interface IDownloadManager
    {
        /// <summary>
        /// These are delegate properties rather than events, so assigning with = replaces earlier
        /// handlers, while += still combines them.
        /// </summary>
        EventHandler<DownloadProgressChangeArgs> DownloadProgressChanged { get; set; }
        EventHandler<DownloadStateChangeEventArgs> OnDownloadStateChanged { get; set; }
        Dictionary<string, DownloadResource> CurrentDownloadsResources { get; set; }

        void Add(string url, string location, int id, ulong? totalBytes = null);
        void Pause(string location);
        void StartRemainingDownloads();
        void ResumeAsync(string url, string location);
        void Cancel(string location);
        void DisposeResource();
        void CancelAll();
        void RetryAsync(string url, string location, int id, long currentFileSize, long totalFileSize);
        void ResetOngoingDownloadCount();
    }
}
