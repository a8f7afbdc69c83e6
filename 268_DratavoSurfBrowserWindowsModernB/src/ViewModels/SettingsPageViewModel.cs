using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// The view model for SettingsPage.xaml
    /// </summary>
    public class SettingsPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Instance variable that hold the user settings service.
        /// </summary>
        private readonly IUserSettingsService userSettingsService;

        /// <summary>
        /// Instance variable that hold the payload service.
        /// </summary>
        private readonly ISurfPayloadService surpPayloadService;

        /// <summary>
        /// The external viewmodel instance variable for accessibility functionality.
        /// </summary>
        private AccessibilityViewModel accessibilityViewModelInstance;

        /// <summary>
        /// The external viewmodel instance variable for advance settings functionality.
        /// </summary>
        private AdvanceSettingsViewModel advanceSettingsViewModelInstance;

        /// <summary>
        /// The window controls instance variable to manipulate the given methods.
        /// </summary>
        private IWindowControlsViewModel windowControlsViewModelInstance;

        /// <summary>
        ///  Show configuration prompt popup.
        /// </summary>
        private bool isShowConfigurationPrompt;

        /// <summary>
        /// The index number of current tabs for enable or disable the setting components.
        /// </summary>
        private int currentTabIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsPageViewModel"/>.
        /// </summary>
        /// <param name="accessibilityViewModelInstance"></param>
        /// <param name="advanceSettingsViewModelInstance"></param>
        /// <param name="userSettingsService"></param>
        /// <param name="surfPayloadService"></param>
        /// <param name="windowControlsViewModel"></param>
        public SettingsPageViewModel(AccessibilityViewModel accessibilityViewModelInstance,
            AdvanceSettingsViewModel advanceSettingsViewModelInstance,
            IUserSettingsService userSettingsService, ISurfPayloadService surfPayloadService,
            IWindowControlsViewModel windowControlsViewModel)
        {
            this.accessibilityViewModelInstance = accessibilityViewModelInstance ?? throw new ArgumentNullException(nameof(accessibilityViewModelInstance));
            this.advanceSettingsViewModelInstance = advanceSettingsViewModelInstance ?? throw new ArgumentNullException(nameof(advanceSettingsViewModelInstance));
            this.userSettingsService = userSettingsService ?? throw new ArgumentNullException(nameof(userSettingsService));
            this.surpPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
            this.windowControlsViewModelInstance = windowControlsViewModel ?? throw new ArgumentNullException(nameof(windowControlsViewModel));
            // The first tab whose section is visible is selected, in order: accessibility is 0,
            // advanced is 1 and reset is 2. If all three are hidden, the index falls to 3.
            if (!HideAccessibilitySettings)
            {
                // This reads HideAdvancedSettings through the property, so the advanced view model
                // field must already be assigned above.
                CurrentTabIndex = 0;
            }
            else if (!HideAdvancedSettings)
            {
                CurrentTabIndex = 1;
            }
            else if (!HideResetSettings)
            {
                CurrentTabIndex = 2;
            }
            else
            {
                CurrentTabIndex = 3;
            }
        }

        /// <summary>
        /// Gets the Application build version.
        /// </summary>
        public string ApplicationBuildVersion
        {
            get
            {
                string? buildVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString();
                // The assembly version can be null, and in that case this fixed text is shown
                // instead.
                return buildVersion ?? "No version found";
            }
        }

        /// <summary>
        /// Gets the status of the HideAccessibilitySettings.
        /// </summary>
        public bool HideAccessibilitySettings
        {
            // The section is hidden when the user setting asks for it or when the payload turns on
            // kiosk mode. If any link in the payload chain is null, the payload does not hide it.
            get { return userSettingsService.HideAccessibilitySettings() || surpPayloadService.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings?.EnableKioskMode == true; }
        }

        /// <summary>
        /// Gets the status of the HideAdvancedSettings.
        /// </summary>
        public bool HideAdvancedSettings
        {
            get { return AdvanceSettingsViewModelInstance.HideAdvancedSettings; }
        }

        /// <summary>
        /// Gets the reset setting menu visibility.
        /// </summary>
        public bool HideResetSettings
        {
            get { return userSettingsService.HideResetSettings(); }
        }

        /// <summary>
        /// Gets the Copyright Text.
        /// </summary>
        public string CopyrightText
        {
            get
            {
                // The year comes from the local clock each time the property is read.
                return $"© {DateTime.Now.Year} DRATAVO Inc. All Rights Reserved.";
            }
        }

        /// <summary>
        /// Gets or sets the AccessibilityViewModelInstance value.
        /// </summary>
        public AccessibilityViewModel AccessibilityViewModelInstance
        {
            get { return accessibilityViewModelInstance; }
            set
            {
                accessibilityViewModelInstance = value;
                OnPropertyChanged("AccessibilityViewModelInstance");
            }
        }

        /// <summary>
        /// Gets or sets the status of the Reset Settings Popup.
        /// </summary>
        public bool IsResetSettingsPopupVisible
        {
            get { return isShowConfigurationPrompt; }
            set
            {
                isShowConfigurationPrompt = value;
                OnPropertyChanged("IsResetSettingsPopupVisible");
            }
        }

        /// <summary>
        /// Gets or sets the current tab index of SettingsPopup.
        /// </summary>
        public int CurrentTabIndex
        {
            get { return currentTabIndex; }
            set
            {
                currentTabIndex = value;
                OnPropertyChanged("CurrentTabIndex");
            }
        }

        /// <summary>
        /// Gets the Reset Setting pop-up button command.
        /// </summary>
        public ICommand OpenResetSettingPopupCommand
        {
            get
            {
                return new RelayCommands((parameter) => OpenResetSettingPopup(parameter), null);
            }
        }

        /// <summary>
        /// Gets the Reset Setting pop-up close button command.
        /// </summary>
        public ICommand CloseResetSettingPopupCommand
        {
            get
            {
                return new RelayCommands((parameter) => CloseResetSettingPopup(parameter), null);
            }
        }

        /// <summary>
        /// Gets the Reset Changes button command.
        /// </summary>
        public ICommand ResetSettingsCommand
        {
            get
            {
                return new RelayCommands((parameter) => ResetSettings(parameter), null);
            }
        }

        /// <summary>
        /// Gets or sets the AdvanceSettingsViewModelInstance value.
        /// </summary>
        public AdvanceSettingsViewModel AdvanceSettingsViewModelInstance
        {
            get { return advanceSettingsViewModelInstance; }
            set
            {
                advanceSettingsViewModelInstance = value;
                OnPropertyChanged("AdvanceSettingsViewModelInstance");
            }
        }

        /// <summary>
        /// Gets or sets the WindowControlsViewModelInstance value.
        /// </summary>
        public IWindowControlsViewModel WindowControlsViewModelInstance
        {
            get { return windowControlsViewModelInstance; }
            set
            {
                windowControlsViewModelInstance = value;
                OnPropertyChanged("WindowControlsViewModelInstance");
            }
        }

        /// <summary>
        /// This method trigger to set Reset Setting pop-up visiblity to true.
        /// </summary>
        /// <param name="parameter">The value of the parameter.</param>
        private void OpenResetSettingPopup(object parameter)
        {
            IsResetSettingsPopupVisible = true;
        }

        /// <summary>
        ///  This method trigger to set Reset Setting pop-up visiblity to false.
        /// </summary>
        /// <param name="parameter">The value of the parameter.</param>
        private void CloseResetSettingPopup(object parameter)
        {
            IsResetSettingsPopupVisible = false;
        }

        /// <summary>
        /// This method trigger to reset user settings.
        /// </summary>
        /// <param name="parameter">The value of the parameter.</param>
        private void ResetSettings(object parameter)
        {
            // The popup is closed before the reset runs, so it does not stay open during the work.
            IsResetSettingsPopupVisible = false;
            userSettingsService.ResetUserSettings();
            // After the reset, the advanced settings view model is reloaded from the service so
            // the visible values match what was stored.
            AdvanceSettingsViewModelInstance.DownloadLocation = userSettingsService.GetDownloadLocation();
            AdvanceSettingsViewModelInstance.RestoreTabsOnStartup = userSettingsService.GetRestoreTabsOnStartup();
            AdvanceSettingsViewModelInstance.OpenLinksInNewTab = userSettingsService.GetOpenLinksInNewTab();
            AdvanceSettingsViewModelInstance.UrlSuggestions = userSettingsService.GetUrlSuggestion();

            var element = parameter as FrameworkElement;
            if (element != null)
            {
                var window = Window.GetWindow(element);
                if (window != null)
                {
                    // Full screen counts as on when either the user setting or the payload kiosk
                    // flag is set.
                    bool isKioskModeEnabled = userSettingsService.GetFullScreenMode() || surpPayloadService?.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings?.EnableKioskMode == true;
                    // IsMax is cleared before DoMaximize, which appears to make DoMaximize apply
                    // its maximize step again.
                    WindowStateManager.IsMax = false;
                    WindowStateManager.DoMaximize(window);
                    WindowStateManager.IsFullScreenEnabled = isKioskModeEnabled;
                    // When the kiosk or full-screen state is on, IsMaximized is set to false.
                    WindowControlsViewModelInstance.IsMaximized = !isKioskModeEnabled;
                }
            }
        }
    }
}
