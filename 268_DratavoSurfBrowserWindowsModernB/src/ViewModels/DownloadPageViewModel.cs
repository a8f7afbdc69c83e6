/*
 * Keeps the state behind a downloads page. A dictionary of item view models keyed by download id
 * is filled 50 records at a time from the download service, using the current search term and page
 * number. Download manager events for progress and state changes update those same items. User
 * actions arrive through the event aggregator, with the action name as the sender, and are routed
 * to pause, resume, cancel, retry and open handlers; each handler changes the item, the stored
 * record in the download service and the manager. DownloadList is rebuilt from the dictionary on
 * every read, so changes appear only when a "DownloadList" property change is raised. Network
 * address changes are moved onto the UI dispatcher and pause unfinished downloads when the network
 * is restricted.
 */
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities.DownloadManager;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using EventArgs = Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models.EventArgs<string>;


namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public class DownloadPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Number of records requested per page from GetPaginated; each scroll asks for the next
        /// page of this size.
        /// </summary>
        private const int downloadItemPageSize = 50;
        /// <summary>
        /// Explorer is started with /select to reveal a completed file, and with a bare quoted path
        /// to open a non-PDF file.
        /// </summary>
        private const string explorerProcessPath = @"C:\Windows\explorer.exe";
        /// <summary>
        /// Application resource key whose string becomes the recorded interruption reason when
        /// downloads are paused on a restricted network.
        /// </summary>
        private const string networkFailKey = "NetworkFail";


        private readonly IDownloadManager _downloadManager;
        private readonly ISurfPayloadService _surfPayloadService;
        private readonly IDownloadService _downloadService;
        private readonly INetworkMonitorService _networkMonitorService;
        private readonly IAlertViewModel _alertViewModel;
        private readonly ITraceLogger _traceLogger;

        /// <summary>
        /// A map from the URL to the ID of the respective download item in the list.
        /// </summary>
        private readonly Dictionary<string, int> _downloadInProgressList = new();
        private readonly DownloadItemViewModel downloadItem = new();

        private string _searchTerm;
        /// <summary>
        /// Keyed by DownloadedFileId. Page loads only add ids that are not yet present, so an id
        /// appears at most once in DownloadList. Search, reload and filter clear it before loading
        /// page zero again.
        /// </summary>
        private Dictionary<int, DownloadItemViewModel> _downloadList = new();
        private readonly IDownloadHelperService _downloadHelperService;
        /// <summary>
        /// Starts true and is recomputed from the item count after each page load and each
        /// deletion.
        /// </summary>
        private bool _downloadsAvailability = true;
        private bool _enableDeletePopup;
        /// <summary>
        /// The id, location and title of the item waiting for delete confirmation; PerformCancel
        /// sets them through GetSelectedDownloadFileItem when it opens the popup.
        /// </summary>
        private int _selectedDownloadModelId;
        private string _selectedDownloadModelFileLocation;
        private string _selectedDownloadModelFileTitle;
        /// <summary>
        /// Zero-based page index passed to GetPaginated. Scrolling increments it, search and reload
        /// reset it to zero, and an empty page steps it back by one.
        /// </summary>
        private int _pageNumber;


        /// <summary>
        /// Each dependency is checked for null and throws ArgumentNullException if missing. The
        /// subscriptions below are what feed the list after construction.
        /// </summary>
        public DownloadPageViewModel(IDownloadService downloadService, ISurfPayloadService surfPayloadService, INetworkMonitorService networkMonitorService, IAlertViewModel alertViewModel, IDownloadManager downloadManager, ITraceLogger traceLogger, IDownloadHelperService downloadHelperService)
        {
            _downloadService = downloadService ?? throw new ArgumentNullException(nameof(downloadService));
            _surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
            _networkMonitorService = networkMonitorService ?? throw new ArgumentNullException(nameof(networkMonitorService));
            _alertViewModel = alertViewModel ?? throw new ArgumentNullException(nameof(alertViewModel));
            _downloadManager = downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));
            _downloadHelperService = downloadHelperService ?? throw new ArgumentNullException(nameof(downloadHelperService));
            // The null-forgiving operator only adapts the handler's signature to the event's
            // delegate type; it has no effect at run time.
            EventAggregator.Instance.UserActionForDownloadFileHandler += HandleUserActionForDownloadFile!;

            _downloadManager.OnDownloadStateChanged += DownloadManager_OnDownloadStateChanged!;
            _downloadManager.DownloadProgressChanged += OnDownloadProgressChanged;
           _traceLogger =traceLogger ?? throw new ArgumentNullException(nameof(traceLogger));
            // NetworkChange raises this static event on a thread other than the UI thread, which
            // is why the handler only queues work onto the dispatcher.
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;

            EventAggregator.Instance.ClearSearchedTextEventHandler += OnClearSearchText!;
        }

        /// <summary>
        /// Raises its change notification on every set, even when the value is unchanged.
        /// </summary>
        public bool DownloadsAvailability
        {
            get { return _downloadsAvailability; }
            set
            {
                _downloadsAvailability = value;
                OnPropertyChanged(nameof(DownloadsAvailability));
            }
        }
        public ObservableCollection<DownloadItemViewModel> DownloadList
        {
            get
            {
                // Each read copies the current dictionary values into a new collection, so adding
                // to or removing from the returned collection does not touch _downloadList. The
                // items themselves are the stored instances, so changing an item does reach the
                // dictionary entry.
                return new ObservableCollection<DownloadItemViewModel>(_downloadList.Values);

            }
        }

        public string SearchTerm
        {
            get { return _searchTerm; }
            set
            {
                _searchTerm = value;
                OnPropertyChanged(nameof(SearchTerm));
                // Any non-null value, including an empty string, starts a reload from page zero.
                // The returned task is not awaited, so the setter returns before the page has
                // loaded.
                if (SearchTerm is not null)
                    FilterPaginatedList(SearchTerm);
            }

        }

        public bool EnableDeletePopup
        {
            // Set to true only by PerformCancel for completed or interrupted items; set to false
            // by the cancel and delete commands.
            get => _enableDeletePopup; set
            {
                _enableDeletePopup = value;
                OnPropertyChanged(nameof(EnableDeletePopup));
            }
        }
        public int SelectedDownloadModelId
        {
            get
            {
                return _selectedDownloadModelId;
            }
            set
            {
                _selectedDownloadModelId = value;
                OnPropertyChanged(nameof(SelectedDownloadModelId));
            }
        }
        public string SelectedDownloadModelFileLocation
        {
            get
            {
                return _selectedDownloadModelFileLocation;
            }
            set
            {
                _selectedDownloadModelFileLocation = value;
                OnPropertyChanged(nameof(SelectedDownloadModelFileLocation));
            }
        }

        public string SelectedDownloadModelFileTitle
        {
            get
            {
                return _selectedDownloadModelFileTitle;
            }
            set
            {
                _selectedDownloadModelFileTitle = value;
                OnPropertyChanged(nameof(SelectedDownloadModelFileTitle));
            }
        }

        #region - ICommands -

        /// <summary>
        /// Each property read creates a new command instance; the commands keep no state of their
        /// own.
        /// </summary>
        public ICommand ClearSearchItem { get => new RelayCommands(objTab => ClearSearch(objTab)); }
        public ICommand DeleteCommand { get => new RelayCommands(objTab => CommandActionDelete(objTab)); }
        /// <summary>
        /// The command parameter is discarded, so ReloadListAsync always runs with its default
        /// argument.
        /// </summary>
        public ICommand ReloadListCommand { get => new AsyncRelayCommand(_ => ReloadListAsync()); }
        public ICommand CancelCommand { get => new RelayCommands(objTab => CommandCancel(objTab)); }

        /// <summary>
        /// The scroll command passes its parameter through, but OnScrollChanged does not read it.
        /// </summary>
        public ICommand ScrollChangedCommand => new AsyncRelayCommand(OnScrollChanged);

        #endregion - ICommands -


        /// <summary>
        /// Detaches the aggregator's user-action handler and both download-manager handlers, so
        /// later manager events stop reaching this instance.
        /// </summary>
        public void Dispose()
        {
            EventAggregator.Instance.UserActionForDownloadFileHandler -= HandleUserActionForDownloadFile!;
            _downloadManager.OnDownloadStateChanged -= DownloadManager_OnDownloadStateChanged!;
            _downloadManager.DownloadProgressChanged -= OnDownloadProgressChanged;
        }

        private async Task LoadPaginatedDownloadListAsync()
        {
            // Reads SearchTerm and _pageNumber at the moment of the call, so concurrent page
            // changes affect what is fetched.
            ObservableCollection<Model.DownloadModel> paginatedList = await LoadPaginatedDownloadList();

            // Stepping back after an empty page makes the next scroll ask for the same index
            // again. For example, if page 3 is empty the index becomes 2, and the next scroll
            // requests 3 again. An empty page zero leaves the index at -1, and the next scroll
            // brings it back to 0.
            if (paginatedList.Count == 0)
            {
                _pageNumber--;
            }
            ProcessAndConvertDownloadItemList(paginatedList);
            // Computed from the merged dictionary, not from the page just fetched, so an empty
            // later page keeps the flag true when earlier items exist.
            DownloadsAvailability = DownloadList.Count > 0;
        }

        /// <summary>
        /// Loads a paginated subset of download models based on the current search term and page number.
        /// </summary>
        /// <remarks>The method fetches up to 50 download models that match the current search term for the
        /// current page number.</remarks>
        /// <returns>An <see cref="ObservableCollection{T}"/> of <see cref="Model.DownloadModel"/> containing the downloads for
        /// the specified page. The collection is empty if no downloads match the criteria.</returns>
        private async Task<ObservableCollection<Model.DownloadModel>> LoadPaginatedDownloadList()
        {
            // SearchTerm may be null here when no search has been set; the service receives it
            // unchanged.
            return new ObservableCollection<Model.DownloadModel>(await _downloadService.GetPaginated(SearchTerm, downloadItemPageSize, _pageNumber));
        }

        /// <summary>
        /// Merges one page into _downloadList. New ids are added, and existing in-progress ids are
        /// refreshed from the manager's live figures. The only caller shown passes no windowClosed,
        /// so it is null and the window-closed branches of CheckDownloadItem do not run on that
        /// path.
        /// </summary>
        private void ProcessAndConvertDownloadItemList(ObservableCollection<Model.DownloadModel> paginatedList, string? windowClosed =null)
        {
            try
            {
                for (int i = 0; i < paginatedList.Count; i++)
                {
                    Model.DownloadModel downloadListItem = paginatedList[i];
                    // May rewrite the status of a completed item whose file is gone to Interrupted
                    // with reason Deleted, both in the store and in this model, before it is
                    // converted.
                    downloadListItem = CheckDownloadItem(downloadListItem, windowClosed!);
                    DownloadItemViewModel FileDetails = DownloadModelConverter.ToViewModel(downloadListItem);

                    // An existing id that is not in progress falls through both checks and keeps
                    // its current dictionary entry unchanged.
                    if (_downloadList.ContainsKey(FileDetails.DownloadedFileId))
                    {
                        if (FileDetails.DownloadedFileStatus == DownloadStatus.InProgress.ToString())
                        {
                            // The manager no longer tracks this location, so the existing item is
                            // left as it is and the loop moves on.
                            if (!_downloadManager.CurrentDownloadsResources.ContainsKey(FileDetails.DownloadedFileLocation))
                            {
                                OnPropertyChanged("DownloadList");
                                continue;
                            }
                            // In this branch the sizes and percent are written to the freshly
                            // converted FileDetails, while only the estimated end time is written
                            // to the item already stored in the dictionary.
                            FileDetails.CurrentDownloadingFileSize = (ulong)_downloadManager.CurrentDownloadsResources[downloadListItem.ContentPath].CurrentFileSize;
                            FileDetails.DownloadedFileSize = (ulong)_downloadManager.CurrentDownloadsResources[downloadListItem.ContentPath].TotalFileSize;
                            // Chunked downloads get no percent or time estimate; their displayed
                            // total is set to the bytes received so far.
                            if (!_downloadManager.CurrentDownloadsResources[FileDetails.DownloadedFileLocation].IsDownloadChunked)
                            {
                                // Integer percent of the manager's figures, for example 25 of 100
                                // bytes gives 25.
                                FileDetails.CurrentDownloadingFilePercent = CalculateDownloadProgress((ulong)_downloadManager.CurrentDownloadsResources[downloadListItem.ContentPath].CurrentFileSize, (ulong)_downloadManager.CurrentDownloadsResources[downloadListItem.ContentPath].TotalFileSize);
                                double estimatedTime = CalculateEtatime(FileDetails.DownloadedDateTime, FileDetails.CurrentDownloadingFileSize, FileDetails.DownloadedFileSize);
                                _downloadList[FileDetails.DownloadedFileId].EstimatedEndTime = estimatedTime;

                            }
                            else
                            {
                                FileDetails.DownloadedFileSize = FileDetails.CurrentDownloadingFileSize;
                            }
                            DownloadItemViewModel d = _downloadList[FileDetails.DownloadedFileId];
                            OnPropertyChanged("downloadItem");
                            OnPropertyChanged("DownloadList");
                            continue;
                        }
                    }
                    // Update the view model.
                    //Key is the Id of the download, the data is the download model
                    if (!_downloadList.ContainsKey(FileDetails.DownloadedFileId))
                    {
                        // The new item is inserted first. The assignments below use
                        // _downloadList[id], which is this same FileDetails instance, so both
                        // forms update the stored item.
                        _downloadList.Add(FileDetails.DownloadedFileId, FileDetails);
                        OnPropertyChanged("DownloadList");
                        // Only downloads the manager is currently tracking get their stored sizes
                        // replaced with live ones; all other new items keep the values from the
                        // service.
                        if (_downloadManager.CurrentDownloadsResources.ContainsKey(FileDetails.DownloadedFileLocation))
                        {
                            _downloadList[FileDetails.DownloadedFileId].CurrentDownloadingFileSize = (ulong)_downloadManager.CurrentDownloadsResources[downloadListItem.ContentPath].CurrentFileSize;
                            _downloadList[FileDetails.DownloadedFileId].DownloadedFileSize = (ulong)_downloadManager.CurrentDownloadsResources[downloadListItem.ContentPath].TotalFileSize;
                            if (!_downloadManager.CurrentDownloadsResources[FileDetails.DownloadedFileLocation].IsDownloadChunked)
                            {
                                _downloadList[FileDetails.DownloadedFileId].CurrentDownloadingFilePercent = CalculateDownloadProgress((ulong)_downloadManager.CurrentDownloadsResources[downloadListItem.ContentPath].CurrentFileSize, (ulong)_downloadManager.CurrentDownloadsResources[downloadListItem.ContentPath].TotalFileSize);
                                double estimatedTime = CalculateEtatime(FileDetails.DownloadedDateTime, FileDetails.CurrentDownloadingFileSize, FileDetails.DownloadedFileSize);
                                _downloadList[FileDetails.DownloadedFileId].EstimatedEndTime = estimatedTime;
                            }
                            else
                            {
                                FileDetails.DownloadedFileSize = FileDetails.CurrentDownloadingFileSize;
                            }
                            DownloadItemViewModel d = _downloadList[FileDetails.DownloadedFileId];
                            OnPropertyChanged("downloadItem");
                        }
                    }
                    OnPropertyChanged("DownloadList");
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop; items already merged from this page stay in the
                // dictionary, and the rest of the page is skipped.
                _traceLogger.Error("[DownloadPageVieWModel] DownloadListConversion Failed : " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Clears the current search term.
        /// </summary>
        /// <param name="objTab">Object searchTerm</param>
        private void ClearSearch(object objTab)
        {
            // An empty string rather than null, so the SearchTerm setter still reloads page zero
            // with no filter.
            SearchTerm = string.Empty;
        }


        //*Method :DeleteDownloadItem()*/
        //*Deletes particular item in downlods list */
        private void DeleteDownloadItem(int downloadedFileId, string downloadedFileLocation)
        {

            // Searches a snapshot copy of the dictionary. Both the id and the location must match,
            // otherwise nothing is removed or deleted.
            var itemToDelete = DownloadList.FirstOrDefault(item =>
                item.DownloadedFileId == downloadedFileId &&
                item.DownloadedFileLocation == downloadedFileLocation);

            if (itemToDelete != null)
            {
                // The item leaves the dictionary before the service delete runs, so it is gone
                // locally even if the service reports nothing deleted.
                _downloadList.Remove(itemToDelete.DownloadedFileId);

                // The DownloadList change is raised only when the service returns a value above
                // zero; otherwise bound views may still show the removed item until the next
                // notification.
                if (_downloadService.DeleteDownloadedFile(downloadedFileId) > 0)
                {
                    OnPropertyChanged("DownloadList");
                }

                // The setter already raises this change, so the following line raises it a second
                // time.
                DownloadsAvailability = DownloadList.Count > 0;
                OnPropertyChanged(nameof(DownloadsAvailability));
            }
        }

        /// <summary>
        /// Filters the download list based on the specified search term and updates the display.
        /// </summary>
        /// <param name="arg">Search Term</param>
        /// <returns></returns>
        private async Task FilterPaginatedList(object arg)
        {
            // Clearing before the load means a new search term replaces the list and starts
            // again at page zero.
            _pageNumber = 0;
            _downloadList.Clear();

            // The argument is not read; the load takes its filter from SearchTerm directly.
            await LoadPaginatedDownloadListAsync();
        }

        //Method : CommandActionOpenFileFolder()
        //Opens the folder of a completed download with the file selected
        private void CommandActionOpenFileFolder(object objDownload)
        {
            // Acts only for completed downloads whose file still exists on disk; anything else
            // does nothing and gives no message.
            if (objDownload is DownloadItemViewModel fileDetails)
            {
                if (fileDetails.DownloadedFileLocation != null)
                {
                    if (fileDetails.DownloadedFileStatus == DownloadStatus.Completed.ToString())
                    {
                        if (File.Exists(fileDetails.DownloadedFileLocation))
                        {
                            try
                            {
                                string? directoryPath = Path.GetDirectoryName(fileDetails.DownloadedFileLocation);
                                string? fileName = Path.GetFileName(fileDetails.DownloadedFileLocation);

                                // Splitting and recombining the path ensures both a directory and
                                // a file name are present before Explorer is started.
                                if (!string.IsNullOrEmpty(directoryPath) && !string.IsNullOrEmpty(fileName))
                                {
                                    // Combine the directory path and file name to get the full path.
                                    var fullPath = Path.Combine(directoryPath, fileName);

                                    // The quotes around the path keep paths that contain spaces as
                                    // a single /select argument. A failure to start is caught and
                                    // logged below.
                                    new Process
                                    {
                                        StartInfo =
                                        {
                                            FileName = explorerProcessPath,
                                            Arguments = $"/select,\"{fullPath}\""
                                        }
                                    }.Start();
                                }
                            }
                            catch (Exception ex)
                            {
                                _traceLogger.Error("[DownloadPageVieWModel] Open File in Folder Failed : " + ex.Message.ToString());
                            }
                        }
                    }
                }
            }
        }
        //*Method :CommandCancel()*/
        //*Method to cancel download popup window*/
        private void CommandCancel(object objTab)
        {
            // Hides the confirmation popup without deleting; the selected id, location and title
            // keep their values until the next cancel request.
            EnableDeletePopup = false;
        }
        //*Method :CommandActionDelete()*/
        //*Method to delete the selected download item*/
        private void CommandActionDelete(object objTab)
        {
            // The popup closes before the delete attempt, so it closes even when no location was
            // selected.
            EnableDeletePopup = false;
            if (SelectedDownloadModelFileLocation is not null && !string.IsNullOrEmpty(SelectedDownloadModelFileLocation))
            {
                // Uses the id and location stored when the popup was opened, not the item under
                // the pointer now.
                DeleteDownloadItem(SelectedDownloadModelId, SelectedDownloadModelFileLocation);
            }
        }
        //*Method :GetSelectedDownloadFileItem()*/
        //*Method sets download file id ,download file lcoation for a particular download item*/
        private void GetSelectedDownloadFileItem(string fileLocation, int downloadID, string downloadTitle)
        {
            SelectedDownloadModelFileLocation = fileLocation;
            SelectedDownloadModelId = downloadID;
            SelectedDownloadModelFileTitle = downloadTitle;
        }


        /// <summary>
        /// Updates the interruption reason and status for a specific downloaded file.
        /// </summary>
        /// <param name="downloadedFileLocation">An absolute route to the file in the local system.</param>
        /// <param name="downloadState">State such as completed,interrupted.</param>
        /// <param name="downloadInterruptedReason">Reason for interruption such as Deletion,Cancellation,Connection issue</param>
        private void UpdateInterruptedReason(string downloadedFileLocation, string downloadState, string downloadInterruptedReason, string windowClosed, int downloadId)
        {
            // The store is written only when the file is missing or the window-closed marker is
            // passed. For example, an existing file with a null marker causes no write.
            if (!File.Exists(downloadedFileLocation) || windowClosed == "WindowClosed")
            {
                _downloadService.UpdateInterruptedReason(downloadId, downloadState, downloadInterruptedReason);
            }
        }

        /// <summary>
        /// Re-load the page with paginated downloaded item list.
        /// </summary>
        /// <param name="windowClosed">Event</param>
        /// <returns></returns>
        private async Task ReloadListAsync(object? windowClosed = default)
        {
            _pageNumber = 0;
            _downloadList.Clear();
            OnPropertyChanged("DownloadList");
            await LoadPaginatedDownloadListAsync();
            OnPropertyChanged("DownloadList");
        }

        /// <summary>
        /// Check Whether the downloaded item path exist and user is navigating away from downloads page 
        /// </summary>
        /// <param name="downloadListItem">downloadItem</param>
        /// <param name="windowClosed">UserAction</param>
        /// <returns>Update download model status</returns>
        private Model.DownloadModel CheckDownloadItem(Model.DownloadModel downloadListItem, string windowClosed)
        {
            // A completed record whose file has disappeared is marked Interrupted with reason
            // Deleted. UpdateInterruptedReason writes this to the store because the file check
            // there also fails.
            if (!File.Exists(downloadListItem.ContentPath))
            {
                if (downloadListItem.Status == DownloadStatus.Completed.ToString())
                {
                    UpdateInterruptedReason(downloadListItem.ContentPath, DownloadStatus.Interrupted.ToString(), DownloadStatus.Deleted.ToString(), windowClosed, downloadListItem.Id);
                    downloadListItem.Status = DownloadStatus.Interrupted.ToString();
                    downloadListItem.InterruptReason = DownloadStatus.Deleted.ToString();
                }
            }
            // When the window-closed marker is given, every unfinished record not already marked
            // Deleted is stored as Interrupted and Cancelled. The returned model keeps its
            // previous status in this case.
            if (windowClosed == "WindowClosed")
            {
                if (downloadListItem.Status != DownloadStatus.Completed.ToString())
                {
                    // A record just rewritten by the first check now has reason Deleted, so this
                    // test keeps it from being overwritten with Cancelled.
                    if (downloadListItem.InterruptReason != DownloadStatus.Deleted.ToString())
                    {
                        UpdateInterruptedReason(downloadListItem.ContentPath, DownloadStatus.Interrupted.ToString(), DownloadStatus.Cancelled.ToString(), windowClosed, downloadListItem.Id);
                    }
                }
            }
            return downloadListItem;

        }

        /// <summary>
        /// Checks if network is restricted and displays an alert message for it.
        /// </summary>
        /// <returns>Boolean - Whether the network is restricted.</returns>
        private bool DisableActionWhenNetworkIsLost()
        {
            if (_networkMonitorService.IsInRestrictedNetwork())
            {
                _alertViewModel.DisplayAlert("BrowsingRestricted", _networkMonitorService.GetBrowsingRestrictedMessageKey(), AlertType.Warning);
                return true;
            }
            return false;
        }

        #region Event Handlers

        /// <summary>
        /// The action name travels as the sender string. Unknown names, other event argument types
        /// and ids not in the list do nothing.
        /// </summary>
        private void HandleUserActionForDownloadFile(object? sender, System.EventArgs e)
        {
            if (e is DownloadHandlerEventArgs args)
            {
                // The found item is the instance stored in _downloadList, so changes made by the
                // handlers below update the stored entry.
                DownloadItemViewModel? fileDetails = DownloadList.FirstOrDefault(item => item.DownloadedFileId == args.Id);
                if (fileDetails != null)
                {
                    var action = sender as string;
                    switch (action)
                    {
                        case "Pause":
                            PerformPause(args, fileDetails);
                            break;

                        case "Resume":
                            // On a restricted network the resume is skipped after the alert is
                            // shown.
                            if (DisableActionWhenNetworkIsLost())
                            {
                                break;
                            }
                            PerformResume(args, fileDetails);
                            break;

                        case "Cancel":
                            PerformCancel(args, fileDetails);
                            // Progress tracking for the location is dropped even when
                            // PerformCancel only opened the delete popup.
                            _downloadHelperService.RemoveDownloadProgress(fileDetails.DownloadedFileLocation);
                            break;

                        case "Retry":
                            if (DisableActionWhenNetworkIsLost())
                            {
                                break;
                            }
                            // && binds tighter than ||, so this means the manager tracks the
                            // location and marks it chunked, or the item itself is flagged
                            // chunked. Chunked downloads are restarted through PerformResume
                            // instead of RetryAsync.
                            if (_downloadManager.CurrentDownloadsResources.ContainsKey(fileDetails.DownloadedFileLocation) && _downloadManager.CurrentDownloadsResources[fileDetails.DownloadedFileLocation].IsDownloadChunked ||
                                fileDetails.IsDownloadChunked)
                            {
                                PerformResume(args, fileDetails);
                            }
                            else
                            {
                                PerformRetry(args, fileDetails);
                            }
                            break;

                        case "ShowInFolder":
                            PerformActionOnFile(args, fileDetails);
                            break;

                        case "OpenDownloadedItemInNewTab":
                            PerformActionOnFileAndOpenWebview(args, fileDetails);
                            break;
                    }

                    // Called after any action on a found item, including unknown names and resumes
                    // or retries that were blocked by the network check.
                    _downloadManager.StartRemainingDownloads();
                }
            }
        }

        private void OnDownloadProgressChanged(object? sender, DownloadProgressChangeArgs e)
        {
            try
            {
                // The first progress event for a location registers it in the in-progress map.
                // Later events for that location skip straight to the update block.
                string location = e.DownloadLocation;

                if (!_downloadInProgressList.ContainsKey(location))
                {
                    _downloadInProgressList[location] = e.Id;

                    // A download that is already complete on its first event is removed again at
                    // once, so the update block below does not run for it.
                    if (e.CurrentFileSize >= e.TotalFileSize && e.TotalFileSize > 0)
                    {
                        _downloadInProgressList[location] = e.Id;
                        _downloadInProgressList.Remove(location);
                    }
                    // An id not yet listed gets a new item holding only its id and sizes. Its
                    // title, location and status stay at their defaults until a page load brings
                    // in the stored record.
                    if (!_downloadList.ContainsKey(e.Id))
                    { 
                        // Each unknown id gets its own item holding that download's sizes and id.
                        DownloadItemViewModel newDownloadItem = new();
                        newDownloadItem.CurrentDownloadingFileSize = (ulong)e.CurrentFileSize;
                        newDownloadItem.DownloadedFileSize = (ulong)e.TotalFileSize;
                        newDownloadItem.DownloadedFileId = e.Id;
                        _downloadList.Add(e.Id, newDownloadItem);
                    }
                    // Indexing the manager's resources throws when the location is not tracked;
                    // the catch below logs this and skips the rest of the update.
                    if(_downloadManager.CurrentDownloadsResources[e.DownloadLocation].IsDownloadChunked)
                    {
                        _downloadService.UpdateIsDownloadChunk(e.Id, true);
                    }
                        OnPropertyChanged("DownloadList");
                }

                if (_downloadInProgressList.ContainsKey(e.DownloadLocation))
                {
                    if (_downloadList.ContainsKey(e.Id))
                    {
                        _downloadList[e.Id].IsDownloadChunked = _downloadManager.CurrentDownloadsResources[location].IsDownloadChunked;
                        var downloadingItemPausedReason = _downloadList[e.Id].DownloadingFilePausedReason;
                        // Items whose paused reason is Deleted or Cancelled ignore further
                        // progress, so a late event cannot make them look active again.
                        if (downloadingItemPausedReason != DownloadStatus.Deleted.ToString() && downloadingItemPausedReason != DownloadStatus.Cancelled.ToString())
                        {
                            ulong currentFileSize = 0;
                            ulong totalFileSize = 0;
                            currentFileSize = (ulong)_downloadManager.CurrentDownloadsResources[location].CurrentFileSize;
                            totalFileSize = (ulong)_downloadManager.CurrentDownloadsResources[location].TotalFileSize;
                            ulong progressPercentage = 0;
                            if (!_downloadList[e.Id].IsDownloadChunked)
                            {
                                // Integer percent, for example 30 of 120 bytes gives 25. For
                                // chunked items the percent stays 0 for the rest of this call.
                                progressPercentage = (currentFileSize * 100) / totalFileSize;
                                _downloadList[e.Id].CurrentDownloadingFilePercent = progressPercentage;
                                double estimatedTime = CalculateEtatime(_downloadList[e.Id].DownloadedDateTime, _downloadManager.CurrentDownloadsResources[location].CurrentFileSize, e.TotalFileSize);
                                _downloadList[e.Id].EstimatedEndTime = estimatedTime;
                            }
                            else
                            {
                                // The total is assigned again just below, so for chunked items
                                // this value stands only when the manager's total is zero.
                                _downloadList[e.Id].DownloadedFileSize = currentFileSize;
                            }

                            _downloadList[e.Id].CurrentDownloadingFileSize = currentFileSize;
                            // A zero total falls back to the current size, for example 0 and 4096
                            // shows 4096 bytes.
                            _downloadList[e.Id].DownloadedFileSize = totalFileSize != 0 ? totalFileSize : currentFileSize;
                            if (_downloadManager.CurrentDownloadsResources[location].CurrentFileSize >= _downloadManager.CurrentDownloadsResources[location].TotalFileSize)
                            {
                                // Only an item still marked InProgress with a known total switches
                                // to Completed and leaves the in-progress map. The map removal
                                // uses the item's location, which placeholder items created above
                                // do not set.
                                if (_downloadList[e.Id].DownloadedFileStatus == DownloadStatus.InProgress.ToString() && totalFileSize != 0)
                                {
                                    _downloadList[e.Id].DownloadedFileStatus = DownloadStatus.Completed.ToString();
                                    _downloadList[e.Id].DownloadedFileSize = currentFileSize;
                                    _downloadInProgressList.Remove(_downloadList[e.Id].DownloadedFileLocation);
                                }
                            }
                            // Persists completion and the final sizes whenever the manager reports
                            // current at or above a nonzero total, even when the item was not
                            // marked InProgress.
                            if (_downloadManager.CurrentDownloadsResources[location].CurrentFileSize >= _downloadManager.CurrentDownloadsResources[location].TotalFileSize && _downloadManager.CurrentDownloadsResources[location].TotalFileSize != 0)
                            {
                                _downloadService.UpdateDownloadState(_downloadList[e.Id].DownloadedFileId, DownloadStatus.Completed.ToString(), DownloadStatus.InProgress.ToString());
                                _downloadService.UpdateRemainingDownloadingState(_downloadList[e.Id].DownloadedFileId, currentFileSize, progressPercentage, _downloadList[e.Id].EstimatedEndTime, totalFileSize);
                            }
                            DownloadItemViewModel d = _downloadList[e.Id];
                            OnPropertyChanged("downloadItem");
                        }
                    }
                  
                }
            }
            catch (Exception ex)
            {
                // Any failure in one progress update is only logged; the next event starts over
                // from the current state.
                _traceLogger.Error("[DownloadPageVieWModel] DownloadListConversion Failed : " + ex.Message.ToString());
            }
        }

        #region HandleUserActions

        /// <summary>
        /// Perform Pause for a particular download model.
        /// </summary>
        /// <param name="args">Event args.</param>
        /// <param name="fileDetails">FileDetails</param>
        private void PerformPause(DownloadHandlerEventArgs args, DownloadItemViewModel fileDetails)
        {
            // Pausing happens first, so the size read afterwards is the manager's figure at the
            // pause. The location must be tracked by the manager, because its indexer is used
            // without a check.
            _downloadManager.Pause(args.Location);
            fileDetails.DownloadedFileStatus = DownloadStatus.UserPaused.ToString();
            fileDetails.DownloadingFilePausedReason = DownloadStatus.UserPaused.ToString();
            fileDetails.CurrentDownloadingFileSize = (ulong)_downloadManager.CurrentDownloadsResources[args.Location].CurrentFileSize;
            // The percent comes from the event arguments, not from the sizes read here.
            fileDetails.CurrentDownloadingFilePercent = (ulong)args.Percentage;
            // The sizes and estimate are stored before the status, so the stored record already
            // holds the paused position once it is marked UserPaused.
            _downloadService.UpdateRemainingDownloadingState(fileDetails.DownloadedFileId, fileDetails.CurrentDownloadingFileSize, fileDetails.CurrentDownloadingFilePercent, fileDetails.EstimatedEndTime, fileDetails.DownloadedFileSize);
            _downloadService.UpdateInterruptedReason(fileDetails.DownloadedFileId, DownloadStatus.UserPaused.ToString(), DownloadStatus.UserPaused.ToString());
            OnPropertyChanged("existingDownloadItem");
        }

        /// <summary>
        /// Perform Resume for a particular download model.
        /// </summary>
        /// <param name="args">Event args.</param>
        /// <param name="fileDetails">FileDetails</param>
        private void PerformResume(DownloadHandlerEventArgs args, DownloadItemViewModel fileDetails)
        {
            // The item and store are marked InProgress before the manager restarts, so the list
            // shows the new state even before the first progress event arrives.
            fileDetails.DownloadedFileStatus = DownloadStatus.InProgress.ToString();
            fileDetails.DownloadingFilePausedReason = DownloadStatus.None.ToString();
            OnPropertyChanged("existingDownloadItem");
            _downloadService.UpdateInterruptedReason(fileDetails.DownloadedFileId, DownloadStatus.InProgress.ToString(), DownloadStatus.None.ToString());
            if (fileDetails.IsDownloadChunked)
            {
                // A chunked download gets a fresh cancellation source on its tracked resource. The
                // old source is disposed and then replaced, so the re-added download is not tied
                // to an earlier cancellation. An untracked location skips this step.
                if (_downloadManager.CurrentDownloadsResources.TryGetValue(fileDetails.DownloadedFileLocation, out var cr))
                {
                    var oldCr = cr.CancellationTokenSource;
                    var cts = new CancellationTokenSource();
                    oldCr?.Dispose();
                    cr.CancellationTokenSource = cts;
                }
                // Chunked downloads are handed to the manager again with the item's own URL,
                // location and id rather than the event's values.
                _downloadManager.Add(fileDetails.DownloadedFileUrl, fileDetails.DownloadedFileLocation, fileDetails.DownloadedFileId);
            }
            else
            {
                // Non-chunked downloads resume from the event's URL and location. The returned
                // task is not awaited.
                _downloadManager.ResumeAsync(args.Url, args.Location);
            }
        }

        /// <summary>
        /// Perform Cancel for a particular download model.
        /// </summary>
        /// <param name="args">Event args.</param>
        /// <param name="fileDetails">FileDetails</param>
        private void PerformCancel(DownloadHandlerEventArgs args, DownloadItemViewModel fileDetails)
        {
            // Completed or interrupted items open the delete confirmation instead of cancelling;
            // the actual deletion waits for CommandActionDelete.
            if (fileDetails.DownloadedFileStatus == DownloadStatus.Completed.ToString() || fileDetails.DownloadedFileStatus == DownloadStatus.Interrupted.ToString())
            {
                EnableDeletePopup = true;
                GetSelectedDownloadFileItem(fileDetails.DownloadedFileLocation, fileDetails.DownloadedFileId, fileDetails.DownloadedFileTitle);
            }
            else
            {
                // The item and store are marked Interrupted with reason Cancelled before the
                // manager cancels, so later progress events for the item are ignored.
                fileDetails.DownloadedFileStatus = DownloadStatus.Interrupted.ToString();
                fileDetails.DownloadingFilePausedReason = DownloadStatus.Cancelled.ToString();
                OnPropertyChanged("existingDownloadItem");
                _downloadService.UpdateInterruptedReason(fileDetails.DownloadedFileId, DownloadStatus.Interrupted.ToString(), DownloadStatus.Cancelled.ToString());
                _downloadManager.Cancel(args.Location);
            }
        }

        /// <summary>
        /// Perform Retry for a particular download model.
        /// </summary>
        /// <param name="args">Event args.</param>
        /// <param name="fileDetails">FileDetails</param>
        private void PerformRetry(DownloadHandlerEventArgs args, DownloadItemViewModel fileDetails)
        {
            // The store, then the item, are reset to InProgress with no reason before the manager
            // starts again.
            _downloadService.UpdateInterruptedReason(fileDetails.DownloadedFileId, DownloadStatus.InProgress.ToString(), DownloadStatus.None.ToString());
            fileDetails.DownloadedFileStatus = DownloadStatus.InProgress.ToString();
            fileDetails.DownloadingFilePausedReason = DownloadStatus.None.ToString();
            OnPropertyChanged("existingDownloadItem");
            FileInfo fileInfo = new(fileDetails.DownloadedFileLocation);
            // A missing partial file counts as zero bytes; the manager's current size, when
            // tracked, takes precedence over the file on disk.
            long localFileLength = fileInfo.Exists ? fileInfo.Length : 0;
            if(_downloadManager.CurrentDownloadsResources.ContainsKey(fileDetails.DownloadedFileLocation))
            {
                localFileLength = _downloadManager.CurrentDownloadsResources[fileDetails.DownloadedFileLocation].CurrentFileSize;
            }
            // Resumes from the offset computed above and uses the item's stored size as the
            // expected total. For example, a 1,000-byte partial file that the manager does not
            // track restarts at byte 1,000. The returned task is not awaited.
            _downloadManager.RetryAsync(args.Url, args.Location, fileDetails.DownloadedFileId, localFileLength, (long)fileDetails.DownloadedFileSize);
        }

        /// <summary>
        /// Perform ActionOnFile for a particular download model.
        /// Performs action like opening folder
        /// </summary>
        /// <param name="args">Event args.</param>
        /// <param name="fileDetails">FileDetails</param>
        private void PerformActionOnFile(DownloadHandlerEventArgs args, DownloadItemViewModel fileDetails)
        {
            // Only completed items reach the folder opener, which rechecks status and file
            // existence itself.
            if (fileDetails.DownloadedFileStatus == DownloadStatus.Completed.ToString())
            {
                CommandActionOpenFileFolder(fileDetails);
            }
        }


        /// <summary>
        /// Perform ActionOnFile and Open webview for a particular download model.
        /// Performs action like opening folder and open pdf in webview
        /// </summary>
        /// <param name="args">Event args.</param>
        /// <param name="fileDetails">FileDetails</param>
        private void PerformActionOnFileAndOpenWebview(DownloadHandlerEventArgs args, DownloadItemViewModel fileDetails)
        {
            // Uses the location and status carried by the event, not the stored item.
            bool IsDownloadedFileExist = File.Exists(args.Location);
            if (args.FileStatus == DownloadStatus.Completed.ToString() && IsDownloadedFileExist)
            {
                if (Path.GetExtension(args.Location).ToLower() == ".pdf")
                {
                    var surfConfiguration = _surfPayloadService.GetPayloadConfig();
                    var enableKioskMode = surfConfiguration?.CvPayloadList?.CvPayload?.ApplicationSettings?.EnableKioskMode;
                    // Tab permission matters only in kiosk mode; when kiosk mode is off or unset,
                    // allowMultipleTabs is forced to false.
                    var allowMultipleTabs = enableKioskMode == null || enableKioskMode == false ? false : surfConfiguration?.CvPayloadList?.KioskModeSettings?.AllowMultipleTabs;
                    // A PDF opens in a new tab when kiosk mode is off, or when kiosk mode is on
                    // and multiple tabs are allowed. When the setting is absent, enableKioskMode
                    // is null and matches neither test, so nothing is opened and the method simply
                    // ends.
                    if (enableKioskMode == false || (enableKioskMode == true && allowMultipleTabs == true))
                    {
                        // This if has no braces and covers only the publish call; the return below
                        // runs either way. On a restricted network the alert is shown instead of a
                        // tab.
                        if (!DisableActionWhenNetworkIsLost())

                            EventAggregator.Instance.PublishCreateNewTabCommand(args, new CreateTabEventArgs(TabType.WebView));
                        return;
                    }
                }
                else
                {
                    // Any non-PDF completed file is passed to Explorer as a quoted path, which
                    // opens it with its associated program.
                    new Process
                    {
                        StartInfo =
                        {
                            FileName = explorerProcessPath,
                            Arguments = $"\"{args.Location}\""
                        }
                    }.Start();
                }
            }
        }


        /// <summary>
        /// Calculate the Estimated time for the completion of download file.
        /// </summary>
        /// <param name="downloadedStartTime">DownloadedTime</param>
        /// <param name="currentFileSize">CurrentFileSize</param>
        /// <param name="totalFileSize">TotalFileSize</param>
        /// <returns>Returns Estimated time left in seconds</returns>
        private double CalculateEtatime(DateTime downloadedStartTime, double currentFileSize, double totalFileSize)
        {
            // ToLocalTime treats a start time of Unspecified kind as UTC, so the elapsed time
            // depends on how the start time was stored.
            var elapsedTime = (DateTime.Now - downloadedStartTime.ToLocalTime()).TotalSeconds;
            var downloadSpeed = currentFileSize / elapsedTime;
            if (downloadSpeed <= 0)
            {
                return 0;
            }
            var estimatedTimeLeftSeconds = (totalFileSize - currentFileSize) / downloadSpeed;
            var estimatedTimeLeft = TimeSpan.FromSeconds(estimatedTimeLeftSeconds);
            return estimatedTimeLeft.TotalSeconds;
        }

        /// <summary>
        /// Handles the state change of the download by updatating the status accordingly.
        /// </summary>
        /// <param name="sender">he source of the event.</param>
        /// <param name="e">Event args</param>
        private void DownloadManager_OnDownloadStateChanged(object sender, DownloadStateChangeEventArgs e)
        {
            if (e.DownloadState == DownloadStatus.Interrupted.ToString())
            {
                HandleDownloadInterrupted(e);
            }
            else if (e.DownloadState == DownloadStatus.Completed.ToString())
            {
                HandleDownloadCompleted(e);
            }
        }
        /// <summary>
        /// Handles the logic of the interruption of the download by updating the status.
        /// </summary>
        /// <param name="e">downloadModel</param>
        private void HandleDownloadInterrupted(DownloadStateChangeEventArgs e)
        {
            // Events for ids not in the current list are ignored, so downloads outside the loaded
            // pages are not updated.
            if (!_downloadList.TryGetValue(e.Id, out DownloadItemViewModel? fileDetails))
            {
                return;
            }
            if (e.Id > 0 && !string.IsNullOrEmpty(e.Location))
            {
                fileDetails.DownloadedFileStatus = DownloadStatus.Interrupted.ToString();
                // The displayed reason is taken from the event as given. Neither the store nor the
                // in-progress map is changed here.
                fileDetails.DownloadingFilePausedReason = e.InterruptReason;
                OnPropertyChanged("downloadItem");
            }
        }

        /// <summary>
        /// Handles the logic of completion of the download by the updation of status and removes from the bookeeping list
        /// for the downaload.
        /// </summary>
        /// <param name="e">downloadModel</param>
        private void HandleDownloadCompleted(DownloadStateChangeEventArgs e)
        {
            if (!_downloadList.TryGetValue(e.Id, out DownloadItemViewModel? fileDetails))
            {
                return;
            }
            if (e.Id > 0 && !string.IsNullOrEmpty(e.Location))
            {
                // Both the current size and the total are set to the manager's final byte count,
                // so the finished item shows the actual length received. The manager must still
                // track e.Location, because its indexer is used without a check.
                var backupCurrentFileSize = (ulong)_downloadManager.CurrentDownloadsResources[e.Location].CurrentFileSize;
                var backupTotalFileSize = backupCurrentFileSize;
                fileDetails.CurrentDownloadingFileSize = backupCurrentFileSize;
                fileDetails.DownloadedFileStatus = DownloadStatus.Completed.ToString();
                fileDetails.DownloadedFileSize = backupTotalFileSize;
                // Dropping the location from the in-progress map means a later progress event for
                // it registers the location again.
                _downloadInProgressList.Remove(fileDetails.DownloadedFileLocation);
                OnPropertyChanged("downloadItem");
            }
        }

        /// <summary>
        ///  Calculates the progress percentage based on the current file size and total file size as input.
        /// </summary>
        /// <param name="currentFileSize">current downloading file size</param>
        /// <param name="totalFileSize">total required file size</param>
        /// <returns>returns the percentage</returns>
        private ulong CalculateDownloadProgress(ulong currentFileSize, ulong totalFileSize)
        {
            // Integer division rounds down, so 999 of 1,000 gives 99 and 512 of 2,048 gives 25.
            // Either size being zero gives 0, which avoids dividing by zero.
            return currentFileSize != 0 && totalFileSize != 0 ?
                (currentFileSize * 100) / totalFileSize : 0;
        }


        #endregion HandleUserActions

        private void OnNetworkAddressChanged(object? sender, System.EventArgs e)
        {
            // BeginInvoke queues the check on the UI thread and returns immediately, so the
            // network thread does not wait for it.
            Application.Current.Dispatcher.BeginInvoke(new Action(PauseDownloadsOnRestrictedNetwork));
        }

        private void PauseDownloadsOnRestrictedNetwork()
        {
            // Runs on the UI thread. In a restricted network every unfinished
            // tracked download is paused and recorded as interrupted with the localized
            // NetworkFail text as its reason.
            if (DisableActionWhenNetworkIsLost())
            {
                // The manager's ongoing-download count is reset before any download is paused.
                _downloadManager.ResetOngoingDownloadCount();
                // Loops over a copy of the values, so the loop does not enumerate the manager's
                // collection while Pause runs.
                foreach (var resource in _downloadManager.CurrentDownloadsResources.Values.ToList())
                {
                    // Resources whose id is not in the loaded list are left running; only listed,
                    // unfinished items are paused and recorded.
                    if (_downloadList?.TryGetValue(resource.Id, out var fileDetails) ?? false)
                    {
                        if (fileDetails.DownloadedFileStatus != DownloadStatus.Completed.ToString())
                        {
                            // FindResource throws when the key is missing from the application
                            // resources, and nothing in this method catches it.
                            var networkString = (string)Application.Current.FindResource(networkFailKey)!;
                            _downloadManager.Pause(fileDetails.DownloadedFileLocation);
                            fileDetails.DownloadedFileStatus = DownloadStatus.Interrupted.ToString();
                            fileDetails.DownloadingFilePausedReason = networkString;
                            OnPropertyChanged("downloadItem");
                            _downloadService.UpdateInterruptedReason(resource.Id, DownloadStatus.Interrupted.ToString(), networkString);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Loads the paginated download list when the user scrolls to the bottom of the download list.
        /// </summary>
        /// <param name="param">scrollviewerInfo</param>
        /// <returns></returns>
        private async Task OnScrollChanged(object param)
        {
            // The parameter is not read. Each call requests the next page and merges it by id; an
            // empty result steps the page index back.
            _pageNumber++;
            await LoadPaginatedDownloadListAsync();
        }

        /// <summary>
        /// Clears the search text in the search box if the download page is the active tab
        /// </summary>
        /// <param name="sender"> Sender of the tab event </param>
        /// <param name="eventArgs">Tab action</param>
        private void OnClearSearchText(object? sender, EventArgs eventArgs)
        {
            // Reacts only when the event names the downloads page tab. Setting an empty term then
            // reloads page zero through the SearchTerm setter.
            if (eventArgs.Value == TabType.DownloadPage.ToString())
                SearchTerm = string.Empty;
        }
        #endregion Event Handlers
    }
}
