/*
 * Backs the browser's app menu: it shows or hides the menu, runs its commands and works out which
 * options are visible. Navigation commands ask the navigation controller for a page and then close
 * the menu through CloseAppMenu(TabType), which can retag the current tab, raises
 * CloseSuggestionPopupEventHandler and hides the menu. LoadAppMenu reads the payload config to set
 * the kiosk, print and logout visibility, and it stores isKioskModeTabsEnabled for
 * UpdateCurrentTabType to read later. Print visibility uses IsWebpageOnlyOptionVisible, which is
 * recomputed only when IsAppMenuVisible is set, so the menu should be shown before LoadAppMenu
 * runs. Logout opens a confirmation dialog and reacts to its OK or close event.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public class AppMenuViewModel : ViewModelBase
    {
        private readonly INavigationController _navigationController;
        private readonly ISurfPayloadService _surfPayloadService;
        private readonly ITabBarViewModel _tabBarViewModel;
        private readonly IConfirmationDialogViewModel _confirmationDialogViewModel;
        private readonly IKeyValueService _keyValueService;
        private readonly IAlertViewModel _alertViewModel;
        private readonly INetworkMonitorService _networkMonitorService;
        private readonly ISurfPayloadHelperService _payloadHelperService;

        // Localization Keys
        private const string LogoutPopupHeaderKey = "LogoutPopupHeader";
        private const string LogoutPopupMessageKey = "LogoutPopupMessage";
        private const string OkCapsTextKey = "OkCapsText";

        // Color Keys
        private const string WarningRedColorKey = "WarningRedColor";

        private bool isAppMenuVisible;
        private bool isAppMenuJustClosed;
        private bool kioskModeEnabled;
        /// <summary>
        /// Starts true, so UpdateCurrentTabType changes nothing until LoadAppMenu has found kiosk
        /// mode on with multiple tabs disallowed.
        /// </summary>
        private bool isKioskModeTabsEnabled = true;
        private bool isWebpageOnlyOptionVisible;
        /// <summary>
        /// Shown by default until LoadAppMenu recomputes it from the current tab and the
        /// DisablePrint setting.
        /// </summary>
        private bool isPrintOptionVisible = true;
        private bool logutOptionVisible;

        public AppMenuViewModel(
            INavigationController navigationController,
            ISurfPayloadService surfPayloadService,
            ITabBarViewModel tabBarViewModel,
            IConfirmationDialogViewModel confirmationDialogViewModel,
            IKeyValueService keyValueService,
            IAlertViewModel alertViewModel,
            INetworkMonitorService networkMonitorService,
            ISurfPayloadHelperService payloadHelperService)
        {
            _navigationController = navigationController ?? throw new ArgumentNullException(nameof(navigationController));
            _surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
            _tabBarViewModel = tabBarViewModel ?? throw new ArgumentNullException(nameof(tabBarViewModel));
            _confirmationDialogViewModel = confirmationDialogViewModel ?? throw new ArgumentNullException(nameof(confirmationDialogViewModel));
            _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
            _alertViewModel = alertViewModel ?? throw new ArgumentNullException(nameof(alertViewModel));
            _networkMonitorService = networkMonitorService ?? throw new ArgumentNullException(nameof(networkMonitorService));
            _payloadHelperService = payloadHelperService ?? throw new ArgumentNullException(nameof(payloadHelperService));
        }

        #region Public Properites

        /// <summary>
        /// Hides the menu before publishing the create-tab event; unlike the page commands it
        /// neither retags the tab nor raises CloseSuggestionPopupEventHandler.
        /// </summary>
        public ICommand CreateNewTabCommand => new RelayCommands(_ =>
        {
            CloseAppMenu();

            //Raise CreateNewTabCommand event
            var args = new CreateTabEventArgs();
            EventAggregator.Instance.PublishCreateNewTabCommand(this, args);
        });

        public ICommand OpenAllBookMarkCommand => new RelayCommands(paramater =>
        {
            //navigate to the bookmark list
            _navigationController.NavigateBookmarkPage(paramater);

            CloseAppMenu(TabType.BookmarkPage);
        });


        /// <summary>
        /// Leaves IsAppMenuJustClosed true for about 300 ms after hiding, then clears it; the async
        /// lambda returns at the await, so the flag resets later on the captured context.
        /// </summary>
        public ICommand CloseAppMenuCommand => new RelayCommands(async _ =>
        {
            CloseAppMenu();

            IsAppMenuJustClosed = true;
            await Task.Delay(300);
            IsAppMenuJustClosed = false;
        });

        public ICommand OpenHistoryPageCommand => new RelayCommands(paramater =>
        {
            //navigate to the history page 
            _navigationController.NavigateHistoryPage(paramater);

            CloseAppMenu(TabType.HistoryPage);
        });

        public ICommand OpenSettingsPageCommand => new RelayCommands(paramater =>
        {
            _navigationController.NavigateSettingsPage(paramater);

            CloseAppMenu(TabType.SettingsPage);
        });

        /// <summary>
        /// Publishes find-in-page first and only then hides the menu, with no tab retagging.
        /// </summary>
        public ICommand OpenFindInPageCommand => new RelayCommands(_ =>
        {
            EventAggregator.Instance.PublishFindInPageCommand();
            CloseAppMenu();
        });

        public ICommand OpenAllDownloadsCommand => new RelayCommands(paramater =>
        {
            _navigationController.NavigateToDownloadsPage(paramater);

            CloseAppMenu(TabType.DownloadPage);
        });

        /// <summary>
        /// Raised whenever the menu closes for a page navigation and when logout is requested.
        /// </summary>
        public EventHandler CloseSuggestionPopupEventHandler { get; set; }

        public ICommand LoadAppMenuCommand => new RelayCommands(LoadAppMenu);

        public ICommand PrintCommand => new RelayCommands(BrowserPrint);

        public ICommand LogutRequestedCommand => new RelayCommands(LogoutRequested);

        public bool KioskModeEnabled
        {
            get => kioskModeEnabled;
            set
            {
                kioskModeEnabled = value;
                OnPropertyChanged(nameof(KioskModeEnabled));
            }
        }

        public bool IsAppMenuVisible
        {
            get => isAppMenuVisible;
            set
            {
                isAppMenuVisible = value;
                // Runs on every set, including hiding; with no current tab the comparison is
                // false, so the webpage-only options are hidden.
                IsWebpageOnlyOptionVisible = _tabBarViewModel.CurrentTabItem?.TabCurrentType == TabType.WebView;
                OnPropertyChanged(nameof(IsAppMenuVisible));
            }
        }

        public bool IsAppMenuJustClosed
        {
            get => isAppMenuJustClosed;
            set
            {
                isAppMenuJustClosed = value;
                OnPropertyChanged(nameof(IsAppMenuJustClosed));
            }
        }

        public bool IsWebpageOnlyOptionVisible
        {
            get => isWebpageOnlyOptionVisible;
            set
            {
                isWebpageOnlyOptionVisible = value;
                OnPropertyChanged(nameof(IsWebpageOnlyOptionVisible));
            }
        }

        public bool IsPrintOptionVisible
        {
            get => isPrintOptionVisible;
            set
            {
                isPrintOptionVisible = value;
                OnPropertyChanged(nameof(IsPrintOptionVisible));
            }
        }

        public bool IsLogoutOptionVisible
        {
            get => logutOptionVisible;
            set
            {
                logutOptionVisible = value;
                OnPropertyChanged(nameof(IsLogoutOptionVisible));
            }
        }

        #endregion

        #region Private Methods

        private void CloseAppMenu()
        {
            IsAppMenuVisible = false;
        }

        private void LoadAppMenu(object _)
        {
            var surfPayloadConfig = _surfPayloadService.GetPayloadConfig();
            // Any null along the config chain leaves kiosk mode off.
            KioskModeEnabled = surfPayloadConfig?.CvPayloadList?.CvPayload?.ApplicationSettings?.EnableKioskMode ?? false;
            // Example: kiosk off gives true; kiosk on with AllowMultipleTabs missing gives true;
            // kiosk on with AllowMultipleTabs false gives false, which is the only case that lets
            // UpdateCurrentTabType retag tabs.
            isKioskModeTabsEnabled = !KioskModeEnabled || (KioskModeEnabled && (surfPayloadConfig?.CvPayloadList?.KioskModeSettings?.AllowMultipleTabs ?? true));
            var disablePrintPayloadValue = surfPayloadConfig?.CvPayloadList?.CvPayload?.ApplicationSettings?.DisablePrint ?? false;
            // Print shows only when the current tab was a web view at the last IsAppMenuVisible
            // set and DisablePrint is not true.
            IsPrintOptionVisible = IsWebpageOnlyOptionVisible && !disablePrintPayloadValue;
            IsLogoutOptionVisible = _payloadHelperService.IsLoginEnabled();
        }

        private void UpdateCurrentTabType(TabType tabType)
        {
            // Only in single-tab kiosk mode does the current tab take on the type of the page just
            // navigated to; the third element of the tuple from TabHelper becomes the tab title,
            // and then the favicon and header are refreshed.
            if (_tabBarViewModel.CurrentTabItem != null && !isKioskModeTabsEnabled)
            {
                var newTabTitle = TabHelper.GetTabInfoByType(tabType).Item3;
                _tabBarViewModel.CurrentTabItem.UpdateTabCurrentType(tabType, newTabTitle);

                _tabBarViewModel.CurrentTabItem.SetTabFaviconAndHeader();
            }
        }

        /// <summary>
        /// Order is retag, then close the suggestion popup, then hide the menu, so the tab header
        /// is already updated when the menu disappears.
        /// </summary>
        private void CloseAppMenu(TabType tabType)
        {
            UpdateCurrentTabType(tabType);

            // Raise CloseSuggestionPopup event
            EventRaiser.Raise(CloseSuggestionPopupEventHandler, this);

            CloseAppMenu();
        }

        /// <summary>
        /// Focuses the current tab's web view and sends Ctrl+P as a keystroke, so printing runs
        /// through the focused web view's own shortcut; SendWait blocks until the keys are
        /// processed. With no current tab nothing happens and the menu stays open.
        /// </summary>
        private void BrowserPrint(object _)
        {
            if (_tabBarViewModel.CurrentTabItem != null)
            {
                _tabBarViewModel.CurrentTabItem.WebView.Focus();
                SendKeys.SendWait("^p");
                IsAppMenuVisible = false;
            }
        }

        private void LogoutRequested(object _)
        {
            CloseAppMenu();

            // FindResource throws if the key is missing, and the cast requires the resource to be
            // a SolidColorBrush.
            var primaryColor = (SolidColorBrush)System.Windows.Application.Current.FindResource(WarningRedColorKey);
            _confirmationDialogViewModel.OpenConfirmationDialog(GetLocalizedString(LogoutPopupHeaderKey),
                GetLocalizedString(LogoutPopupMessageKey),
                "/Assets/LogoutIcon.png",
                GetLocalizedString(OkCapsTextKey),
                primaryColor);
            // Raise CloseSuggestionPopup event
            EventRaiser.Raise(CloseSuggestionPopupEventHandler, this);

            // Subscribed after the dialog is open; each handler detaches both, so whichever of OK
            // or close fires first ends the subscription.
            _confirmationDialogViewModel.OkRequested += OnOkRequested;
            _confirmationDialogViewModel.CloseRequested += OnCloseRequestedForEnhancements;
        }

        private void OnCloseRequestedForEnhancements(object sender, EventArgs e)
        {
            _confirmationDialogViewModel.OkRequested -= OnOkRequested;
            _confirmationDialogViewModel.CloseRequested -= OnCloseRequestedForEnhancements;
        }

        /// <summary>
        /// Detaches both handlers before checking the network, so after an offline toast the user
        /// has to request logout again to get a new dialog.
        /// </summary>
        private void OnOkRequested(object sender, EventArgs e)
        {
            _confirmationDialogViewModel.OkRequested -= OnOkRequested;
            _confirmationDialogViewModel.CloseRequested -= OnCloseRequestedForEnhancements;

            if (_networkMonitorService.IsInternetAvailable() == false)
            {
                _alertViewModel.DisplayAlert(string.Empty, "LoginNetworkError", AlertType.Toast);
                return;
            }

            // Stores the flag as the string "True" and then switches the app to the login screen.
            _keyValueService.SetValue("IsLogoutInProgress", bool.TrueString);
            EventAggregator.Instance.UpdatedScreenCommand(ScreenType.LoginScreen);
        }

        #endregion
    }
}
