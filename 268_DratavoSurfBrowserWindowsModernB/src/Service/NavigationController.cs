using System;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    /// <summary>
    /// Provides navigation-related helper operations for retrieving tab metadata and navigating between internal app pages.
    /// This class acts as a bridge between navigation service, view models, and application routing logic.
    /// </summary>
    internal sealed class NavigationController : INavigationController
    {
        /// <summary>
        /// Navigation service responsible for internal page navigation.
        /// </summary>
        private readonly INavigationService _navigationService;

        /// <summary>
        /// ViewModel for the history page.
        /// </summary>
        private readonly IHistoryPageViewModel _historyPageViewModel;

        /// <summary>
        /// ViewModel for the settings page.
        /// </summary>
        private readonly SettingsPageViewModel _settingsPageViewModel;

        /// <summary>
        /// ViewModel for the downloads page.
        /// </summary>
        private readonly DownloadPageViewModel _downloadPageViewModel;

        /// <summary>
        /// Service responsible for retrieving SURF payload configuration.
        /// </summary>
        private readonly ISurfPayloadService _surfPayloadService;

        /// <summary>
        /// ViewModel for the bookmark page.
        /// </summary>
        private readonly BookMarkPageViewModel _bookMarkPageViewModel;

        /// <summary>
        /// ViewModel for the home screen.
        /// </summary>
        private readonly HomeScreenViewModel _homeScreenViewModel;

        /// <summary>
        /// ViewModel for the WebView.
        /// </summary>
        private readonly WebViewModel _webViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationController"/> class.
        /// </summary>
        /// <param name="navigationService">The navigation service used to navigate between pages.</param>
        /// <param name="historyPageViewModel">ViewModel for the history page.</param>
        /// <param name="settingsPageViewModel">ViewModel for the settings page.</param>
        /// <param name="downloadPageViewModel">ViewModel for the downloads page.</param>
        /// <param name="sufPayloadService">Service to retrieve configuration payload.</param>
        /// <param name="homeScreenViewModel">ViewModel for the home screen.</param>
        /// <param name="webViewModel">ViewModel for the WebView.</param>
        /// <param name="bookMarkPageViewModel">ViewModel for the bookmark page.</param>
        public NavigationController(
            INavigationService navigationService,
            IHistoryPageViewModel historyPageViewModel,
            SettingsPageViewModel settingsPageViewModel,
            DownloadPageViewModel downloadPageViewModel,
            ISurfPayloadService sufPayloadService,
            HomeScreenViewModel homeScreenViewModel,
            WebViewModel webViewModel,
            BookMarkPageViewModel bookMarkPageViewModel)
        {
            // Every dependency is required. A null argument fails here at construction rather than
            // later on first navigation.
            _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            _historyPageViewModel = historyPageViewModel ?? throw new ArgumentNullException(nameof(historyPageViewModel));
            _settingsPageViewModel = settingsPageViewModel ?? throw new ArgumentNullException(nameof(settingsPageViewModel));
            _downloadPageViewModel = downloadPageViewModel ?? throw new ArgumentNullException(nameof(downloadPageViewModel));
            _homeScreenViewModel = homeScreenViewModel ?? throw new ArgumentNullException(nameof(homeScreenViewModel));
            _surfPayloadService = sufPayloadService ?? throw new ArgumentNullException(nameof(sufPayloadService));
            _webViewModel = webViewModel ?? throw new ArgumentNullException(nameof(webViewModel));
            _bookMarkPageViewModel = bookMarkPageViewModel ?? throw new ArgumentNullException(nameof(bookMarkPageViewModel));
        }

        /// <summary>
        /// Retrieves tab metadata based on the provided internal page URL.
        /// </summary>
        /// <param name="pageUrl">The internal application URL used to identify tab page.</param>
        /// <returns>A tuple containing the tab title, icon path, and associated tab type.</returns>
        public (string PageName, string PageIcon, string TabType) GetTabInfoByPageUrl(string pageUrl)
        {
            // Null, empty and whitespace-only URLs are rejected. Any other unknown URL falls
            // through to the default case instead of throwing.
            if (string.IsNullOrWhiteSpace(pageUrl))
            {
                throw new ArgumentException(nameof(pageUrl));
            }

            switch (pageUrl)
            {
                case "surf://bookmarks":
                    // Title, icon and address here must stay in step with GetTabInfoByType. Each
                    // method is the reverse lookup of the other for these four pages.
                    return ("Bookmarks", "/Assets/BookmarksPageFavicon_v2026.png", TabType.BookmarkPage.ToString());
                case "surf://history":
                    return ("History", "/Assets/HistoryPageFavicon_v2026.png", TabType.HistoryPage.ToString());
                case "surf://settings":
                    return ("Settings", "/Assets/SettingsPageFavIcon_v2026.png", TabType.SettingsPage.ToString());
                case "surf://downloads":
                    return ("Downloads", "/Assets/DownloadsPageFavicon_v2026.png", TabType.DownloadPage.ToString());
                default:
                    // An unrecognised URL returns three empty strings rather than null. Callers
                    // test for string.Empty to detect "not an internal page".
                    return (string.Empty, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Retrieves tab metadata based on the provided tab page type.
        /// </summary>
        /// <param name="pageType">The type of tab or page (e.g., BookmarkPage, HistoryPage).</param>
        /// <returns>A tuple containing the tab title, icon path, and URL associated with the page type.</returns>
        public (string PageName, string PageIcon, string PageUrl) GetTabInfoByType(string pageType)
        {
            // As with the URL lookup, blank input throws, while an unknown but non-blank type gets
            // the empty tuple.
            if (string.IsNullOrWhiteSpace(pageType))
            {
                throw new ArgumentException(nameof(pageType));
            }

            // The cases use nameof, so the expected strings are the TabType member names, matching
            // what TabType.X.ToString() yields in GetTabInfoByPageUrl.
            switch (pageType)
            {
                case nameof(TabType.BookmarkPage):
                    return ("Bookmarks", "/Assets/BookmarksPageFavicon_v2026.png", "surf://bookmarks");
                case nameof(TabType.HistoryPage):
                    return ("History", "/Assets/HistoryPageFavicon_v2026.png", "surf://history");
                case nameof(TabType.SettingsPage):
                    return ("Settings", "/Assets/SettingsPageFavIcon_v2026.png", "surf://settings");
                case nameof(TabType.DownloadPage):
                    return ("Downloads", "/Assets/DownloadsPageFavicon_v2026.png", "surf://downloads");
                case nameof(TabType.HomePage):
                    // The home page has a title and icon but an empty address. Unlike the other
                    // pages, it cannot be reached through GetTabInfoByPageUrl or
                    // NavigatePageByUrl.
                    return ("New Tab", "/Assets/DefaultTabIcon_v2026.png", string.Empty);
                default:
                    // WebView and any other type fall through to three empty strings.
                    return (string.Empty, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Navigates to the bookmark page, requesting a new tab for it when the tab settings allow it.
        /// </summary>
        /// <param name="parameter">The sender object - can be TabItemViewModel (bookmark reload) or TextBox (address bar navigation)</param>
        public void NavigateBookmarkPage(object parameter)
        {
            // The payload configuration is read once, so both checks below use the same answer
            // even if the configuration changes during the call.
            bool isKioskMode = IsKioskMode();

            // When IsKioskMode returns true, a create-tab event is published for this page type.
            // The sender is passed through so the subscriber can tell a tab reload from an
            // address-bar request.
            if (isKioskMode)
            {
                EventAggregator.Instance.PublishCreateNewTabCommand(parameter, new CreateTabEventArgs(TabType.BookmarkPage));
            }

            // The page is shown in the current view either when no tab was requested, or when a
            // tab was requested and new tabs are not opened in the background. With a background
            // tab, the current view is left unchanged.
            if (!isKioskMode || IsTabOpenInNormalMode())
            {
                // The shared bookmark view model instance is always used here, never a
                // caller-supplied one.
                _navigationService.NavigateTo<BookMarkPageViewModel>(_bookMarkPageViewModel);
            }
        }

        /// <summary>
        /// Navigates to the history page, requesting a new tab for it when the tab settings allow it.
        /// </summary>
        /// <param name="parameter">The sender object -can be TabItemViewModel (history reload) or TextBox (address bar navigation)</param>
        public void NavigateHistoryPage(object parameter)
        {
            // Same two-step rule as the bookmark page: optionally request a tab, then navigate in
            // place unless that tab opens in the background.
            bool isKioskMode = IsKioskMode();

            if (isKioskMode)
            {
                EventAggregator.Instance.PublishCreateNewTabCommand(parameter, new CreateTabEventArgs(TabType.HistoryPage));
            }

            if (!isKioskMode || IsTabOpenInNormalMode())
            {
                // The history page is registered and resolved by its interface type, unlike the
                // other pages, which use concrete view model types.
                _navigationService.NavigateTo<IHistoryPageViewModel>(_historyPageViewModel);
            }
        }

        /// <summary>
        /// Navigates to the settings page, requesting a new tab for it when the tab settings allow it.
        /// </summary>
        /// <param name="parameter">The sender object - can be TabItemViewModel (settings reload) or TextBox (address bar navigation)</param>
        public void NavigateSettingsPage(object parameter)
        {
            // Same two-step rule as the bookmark page, applied to the settings page.
            bool isKioskMode = IsKioskMode();

            if (isKioskMode)
            {
                EventAggregator.Instance.PublishCreateNewTabCommand(parameter, new CreateTabEventArgs(TabType.SettingsPage));
            }

            if (!isKioskMode || IsTabOpenInNormalMode())
            {
                _navigationService.NavigateTo<SettingsPageViewModel>(_settingsPageViewModel);
            }
        }

        /// <summary>
        /// Navigates to the corresponding page based on the given URL. 
        /// Uses the current ViewModel if provided; otherwise, it falls back to the default ViewModel for that URL.
        /// </summary>
        /// <param name="url">The target URL to navigate to.</param>
        /// <param name="currentViewModelBase">The current ViewModel to use for navigation; can be null to use the default ViewModel.</param>
        public void NavigatePageByUrl(string url, IViewModelBase currentViewModelBase)
        {
            // Blank URLs throw. A non-blank URL that matches no case is silently ignored, and
            // nothing navigates.
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentException(nameof(url));
            }

            switch (url)
            {
                case "surf://bookmarks":
                    // A caller-supplied view model is used in preference to the shared one. This
                    // lets a tab restore its own page instance.
                    currentViewModelBase ??= _bookMarkPageViewModel;
                    _navigationService.NavigateTo<BookMarkPageViewModel>(currentViewModelBase);
                    break;
                case "surf://history":
                    currentViewModelBase ??= _historyPageViewModel;
                    // The type argument picks the view mapping, while the instance becomes the
                    // current view model. A supplied instance of a different type still gets the
                    // history view.
                    _navigationService.NavigateTo<IHistoryPageViewModel>(currentViewModelBase);
                    break;
                case "surf://settings":
                    currentViewModelBase ??= _settingsPageViewModel;
                    _navigationService.NavigateTo<SettingsPageViewModel>(currentViewModelBase);
                    break;
                case "surf://downloads":
                    currentViewModelBase ??= _downloadPageViewModel;
                    _navigationService.NavigateTo<DownloadPageViewModel>(currentViewModelBase);
                    break;
            }
        }

        /// <summary>
        /// Navigates to the appropriate page based on the specified tab page type.
        /// Uses the current view model if provided; otherwise, it falls back to the default ViewModel for that page type.
        /// </summary>
        /// <param name="pageType">The type of tab or page to navigate to (e.g., BookmarkPage, HistoryPage).</param>
        /// <param name="currentViewModelBase">The current ViewModel to use for navigation; can be null to use the default ViewModel.</param>
        public void NavigatePageByPageType(TabType pageType, IViewModelBase currentViewModelBase)
        {
            // Only the six listed page types navigate. Any other TabType value does nothing and
            // throws nothing.
            switch (pageType)
            {
                case TabType.BookmarkPage:
                    {
                        currentViewModelBase ??= _bookMarkPageViewModel;
                        _navigationService.NavigateTo<BookMarkPageViewModel>(currentViewModelBase);
                        break;
                    }
                case TabType.HistoryPage:
                    {
                        currentViewModelBase ??= _historyPageViewModel;
                        _navigationService.NavigateTo<IHistoryPageViewModel>(currentViewModelBase);
                        break;
                    }
                case TabType.SettingsPage:
                    {
                        currentViewModelBase ??= _settingsPageViewModel;
                        _navigationService.NavigateTo<SettingsPageViewModel>(currentViewModelBase);
                        break;
                    }
                case TabType.DownloadPage:
                    {
                        currentViewModelBase ??= _downloadPageViewModel;
                        _navigationService.NavigateTo<DownloadPageViewModel>(currentViewModelBase);
                        break;
                    }
                case TabType.HomePage:
                    {
                        // The home and web view pages are reachable only through this method, not
                        // by URL.
                        currentViewModelBase ??= _homeScreenViewModel;
                        _navigationService.NavigateTo<HomeScreenViewModel>(currentViewModelBase);
                        break;
                    }
                case TabType.WebView:
                    {
                        currentViewModelBase ??= _webViewModel;
                        _navigationService.NavigateTo<WebViewModel>(currentViewModelBase);
                        break;
                    }
            }
        }

        /// <summary>
        /// Navigates to the downloads page using the existing DownloadPageViewModel.
        /// </summary>
        /// <param name="parameter">The sender object - can be TabItemViewModel (download reload) or TextBox (address bar navigation)</param>
        public void NavigateToDownloadsPage(object parameter)
        {
            // Same two-step rule as the other pages, applied to the downloads page.
            bool isKioskMode = IsKioskMode();

            if (isKioskMode)
            {
                EventAggregator.Instance.PublishCreateNewTabCommand(parameter, new CreateTabEventArgs(TabType.DownloadPage));
            }

            if (!isKioskMode || IsTabOpenInNormalMode())
            {
                _navigationService.NavigateTo<DownloadPageViewModel>(_downloadPageViewModel);
            }
        }

        /// <summary>
        /// The result is true when kiosk mode is disabled or missing from the payload. When kiosk
        /// mode is enabled, it returns AllowMultipleTabs, which defaults to true if that setting is
        /// absent. So it is false only for kiosk mode enabled with multiple tabs explicitly
        /// disallowed.
        /// </summary>
        private bool IsKioskMode()
        {
            var config = _surfPayloadService.GetPayloadConfig();
            // Each missing level of the payload chain counts as "kiosk mode off", so a null
            // configuration yields true.
            return !(config?.CvPayloadList?.CvPayload?.ApplicationSettings?.EnableKioskMode ?? false)
                || (config?.CvPayloadList?.KioskModeSettings?.AllowMultipleTabs ?? true);
        }

        /// <summary>
        /// The result is true when OpenNewTabInBackground is false or missing, and false only when
        /// it is explicitly true.
        /// </summary>
        private bool IsTabOpenInNormalMode()
        {
            // The negation applies to the nullable bool before the ?? operator. A null setting
            // therefore reaches the fallback and becomes true.
            return !(_surfPayloadService.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings?
                .OpenNewTabInBackground) ?? true;
        }
    }
}
