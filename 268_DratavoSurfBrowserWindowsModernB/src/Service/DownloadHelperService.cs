/*
 * Gates WebView2 download requests against network restriction, policy, download-folder access and
 * file-type rules. It then either lets an already-finished transfer complete inside WebView2, or
 * cancels it and hands it to the download manager after recording it through the download service.
 * Progress and state events from the manager come back through handlers that update stored
 * records, optionally open the finished file, and fold per-file byte counts into one overall
 * percentage raised through OnDownloadPercentChanged. The per-location size table is the shared
 * state: progress updates add or refresh entries, while completion, interruption, cancellation and
 * explicit removal drop them and recompute the percentage.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities.DownloadManager;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Dratavo.SurfBrowser.WindowsModern.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Windows;
using System.Windows.Threading;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    internal sealed class DownloadHelperService : IDownloadHelperService
    {
        /// <summary>
        /// These are resource keys, not display text: the toast key goes to the alert view model,
        /// and the other two are resolved through the application resources to get the localized
        /// failure reason.
        /// </summary>
        private const string DownloadStartToastMessage = "DownloadStartToastMessage";
        private const string FailedInsufficientSpace = "FailedInsufficientSpace";
        private const string NetworkFail = "NetworkFail";

        private readonly IDownloadService downloadService;
        private readonly IAlertViewModel alertViewModel;
        private readonly IWebViewFactoryService webViewFactoryService;
        private readonly IUserSettingsService userSettingsService;
        private readonly IDownloadManager downloadManager;
        private readonly INetworkMonitorService networkMonitorService;
        private readonly ITraceLogger traceLogger;
        private readonly ISurfPayloadService surfPayloadService;

        /// <summary>
        /// Keyed by download location (the result file path), it holds the current and total bytes
        /// of each tracked download so SetDownloadPercentage can sum them into a single percentage.
        /// </summary>
        private readonly Dictionary<string, FilSizeInfo> currentDownloadFileSizes = new Dictionary<string, FilSizeInfo>();

        public DownloadHelperService(IDownloadService downloadService,
            IAlertViewModel alertViewModel,
            IWebViewFactoryService webViewFactoryService,
            IUserSettingsService userSettingsService,
            IDownloadManager downloadManager,
            INetworkMonitorService networkMonitorService,
            ITraceLogger traceLogger,
            ISurfPayloadService surfPayloadService)
        {
            this.downloadService = downloadService ?? throw new ArgumentNullException(nameof(downloadService));
            this.alertViewModel = alertViewModel ?? throw new ArgumentNullException(nameof(alertViewModel));
            this.webViewFactoryService = webViewFactoryService ?? throw new ArgumentNullException(nameof(webViewFactoryService));
            this.userSettingsService = userSettingsService ?? throw new ArgumentNullException(nameof(userSettingsService));
            this.downloadManager = downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));
            this.networkMonitorService = networkMonitorService ?? throw new ArgumentNullException(nameof(networkMonitorService));
            this.traceLogger = traceLogger ?? throw new ArgumentNullException(nameof(traceLogger));
            // Subscribed in the constructor, so the manager reports progress and state into this
            // service for as long as the service exists.
            this.downloadManager.DownloadProgressChanged += OnDownloadProgressChanged;
            this.downloadManager.OnDownloadStateChanged += DownloadStateChanged;
            this.surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
        }

        public EventHandler<DownloadPercentChangedArgs> OnDownloadPercentChanged { get; set; }
        /// <summary>
        /// True while the manager still holds any download resource, whether or not that download's
        /// progress is tracked in the size table.
        /// </summary>
        public bool OngoingDownloads => downloadManager.CurrentDownloadsResources.Count > 0;

        /// <summary>
        /// Indicates that downloading process has started.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">CoreWebView2DownloadStartingEventArgs.</param>
        public void DownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            // Network restriction is checked first; on a match the download is cancelled and the
            // restriction warning shown before any policy or folder check runs.
            if (IsNetworkRestricted())
            {
                e.Cancel = true;
                return;
            }

            bool shouldDownload = false;
            const bool downloadDisabled = true;

            var isDownloadDisabled = downloadService.IsDownloadDisabled();
            // Handled is set to true on every path past this point, which in WebView2 suppresses
            // the browser's own download UI; the local constant is just the value true, reused for
            // Handled and each Cancel.
            e.Handled = downloadDisabled;
            if (isDownloadDisabled)
            {
                e.Cancel = downloadDisabled;
                alertViewModel.DisplayDownloadDisabledAlert();
                return;
            }

            var webView = (CoreWebView2)sender;

            if (!webViewFactoryService.HasAccessDownloadLocation(webView))
            {
                e.Cancel = downloadDisabled;
                alertViewModel.DisplayPermissionDeniedAlert();
                return;
            }

            var downLoadEvent = e.DownloadOperation;
            // The extension is derived from the MIME type and target path; a null result is passed
            // on as an empty string, so the allowed-types check decides what happens to files with
            // no recognizable type.
            string? fileExtension = FileTypeHelper.ExtractFileType(downLoadEvent.MimeType, downLoadEvent.ResultFilePath);
            if (!downloadService.IsAllowedFileType(fileExtension ?? string.Empty))
            {
                e.Cancel = downloadDisabled;
                alertViewModel.DisplayFileNotAllowedAlert();
                return;
            }

            // Only a download whose reported total is known, nonzero and already fully received is
            // left to WebView2; for example 2048 of 2048 bytes proceeds and is watched by
            // CheckDownloadFailed, while 0 of 2048, or an unknown total, is cancelled here and
            // re-downloaded by the manager.
            if (e.DownloadOperation.TotalBytesToReceive is not null and not 0 && e.DownloadOperation.BytesReceived == (long)e.DownloadOperation.TotalBytesToReceive)
            {
                e.Cancel = false;
                shouldDownload = true;
                // Subscribe return to Download Failed Alert
                e.DownloadOperation.StateChanged += CheckDownloadFailed;
            }
            else
            {
                e.Cancel = downloadDisabled;
            }
            // The kiosk toast is shown on both the proceed and the hand-off path, after the cancel
            // decision is made; each link in the payload chain may be null, and any null skips the
            // toast.
            if (surfPayloadService.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings?.EnableKioskMode == true)
            {
                alertViewModel.DisplayAlert(string.Empty, DownloadStartToastMessage, AlertType.Toast);
            }

            if (!shouldDownload)
            {
                // The download is recorded first so the service returns its id, then registered
                // with the manager under that id; the manager's later events carry that id and the
                // location back to DownloadStateChanged and OnDownloadProgressChanged.
                var downloadModel = DownloadModelConverter.ToModel(downLoadEvent, downLoadEvent.State.ToString());
                downloadModel.InterruptReason = DownloadStatus.None.ToString();
                // When WebView2 gives no MIME type, it is guessed from the URL's extension through
                // MimeMapping.
                downloadModel.MimeType = downLoadEvent.MimeType ?? MimeMapping.GetMimeMapping(downloadModel.Url);

                var downloadId = downloadService.AddDownload(downloadModel);
                downloadManager.Add(downLoadEvent.Uri, downLoadEvent.ResultFilePath, downloadId, e.DownloadOperation.TotalBytesToReceive);
            }
        }

        public void SetDownloadLocation(string downloadLocation, ObservableCollection<TabItemViewModel> tabList)
        {
            // A null tab list makes the comparison against null false, so the loop does not run;
            // null tabs, and tabs whose CoreWebView2 is not yet created, are skipped.
            for (int idx = 0; idx < tabList?.Count; idx++)
            {
                WebView2 webView = tabList[idx]?.WebView;
                try
                {
                    if (!string.IsNullOrEmpty(downloadLocation) && webView != null && webView.CoreWebView2 != null)
                    {
                        webView.CoreWebView2.Profile.DefaultDownloadFolderPath = downloadLocation;
                    }
                }
                catch
                {
                    // If setting the requested folder throws, that tab falls back to the Downloads
                    // folder under the user profile; an empty location leaves the tab unchanged
                    // without reaching this fallback.
                    if (webView != null && webView.CoreWebView2 != null)
                    {
                        webView.CoreWebView2.Profile.DefaultDownloadFolderPath = Path.Combine(
                //// Retrieves the user's profile directory path
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                    }
                }
            }
        }

        public void CancelAllDownloads(string cancelReason)
        {
            // The resource collection is read before CancelAll and iterated after it; every entry
            // is marked Interrupted with the caller's reason, and the progress table is then
            // emptied, which raises a percentage of zero.
            var currentDownloads = downloadManager.CurrentDownloadsResources;

            downloadManager.CancelAll();

            foreach (var currentDownload in currentDownloads)
            {
                downloadService.UpdateInterruptedReason(currentDownload.Value.Id, DownloadStatus.Interrupted.ToString(), cancelReason);
            }
            ClearAllOnGoingDownloads();
        }

        public void RemoveDownloadProgress(string location)
        {
            // Dropping one location recomputes the aggregate from the remaining entries, so the
            // progress shown for other downloads continues from their own byte counts.
            if (!string.IsNullOrEmpty(location))
            {
                currentDownloadFileSizes.Remove(location);
                SetDownloadPercentage();
            }
        }

        /// <summary>
        /// Updates every in-progress or user-paused download record to cancelled,
        /// provided that no download is currently ongoing.
        /// </summary>
        public void UpdateInProgressDownloadToCancelled()
        {
            // Runs only when the manager has nothing active, so stored records that still say
            // InProgress, or were paused by the user, cannot match a live transfer; each such
            // record is rewritten as Interrupted with a Cancelled reason.
            if (downloadManager.CurrentDownloadsResources.Count > 0)
            {
                return;
            }

            foreach (var downloadModel in downloadService.GetAllDownloads())
            {
                if (downloadModel.Status == DownloadStatus.InProgress.ToString() || downloadModel.InterruptReason == DownloadStatus.UserPaused.ToString())
                {
                    downloadService.UpdateInterruptedReason(downloadModel.Id, DownloadStatus.Interrupted.ToString(), DownloadStatus.Cancelled.ToString());
                }
            }
        }

        public void ClearAllOnGoingDownloads()
        {
            currentDownloadFileSizes.Clear();
            SetDownloadPercentage();
        }

        private void SetDownloadPercentage()
        {
            long currentFileSize = 0;
            long totalFileSize = 0;

            foreach (var file in currentDownloadFileSizes)
            {
                currentFileSize += file.Value.CurrentFileSize;
                totalFileSize += file.Value.TotalFileSize;
            }

            // Sums bytes across all tracked files; for example entries of 50 of 100 and 100 of 300
            // give 150 of 400, which is 37.5 percent, and an empty table gives 0 instead of
            // dividing by zero.
            double percentage = totalFileSize == 0 ? 0 : ((double)currentFileSize) * 100 / totalFileSize;

            OnDownloadPercentChanged?.Raise(this, new DownloadPercentChangedArgs(percentage));
            // Once the combined figure reaches 100 the table is cleared, so the next batch of
            // downloads starts its percentage from zero.
            if (percentage >= 100)
            {
                OnDownloadPercentChanged?.Raise(this, new DownloadPercentChangedArgs(percentage));
                currentDownloadFileSizes.Clear();
            }
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangeArgs e)
        {
            string location = e.DownloadLocation;
            // Chunked downloads return here and are never added to the size table, so they do not
            // contribute to the aggregate percentage.
            if (downloadManager.CurrentDownloadsResources[location].IsDownloadChunked)
            {
                return;
            }

            long totalFileSize = downloadManager.CurrentDownloadsResources[location].TotalFileSize;
            long currentFileSize = downloadManager.CurrentDownloadsResources[location].CurrentFileSize;

            if (currentDownloadFileSizes.ContainsKey(location))
            {
                currentDownloadFileSizes[location].TotalFileSize = totalFileSize;
                currentDownloadFileSizes[location].CurrentFileSize = currentFileSize;
            }
            else
            {
                currentDownloadFileSizes.Add(location, new FilSizeInfo(currentFileSize, totalFileSize));
            }

            // Completion is recorded only when a nonzero total has been reached; a download
            // reporting 0 of 0 is not marked completed but is still removed below.
            if (currentFileSize >= totalFileSize && totalFileSize != 0)
            {
                downloadService.UpdateDownloadState(location, DownloadStatus.Completed.ToString(), DownloadStatus.InProgress.ToString());

                if (userSettingsService.GetAutoOpenDownloadedFiles())
                {
                    OpenDownloadedFile(location);
                }
            }

            // Finished entries leave the table before the aggregate is computed, so their bytes no
            // longer count; for example, with 100 of 100 and 50 of 200 tracked, the first is
            // removed and the result is 25 percent.
            if (currentFileSize >= totalFileSize || (currentFileSize == 0 && totalFileSize == 0))
            {
                currentDownloadFileSizes.Remove(location);
            }

            SetDownloadPercentage();
        }

        private bool IsNetworkRestricted()
        {
            if (networkMonitorService.IsInRestrictedNetwork())
            {
                alertViewModel.DisplayAlert("BrowsingRestricted", networkMonitorService.GetBrowsingRestrictedMessageKey(), AlertType.Warning);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Open the file after download completed
        /// </summary>
        /// <param name="filePath">Downloaded file location</param>
        private void OpenDownloadedFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                // Process.Start with a file path opens the file with its associated application;
                // nothing is started when the file is missing.
                Process.Start(filePath);
            }
        }

        /// <summary>
        /// Event handler to listen to downloadOperation's state change (StateChanged) event.
        /// Update alert message according in case of failures
        /// </summary>
        /// <param name="sender">CoreWebView2DownloadOperation</param>
        /// <param name="e">EventArgs</param>
        private void CheckDownloadFailed(object sender, object e)
        {
            if (sender is CoreWebView2DownloadOperation downloadEvent)
            {
                // The record defaults to Interrupted with the network-failure text, and only
                // FileTooLarge swaps in the insufficient-space text; a Completed state changes the
                // status but keeps that reason text.
                string status = DownloadStatus.Interrupted.ToString();
                string reason = (string)Application.Current.FindResource(NetworkFail);

                if (downloadEvent.State == CoreWebView2DownloadState.Interrupted)
                {
                    if (downloadEvent.InterruptReason == CoreWebView2DownloadInterruptReason.FileTooLarge)
                    {
                        reason = (string)Application.Current.FindResource(FailedInsufficientSpace);
                    }
                }
                else if (downloadEvent.State == CoreWebView2DownloadState.Completed)
                {
                    status = DownloadStatus.Completed.ToString();
                }

                // Unlike the manager path, this records the download when its state changes rather
                // than when it starts, adding a new entry through AddDownload.
                DownloadModel downloadModel = DownloadModelConverter.ToModel(downloadEvent, status);
                downloadModel.InterruptReason = reason;
                downloadService.AddDownload(downloadModel);

                if (downloadEvent.State == CoreWebView2DownloadState.Completed && userSettingsService.GetAutoOpenDownloadedFiles())
                {
                    OpenDownloadedFile(downloadEvent.ResultFilePath);
                }
            }
        }

        /// <summary>
        /// Records an interrupted or completed state reported for a download in progress.
        /// </summary>
        /// <param name="sender">Sender object for the event.</param>
        /// <param name="e">The args.</param>
        private void DownloadStateChanged(object sender, DownloadStateChangeEventArgs e)
        {
            // Update when only database is prepared and download only exists
            if (e.Id > 0 && !string.IsNullOrEmpty(e.Location))
            {
                // States are compared as DownloadStatus names; any other state string is ignored.
                if (e.DownloadState == DownloadStatus.Interrupted.ToString())
                {
                    DownloadResourcesDownloadInterrupted(e);
                }
                else if (e.DownloadState == DownloadStatus.Completed.ToString())
                {
                    DownloadResourcesDownloaded(e);
                    if (userSettingsService.GetAutoOpenDownloadedFiles())
                    {
                        OpenDownloadedFile(e.Location);
                    }
                }
            }
        }

        /// <summary>
        /// Record for the Download Completed.
        /// </summary>
        /// <param name="args">The args.</param>
        private void DownloadResourcesDownloaded(DownloadStateChangeEventArgs args)
        {
            downloadService.UpdateDownloadState(args.Id, DownloadStatus.Completed.ToString(), DownloadStatus.InProgress.ToString());
        }

        /// <summary>
        /// Record for the Download Interrupted.
        /// </summary>
        /// <param name="args">The args.</param>
        private void DownloadResourcesDownloadInterrupted(DownloadStateChangeEventArgs args)
        {
            downloadService.UpdateInterruptedReason(args.Id, DownloadStatus.Interrupted.ToString(), args.InterruptReason);

            // The incoming reason is compared against the localized network-failure text; on a
            // match the whole progress table is cleared, otherwise only this location is dropped.
            if (args.InterruptReason == (string)Application.Current.FindResource(NetworkFail))
            {
                ClearAllOnGoingDownloads();
                return;
            }

            RemoveDownloadProgress(args.Location);
        }
    }
}
