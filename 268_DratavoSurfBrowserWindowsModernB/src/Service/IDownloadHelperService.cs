using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Web.WebView2.Core;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    /// <summary>
    /// Download Helper Service interface.
    /// </summary>
    public interface IDownloadHelperService
    {
        /// <summary>
        /// Gets or sets the event that is raised when the percentage of a download changes. This event allows subscribers to be notified about changes in download progress.
        /// </summary>
        EventHandler<DownloadPercentChangedArgs> OnDownloadPercentChanged { get; set; }

        /// <summary>
        /// Gets a value indicating whether there are ongoing downloads.
        /// </summary>
        bool OngoingDownloads { get; }

        /// <summary>
        /// Begins the process of downloading files and handles download-related tasks.
        /// </summary>
        /// <param name="sender">Represents the object where the event handler is attached.</param>
        /// <param name="e">Encapsulates the event data for the download starting event.</param>
        void DownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs e);

        /// <summary>
        /// Sets the default download location where the file will be saved.
        /// </summary>
        /// <param name="downloadLocation">The default location to set for the downloaded file.</param>
        /// <param name="tabList">
        /// List of tabs from the view model.
        /// Used for accessing current tab's view model
        /// to execute navigation related features when downloading a file completes.
        /// </param>
        void SetDownloadLocation(string downloadLocation, ObservableCollection<TabItemViewModel> tabList);

        /// <summary>
        /// Cancels all ongoing downloads.
        /// It either uses the primary download operation or the deprecated download operation
        /// based on the application's current .NET framework version, then cancel all ongoing downloads.
        /// </summary>
        /// <param name="cancelReason">The reason for executing the command. </param>
        void CancelAllDownloads(string cancelReason);

        /// <summary>
        /// Removes the download progress for a specified file location. Call this method once the download inside a <see cref="CoreWebView2DownloadOperation"/> finishes.
        /// </summary>
        /// <param name="location">To obtain this value, call <see cref="CoreWebView2DownloadOperation.ResultFilePath"/> </param>
        void RemoveDownloadProgress(string location);

        /// <summary>
        /// Update the download status of in progress downloads to Cancelled.
        /// </summary>
        void UpdateInProgressDownloadToCancelled();

        /// <summary>
        /// Remove all ongoing downloads.
        /// </summary>
        void ClearAllOnGoingDownloads();
    }
} 
