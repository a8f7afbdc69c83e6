using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Converter;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using Dratavo.SurfBrowser.WindowsModern.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EventArgs = System.EventArgs;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// Manages the History page, providing load, search, and paging operations.
    /// </summary>
    public class HistoryPageViewModel : ViewModelBase, IHistoryPageViewModel
    {
        #region Private Variables

        private readonly IHistoryService? _historyService;
        private readonly IConfirmationDialogViewModel? _confirmationDialogViewModel;
        private readonly IImageCacheService? _imageCacheService;
        private readonly INavigationHelperService? _navigationHelperService;

        /// <summary>
        /// Page size for every history query; a page that comes back shorter than this is not
        /// treated as the last one, so scrolling keeps asking for further pages.
        /// </summary>
        private const int PaginationLimit = 100;
        /// <summary>
        /// Zero-based index of the last page fetched; LoadFirstPage resets it to 0 and
        /// LoadMoreHistory advances it one at a time.
        /// </summary>
        private int _pageNumber;
        private ObservableCollection<HistoryPageItemViewModel> _items = [];
        private string? _searchTerm;
        private string _imageIcon = string.Empty;
        private bool _isNoRecordAvailable;
        private bool _isClearAllMenuOpen;
        private const string AssetsNoResult = "../Assets/History_Search_NoResult.png";
        private const string AssetsNotAvailable = "../Assets/History_NotAvailable.png";
        private const string ClearAllTitle = "HistoryClearAllTitle";
        private const string ClearAllMessage = "HistoryClearAllMessage";
        private bool _confirmationPopupForHistoryPage;
        private Style _originalStyle;
        private const string OkCapsText = "OkCapsText";
        private const string ResourceReferenceKey = "ThreeDotButtonStyle";

        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryPageViewModel"/> class.
        /// </summary>
        /// <param name="historyService">Service for retrieving history records.</param>
        /// <param name="confirmationDialogViewModel">ViewModel for displaying confirmation dialogs.</param>
        /// <param name="imageCacheService">Service for caching images.</param>
        /// <param name="navigationHelperService">Service for navigation utilities.</param>
        public HistoryPageViewModel(IHistoryService historyService,IConfirmationDialogViewModel confirmationDialogViewModel, IImageCacheService imageCacheService, INavigationHelperService navigationHelperService)
        {
            _historyService = historyService ?? throw new ArgumentNullException(nameof(historyService));
            _confirmationDialogViewModel = confirmationDialogViewModel ?? throw new ArgumentNullException(nameof(confirmationDialogViewModel));
            _imageCacheService = imageCacheService ?? throw new ArgumentNullException(nameof(imageCacheService));
            _navigationHelperService = navigationHelperService ?? throw new ArgumentNullException(nameof(navigationHelperService));
            // These subscriptions on the shared aggregator are never removed, so the aggregator
            // keeps this instance alive and it keeps reacting to delete and clear-search events.
            EventAggregator.Instance.HistoryDeleteItemTrigger += OnHistoryDeleteItemTriggerReceived;
            EventAggregator.Instance.ClearSearchedTextEventHandler += OnClearSearchedTextEventHandlerReceived;
        }

        #region Commands

        /// <summary>
        /// Gets the next page loader command.
        /// </summary>
        public ICommand ScrollChangedCommand => new AsyncRelayCommand(o => LoadMoreHistory());

        /// <summary>
        /// Gets the command executed when the page loads.
        /// Loads the first page of history.
        /// </summary>
        public ICommand PageLoadedCommand => new AsyncRelayCommand(LoadHistory);

        /// <summary>
        /// Gets the search command which invokes <see cref="LoadFirstPage"/> with current <see cref="SearchTerm"/>.
        /// </summary>
        public ICommand SearchTextCommand => new AsyncRelayCommand(async o => await LoadFirstPage(o));
        /// <summary>
        /// Each of these command properties builds a new command object on every read.
        /// </summary>
        public ICommand ClearSearchTermCommand => new AsyncRelayCommand(async o => await ClearSearchTerm(o));
        public ICommand ClearAllHistoryCommand => new RelayCommands(ClearAllHistory);
        public ICommand OpenClearAllThreeDotMenuCommand => new RelayCommands(OpenClearAllMenu);
        public ICommand CloseClearAllThreeDotMenuCommand => new RelayCommands(CloseClearAllMenu);
        public ICommand PopupClosed => new RelayCommands(PopupClosedCommand);

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether the clear-all menu is open.
        /// </summary>
        public bool IsClearAllMenuOpen
        {
            get => _isClearAllMenuOpen;
            set
            {
                if (value == _isClearAllMenuOpen)
                    return;
                _isClearAllMenuOpen = value;
                OnPropertyChanged(nameof(IsClearAllMenuOpen));
            }
        }


        /// <summary>
        /// Gets or sets the collection of history items displayed on the page.
        /// </summary>
        public ObservableCollection<HistoryPageItemViewModel>? Items
        {
            get => _items;
            set
            {
                // Assigning null or an empty collection turns on the no-record state, but
                // assigning a non-empty one never turns it off; LoadFirstPage sets that flag
                // itself.
                _items = value;
                if (_items == null || _items?.Count == 0)
                {
                    IsNoRecordAvailable = true;
                }
                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Gets or sets the search term used to filter history entries.
        /// Changing the value triggers a reload of the first results page.
        /// </summary>
        public string? SearchTerm
        {
            get => _searchTerm;
            set
            {

                if (_searchTerm != value)
                {
                    _searchTerm = value;
                    // The reload is started without being awaited, so the property change is
                    // raised before any results arrive.
                    _ = LoadFirstPage(null);
                    OnPropertyChanged(nameof(SearchTerm));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the search returned no history entries.
        /// </summary>
        public bool IsNoRecordAvailable
        {
            get => _isNoRecordAvailable;
            set
            {
                if (value == _isNoRecordAvailable)
                    return;
                _isNoRecordAvailable = value;
                OnPropertyChanged(nameof(IsNoRecordAvailable));
            }
        }
        public string ImageIcon
        {
            get => _imageIcon;
            set
            {
                if (value == _imageIcon)
                    return;
                _imageIcon = value;
                OnPropertyChanged(nameof(ImageIcon));
            }
        }

        public bool ConfirmationPopupForHistoryPage
        {
            get => _confirmationPopupForHistoryPage;
            set
            {
                if (value == _confirmationPopupForHistoryPage)
                    return;
                _confirmationPopupForHistoryPage = value;
                OnPropertyChanged(nameof(ConfirmationPopupForHistoryPage));
            }
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Loads the next page of history and appends items to the existing collection.
        /// </summary>
        /// <returns></returns>
        private async Task LoadMoreHistory()
        {
            // Advance first so the query asks for the next page; if it comes back empty the page
            // number is stepped back, so the next scroll asks for the same page again.
            _pageNumber = _pageNumber + 1;
            IList<HistoryModel> history;
            // Unlike LoadFirstPage, this check does not trim, so a whitespace-only search term is
            // sent to the search overload here.
            if (string.IsNullOrEmpty(SearchTerm))
            {
                history = await _historyService.GetPaginated(PaginationLimit, _pageNumber);
            }
            else
            {
                history = await _historyService.GetPaginated(SearchTerm, PaginationLimit, _pageNumber);
            }

            if (!history.Any())
            {
                _pageNumber = _pageNumber - 1;
            }
            foreach (HistoryModel? item in history)
            {
                // Records are merged into an existing day group when one exists; otherwise a new
                // day group is appended at the end of the collection, after any groups already
                // present.
                if (Items != null && Items.Any(x => x.DateTime.Date == item.Timestamp.Date))
                {
                    Items.FirstOrDefault(x => x.DateTime.Date == item.Timestamp.Date)?
                        .Urls.Add(HistoryPageConverter.ToViewModel(item));
                }
                else
                {
                    Items?.Add(new HistoryPageItemViewModel(item.Timestamp.Date, [HistoryPageConverter.ToViewModel(item)]));
                }
            }
            // Distinct URLs only, so each one is passed to the image cache once, e.g. 100 visits
            // to 3 sites give a list of 3.
            List<string> listOfUrls = new List<string>();
            foreach (HistoryModel? item in history)
            {
                if (listOfUrls.Contains(item.Url) == false)
                    listOfUrls.Add(item.Url);
            }
            var cachedImageResult = _imageCacheService.GetImages(listOfUrls);
            // Icons are applied across all loaded groups, not just the new page, because the
            // result is looked up by each item's domain.
            for (int i = 0; i < Items?.Count; i++)
            {
                for (int j = 0; j < Items[i].Urls.Count; j++)
                {
                    var domain = _navigationHelperService.GetDomain(Items[i].Urls[j].Url);
                    // The cache result is keyed by domain, so items with no cached icon keep their
                    // current image data.
                    if (cachedImageResult.TryGetValue(domain, out var imageData))
                    {
                        Items[i].Urls[j].CachedImageData = imageData;
                    }
                }
            }
            OnPropertyChanged(nameof(Items));
        }

        /// <summary>
        /// Loads the first page of history.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private async Task LoadHistory(object? parameter)
        {
            await LoadFirstPage(parameter);
        }

        /// <summary>
        /// Clears the current search term and reloads the first page of history.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private async Task ClearSearchTerm(object? parameter)
        {
            // The field is set directly so the setter does not start its own reload; only the
            // awaited reload below runs.
            _searchTerm = string.Empty;
            OnPropertyChanged(nameof(SearchTerm));
            await LoadHistory(null);
        }

        private async void OnHistoryDeleteItemTriggerReceived(object? sender, Models.EventArgs<int> e)
        {
            // Only positive ids are deleted; zero and negative values are ignored.
            if (e.Value > 0)
            {
                _historyService.DeleteHistory(e.Value);
                // Awaits the reload so the list is rebuilt without blocking the calling thread.
                await LoadHistory(null);
            }
        }

        /// <summary>
        /// Groups the fetched records by day, most recent day first, and attaches cached images.
        /// </summary>
        private void FetchHistoryRecords(IList<HistoryModel> fetchedRecords)
        {
            // Group records by Date
            var groupedAndMapped = fetchedRecords.GroupBy(p => p.Timestamp.Date)
                .Select(g => new
                {
                    Date = g.Key,
                    Items = g.ToList()
                });

            // Order globally by date (most recent first)
            groupedAndMapped = groupedAndMapped.OrderByDescending(x => x.Date);
            // Collected from every fetched record so a single cache lookup covers all the groups
            // built below.
            List<string> listOfUrls = new List<string>();
            foreach (var record in fetchedRecords)
            {
                if (listOfUrls.Contains(record.Url)==false)
                    listOfUrls.Add(record.Url);
            }

            // One collection item per day
            foreach (var group in groupedAndMapped)
            {
                // Project each model to a view model
                var urlVms = group.Items
                    .Select(x => HistoryPageConverter.ToViewModel(x))
                    .ToList();

                // Groups are appended in descending date order, so the most recent day is first.
                Items?.Add(new HistoryPageItemViewModel(group.Date, urlVms));
            }
            var cachedImageResult = _imageCacheService.GetImages(listOfUrls);
            for (int i = 0; i < Items?.Count; i++)
            {
                for (int j = 0; j < Items[i].Urls.Count; j++)
                {
                    var domain = _navigationHelperService.GetDomain(Items[i].Urls[j].Url);
                    if (cachedImageResult.TryGetValue(domain, out var imageData))
                    {
                        Items[i].Urls[j].CachedImageData = imageData;
                    }
                }
            }
        }

        /// <summary>
        /// Resets pagination and loads the initial page of history, applying the current <see cref="SearchTerm"/> if provided.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private async Task LoadFirstPage(object? parameter)
        {
            // Reset and clear before fetching so paging and grouping start from an empty
            // collection.
            _pageNumber = 0;
            Items?.Clear();
            IList<HistoryModel> history;
            // Trimmed check, so a term made only of spaces loads the unfiltered history.
            if (string.IsNullOrEmpty(SearchTerm?.Trim()))
            {
                history = await _historyService.GetPaginated(PaginationLimit, 0);
            }
            else
            {
                history = await _historyService.GetPaginated(SearchTerm, PaginationLimit, 0);
            }

            if (history == null || history.Count == 0)
            {
                IsNoRecordAvailable = true;
                // Shows the no-result image when a search term is set, and the not-available image
                // when the whole history is empty.
                ImageIcon = !string.IsNullOrEmpty(SearchTerm) ? AssetsNoResult : AssetsNotAvailable;
            }
            else
            {
                IsNoRecordAvailable = false;
                FetchHistoryRecords(history);
                OnPropertyChanged(nameof(Items));
            }
        }
        private void ClearAllHistory(object? parameter)
        {
            IsClearAllMenuOpen = false;
            ConfirmationPopupForHistoryPage = true;
            // Throws if the BlueColor resource is missing or is not a SolidColorBrush.
            var blueColor = (SolidColorBrush)Application.Current.FindResource("BlueColor");
            _confirmationDialogViewModel.OpenConfirmationDialog(GetLocalizedString(ClearAllTitle), GetLocalizedString(ClearAllMessage), "/Assets/DeleteIcon.png", GetLocalizedString(OkCapsText), blueColor);
        }

        private void OpenClearAllMenu(object? parameter)
        {
            SetStyleForButton(parameter);
            IsClearAllMenuOpen = true;
            // Subscribed each time the menu opens; the handlers remove themselves when the dialog
            // answers, but opening the menu again without an answer adds another subscription.
            _confirmationDialogViewModel.OkRequested += ConfirmationDialogViewModelOnOkRequested;
            _confirmationDialogViewModel.CloseRequested += ConfirmationDialogViewModelOnNoRequested;
        }

        private void CloseClearAllMenu(object? parameter)
        {
            if (parameter is Button button)
            {
                // Restores the style saved by SetStyleForButton; if no button was passed on open,
                // the saved style may be null.
                button.Style = _originalStyle;
            }

            IsClearAllMenuOpen = false;
        }

        private async void ConfirmationDialogViewModelOnOkRequested(object? sender, System.EventArgs e)
        {
            _historyService.ClearHistory();
            // Awaits the reload so the list is already empty when the popup flag is
            // cleared.
            await LoadHistory(null);
            // Only the OK handler is detached here; the Close handler stays subscribed until a
            // close or cancel happens.
            _confirmationDialogViewModel.OkRequested -= ConfirmationDialogViewModelOnOkRequested;
            ConfirmationPopupForHistoryPage = false;
        }


        private void SetStyleForButton(object? parameter)
        {
            if (parameter is Button button)
            {
                // The current style is saved so CloseClearAllMenu can restore it after the hover
                // style has been applied.
                _originalStyle = button.Style;
                var hoverStyle = Application.Current.FindResource(ResourceReferenceKey) as Style;
                button.Style = hoverStyle;
            }
        }

        private void ConfirmationDialogViewModelOnNoRequested(object? sender, System.EventArgs e)
        {
            ConfirmationPopupForHistoryPage = false;
            _confirmationDialogViewModel.OkRequested -= ConfirmationDialogViewModelOnOkRequested;
            _confirmationDialogViewModel.CloseRequested -= ConfirmationDialogViewModelOnNoRequested;
        }

        private void PopupClosedCommand(object? parameter)
        {
            // Closing the popup by any means is treated the same as declining the confirmation.
            ConfirmationDialogViewModelOnNoRequested(parameter, System.EventArgs.Empty);
        }
        private void OnClearSearchedTextEventHandlerReceived(object? sender, Models.EventArgs<string> e)
        {
            // Only clears the search when the event names the history tab.
            if (e.Value == TabType.HistoryPage.ToString())
            {
                SearchTerm = string.Empty;
            }
        }
        #endregion
    }
}
