using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Services.Interfaces;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Dratavo.SurfBrowser.WindowsModern.Model;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// One browser tab: its web view, what the tab strip shows, and what happens while the page
    /// navigates (url filtering and network restriction, history, favicon, downloads, context
    /// menu, page scripts, analytics). The tab bar places it and reacts to CloseRequested and
    /// SelectTab.
    /// </summary>
    public class TabItemViewModel : ViewModelBase
    {
        private const string ClassName = nameof(TabItemViewModel);
        private const string DefaultFavIcon = "/Assets/SurfTabDefaultFavIcon.png";
        private readonly ISurfPayloadService _surfPayloadService;
        private readonly IUrlFilteringService _urlFilteringService;
        private readonly ITraceLogger _traceLogger;
        private readonly IHistoryService _historyService;
        private readonly IImageCacheService _imageCacheService;
        private readonly IFaviconDownloader _faviconDownloader;
        private readonly IWebViewFactoryService _webViewFactoryService;
        private readonly IContextMenuHelperService _contextMenuHelperService;
        private readonly INetworkMonitorService _networkMonitorService;
        private readonly IAlertViewModel _alertViewModel;
        private readonly IDownloadHelperService _downloadHelperService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly INavigationHelperService _navigationHelperService;
        private readonly ITabManagementService _tabManagementService;
        private readonly IAnalyticsManager _analyticsManager;
        private readonly IScriptLoadingService _scriptLoadingService;
        private WebView2 _webView;
        /// <summary>
        /// Name starts empty, and SaveTab stores nothing until a Name is set.
        /// </summary>
        private TabItem _tabProperties = new TabItem { Header = "New Tab" };
        private TabType _tabCurrentType = TabType.HomePage;
        private string _url;
        private string _favIcon = DefaultFavIcon;
        private bool _isActive = true;
        private bool _isSelectedTab;
        private bool _isPreviousToSelectedTab;
        private bool _isNextToSelectedTab;
        private bool _isDefaultTab;
        private bool _isTabVisible = true;
        private bool _isFavIconVisible = true;
        private bool _isCloseBtnVisible = true;
        private bool _isTitleVisible = true;
        private ConnectionInfoType _lastUrlStatus;
        /// <summary>
        /// The one address let through without a filter check, and only once, after an asynchronous
        /// approval.
        /// </summary>
        private string _approvedUrl;

        public TabItemViewModel(
            ISurfPayloadService surfPayloadService,
            IUrlFilteringService urlFilteringService,
            ITraceLogger traceLogger,
            IHistoryService historyService,
            IImageCacheService imageCacheService,
            IFaviconDownloader faviconDownloader,
            IWebViewFactoryService webViewFactoryService,
            IContextMenuHelperService contextMenuHelperService,
            INetworkMonitorService networkMonitorService,
            IAlertViewModel alertViewModel,
            IDownloadHelperService downloadHelperService,
            IUserSettingsService userSettingsService,
            INavigationHelperService navigationHelperService,
            ITabManagementService tabManagementService,
            IAnalyticsManager analyticsManager,
            IScriptLoadingService scriptLoadingService)
        {
            _surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
            _urlFilteringService = urlFilteringService ?? throw new ArgumentNullException(nameof(urlFilteringService));
            _traceLogger = traceLogger ?? throw new ArgumentNullException(nameof(traceLogger));
            _historyService = historyService ?? throw new ArgumentNullException(nameof(historyService));
            _imageCacheService = imageCacheService ?? throw new ArgumentNullException(nameof(imageCacheService));
            _faviconDownloader = faviconDownloader ?? throw new ArgumentNullException(nameof(faviconDownloader));
            _webViewFactoryService = webViewFactoryService ?? throw new ArgumentNullException(nameof(webViewFactoryService));
            _contextMenuHelperService = contextMenuHelperService ?? throw new ArgumentNullException(nameof(contextMenuHelperService));
            _networkMonitorService = networkMonitorService ?? throw new ArgumentNullException(nameof(networkMonitorService));
            _alertViewModel = alertViewModel ?? throw new ArgumentNullException(nameof(alertViewModel));
            _downloadHelperService = downloadHelperService ?? throw new ArgumentNullException(nameof(downloadHelperService));
            _userSettingsService = userSettingsService ?? throw new ArgumentNullException(nameof(userSettingsService));
            _navigationHelperService = navigationHelperService ?? throw new ArgumentNullException(nameof(navigationHelperService));
            _tabManagementService = tabManagementService ?? throw new ArgumentNullException(nameof(tabManagementService));
            _analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
            _scriptLoadingService = scriptLoadingService ?? throw new ArgumentNullException(nameof(scriptLoadingService));

            // The creation properties (profile folder, local proxy) are set before the caller sets
            // a Source, which would otherwise start the web view with the defaults.
            _webView = new WebView2();
            _webView.CoreWebView2InitializationCompleted += OnCoreWebView2InitializationCompleted;
            // Not awaited, because a constructor cannot await, so a failure inside it is not seen
            // here.
            _ = _webViewFactoryService.ApplyWebViewSettings(_webView, false);
        }

        /// <summary>
        /// These handlers are properties, so assigning one replaces the handler that was there
        /// before.
        /// </summary>
        public EventHandler CloseRequested { get; set; }

        public EventHandler SelectTab { get; set; }

        /// <summary>
        /// The handler gets CloseTabEventArgs that carry this tab.
        /// </summary>
        public ICommand CloseTabCommand => new RelayCommands(_ => CloseRequested?.Invoke(this, new CloseTabEventArgs(this)));

        public ICommand SelectTabCommand => new RelayCommands(_ => SelectTab?.Invoke(this, EventArgs.Empty));

        public WebView2 WebView
        {
            get => _webView;
            set
            {
                _webView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The tab strip item: Name identifies the tab (also in the database), Header is its title.
        /// </summary>
        public TabItem TabProperties
        {
            get => _tabProperties;
            set
            {
                _tabProperties = value;
                OnPropertyChanged();
            }
        }

        public TabType TabCurrentType
        {
            get => _tabCurrentType;
            set
            {
                _tabCurrentType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The address shown for the tab.
        /// </summary>
        public string Url
        {
            get => _url;
            set
            {
                _url = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The address the page was actually loaded from (after redirects).
        /// </summary>
        public string ActualUrl { get; set; }

        public string FavIcon
        {
            get => _favIcon;
            set
            {
                _favIcon = value;
                OnPropertyChanged();
            }
        }

        public DateTime LastAccessed { get; set; }

        public ConnectionInfoType LastUrlStatus
        {
            get => _lastUrlStatus;
            set
            {
                _lastUrlStatus = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// False while the window is not active; analytics count visits of active tabs only.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                OnPropertyChanged();
            }
        }

        public bool IsSelectedTab
        {
            get => _isSelectedTab;
            set
            {
                _isSelectedTab = value;
                OnPropertyChanged();
            }
        }

        public bool IsPreviousToSelectedTab
        {
            get => _isPreviousToSelectedTab;
            set
            {
                _isPreviousToSelectedTab = value;
                OnPropertyChanged();
            }
        }

        public bool IsNextToSelectedTab
        {
            get => _isNextToSelectedTab;
            set
            {
                _isNextToSelectedTab = value;
                OnPropertyChanged();
            }
        }

        public bool IsDefaultTab
        {
            get => _isDefaultTab;
            set
            {
                _isDefaultTab = value;
                OnPropertyChanged();
            }
        }

        public bool IsTabVisible
        {
            get => _isTabVisible;
            set
            {
                _isTabVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsFavIconVisible
        {
            get => _isFavIconVisible;
            set
            {
                _isFavIconVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsCloseBtnVisible
        {
            get => _isCloseBtnVisible;
            set
            {
                _isCloseBtnVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsTitleVisible
        {
            get => _isTitleVisible;
            set
            {
                _isTitleVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shows one of the browser's own pages (bookmarks, history, settings, downloads, home)
        /// in this tab, and keeps the change in the stored tabs.
        /// </summary>
        public void UpdateTabCurrentType(TabType tabType, string title)
        {
            TabCurrentType = tabType;
            TabProperties.Header = title;
            // Empty for the home page.
            Url = TabHelper.GetTabInfoByType(tabType).PageUrl;
            // Saved after the type, header and Url are set, so the stored tab matches what is
            // shown.
            SaveTab();
        }

        /// <summary>
        /// Icon and title of the browser page the tab shows; web pages get theirs from the page.
        /// </summary>
        public void SetTabFaviconAndHeader()
        {
            // Web pages keep the icon and title the page gave them.
            if (TabCurrentType == TabType.WebView)
            {
                return;
            }

            var (pageUrl, pageIcon, pageName) = TabHelper.GetTabInfoByType(TabCurrentType);
            FavIcon = pageIcon;
            TabProperties.Header = pageName;
            Url = pageUrl;
        }

        public override void Dispose()
        {
            // CoreWebView2 is null when the web view never started, and then these handlers were
            // never attached.
            if (WebView?.CoreWebView2 != null)
            {
                WebView.CoreWebView2.NavigationStarting -= OnNavigationStarting;
                WebView.CoreWebView2.NavigationCompleted -= OnNavigationCompleted;
            }

            WebView?.Dispose();
        }

        private void OnCoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // On failure none of the handlers below are attached.
            if (!e.IsSuccess)
            {
                _traceLogger.Error($"{ClassName} The web view could not start: {e.InitializationException}");
                return;
            }

            var core = WebView.CoreWebView2;
            core.NavigationStarting += OnNavigationStarting;
            core.NavigationCompleted += OnNavigationCompleted;
            // The title follows the document live. OnNavigationCompleted sets it again, falling
            // back to the url.
            core.DocumentTitleChanged += (s, args) => TabProperties.Header = core.DocumentTitle;
            core.NewWindowRequested += OnNewWindowRequested;
            core.DownloadStarting += _downloadHelperService.DownloadStarting;
            core.ContextMenuRequested += (s, args) => _contextMenuHelperService.HandleContextMenu(args, core);
            core.DOMContentLoaded += OnDomContentLoaded;
        }

        /// <summary>
        /// Web pages are checked against the network restriction and the url filter of the payload
        /// before they load; a refused page is not loaded and the user is told why. When the filter
        /// has to ask the category service, the navigation waits (is cancelled and started again
        /// once the answer allows it).
        /// </summary>
        private async void OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            var uri = e.Uri;
            // The network restriction is checked first and cancels every navigation, approved ones
            // included.
            if (_networkMonitorService.IsInRestrictedNetwork())
            {
                e.Cancel = true;
                _alertViewModel.DisplayAlert("BrowsingRestricted", _networkMonitorService.GetBrowsingRestrictedMessageKey(), AlertType.Warning);
                return;
            }

            bool allowed;
            var check = _urlFilteringService.IsUrlAllowedAsync(uri);
            // A navigation this handler restarted after an asynchronous approval passes once, and
            // then the mark is cleared. The comparison is exact, so another spelling of the same
            // address is checked again.
            if (uri == _approvedUrl)
            {
                _approvedUrl = null;
                allowed = true;
            }
            else if (check.IsCompleted)
            {
                allowed = check.Result;
            }
            else
            {
                // Cancel has to be set before the first await, because the web view reads the
                // event args once this handler returns at that await.
                e.Cancel = true;
                try
                {
                    if (await check)
                    {
                        _approvedUrl = uri;
                        // This restarted navigation comes back through the _approvedUrl branch
                        // above.
                        WebView.CoreWebView2.Navigate(uri);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // When the check fails, the navigation stays cancelled without an alert.
                    _traceLogger.Error($"{ClassName} {uri}: {ex.Message}");
                    return;
                }

                allowed = false;
            }

            if (!allowed)
            {
                e.Cancel = true;
                _alertViewModel.DisplayAlert("UrlBlockedTitle", "UrlBlockedMessage", AlertType.Warning);
                return;
            }

            // Only allowed navigations change the type, Url and visit start. A blocked one leaves
            // the tab on its previous address.
            TabCurrentType = TabType.WebView;
            Url = uri;
            _analyticsManager.OnVisitStartEvent(uri);
        }

        private async void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            var core = WebView.CoreWebView2;
            var url = core.Source;
            // A failed navigation only goes to analytics; Url, header, history and the stored tab
            // are unchanged.
            if (!e.IsSuccess)
            {
                _analyticsManager.OnWebErrorEvent(url, e.WebErrorStatus, e.HttpStatusCode);
                return;
            }

            ActualUrl = url;
            Url = url;
            TabProperties.Header = string.IsNullOrEmpty(core.DocumentTitle) ? url : core.DocumentTitle;
            LastUrlStatus = url.StartsWith(Uri.UriSchemeHttps + "://", StringComparison.OrdinalIgnoreCase) ? ConnectionInfoType.Secure : ConnectionInfoType.NotSecure;
            _analyticsManager.OnTimeToLoadEvent(url);
            try
            {
                // One try covers all three steps, so a failure in history skips both saving the
                // tab and the favicon, and is only logged.
                _historyService.AddHistory(url, core.DocumentTitle);
                SaveTab();
                await UpdateFavIconAsync(url, core.FaviconUri);
            }
            catch (Exception ex)
            {
                _traceLogger.Error($"{ClassName} {url}: {ex.Message}");
            }
        }

        private void OnNewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Links that open a window open a tab under this one instead.
            e.Handled = true;
            // The new window is suppressed even when nobody subscribes, and then nothing opens.
            EventAggregator.Instance.ChildTabRequested?.Invoke(this, e.Uri);
        }

        private async void OnDomContentLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            // Scripts are chosen by the current address. With none, nothing is loaded.
            var files = _scriptLoadingService.GetScriptFiles(WebView.CoreWebView2.Source);
            if (files.Count > 0)
            {
                await _scriptLoadingService.LoadURLScriptFromFilesAsync(files, new PageScriptCallback(this));
            }
        }

        private async Task UpdateFavIconAsync(string url, string faviconUri)
        {
            var cached = _imageCacheService.GetImage(url);
            // The icon is downloaded only when the cache has nothing for this page and the page
            // names a favicon. The cache is keyed by the page url, not the icon url.
            if (cached?.CachedImageData == null && !string.IsNullOrEmpty(faviconUri))
            {
                var favIcon = await _faviconDownloader.DownloadFaviconAsync(faviconUri);
                if (favIcon != null && favIcon.Length > 0)
                {
                    _imageCacheService.AddOrUpdateImage(url, favIcon);
                }
            }

            // The tab shows the icon address itself, not the cached data, or the default when the
            // page has none.
            FavIcon = string.IsNullOrEmpty(faviconUri) ? DefaultFavIcon : faviconUri;
        }

        private void SaveTab()
        {
            // A tab without a Name is never stored.
            if (string.IsNullOrEmpty(TabProperties?.Name))
            {
                return;
            }

            _tabManagementService.AddOrUpdateTab(new TabModel
            {
                TabName = TabProperties.Name,
                Title = TabProperties.Header?.ToString() ?? string.Empty,
                Url = Url ?? string.Empty,
                TabType = TabCurrentType.ToString(),
            });
        }

        /// <summary>
        /// Runs each loaded page script in the page, on the UI thread.
        /// </summary>
        private sealed class PageScriptCallback : IScriptLoadingCallback
        {
            private readonly TabItemViewModel tab;

            public PageScriptCallback(TabItemViewModel tab)
            {
                this.tab = tab;
            }

            public void OnSuccess(string content)
            {
                // The callback may come on another thread, and CoreWebView2 is used only on the UI
                // thread. Without a current Application the script is skipped.
                Application.Current?.Dispatcher.InvokeAsync(async () => await tab.WebView.CoreWebView2.ExecuteScriptAsync(content));
            }

            public void OnFailed()
            {
                tab._traceLogger.Error($"{ClassName} A page script could not be loaded.");
            }

            /// <summary>
            /// A cancelled load is ignored.
            /// </summary>
            public void OnCancelled()
            {
            }
        }
    }
}
