/*
 * Backs the advanced settings panel by loading stored user settings into bindable toggles and a
 * download folder. Each toggle is written back to the user settings service as soon as it changes.
 * The Hide properties decide which options are shown by combining per-option flags from user
 * settings with kiosk mode, which is read from the payload configuration. Choosing a new download
 * folder through a folder dialog persists it and passes it, with the current tab list, to the
 * download helper. LoadAdvancedSettingsCommand must run before the toggles reflect stored values,
 * since the fields start false and empty.
 */
using Microsoft.Web.WebView2.Core;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;
using System;
using System.Windows.Forms;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public class AdvanceSettingsViewModel : ViewModelBase
    {
        private readonly IUserSettingsService _userSettingsService;
        private readonly IDownloadHelperService _downloadHelperService;
        private readonly ITabBarViewModel _tabBarViewModel;
        private readonly ISurfPayloadService _surfPayloadService;

        private string _downloadLocation = string.Empty;
        private bool _urlSuggestions;
        private bool _restoreTabsOnStartup;
        private bool _openLinksInNewTab;
        private bool _openFileAutomaticallyAfterDownloading;
        public AdvanceSettingsViewModel( IUserSettingsService userSettingsService, IDownloadHelperService downloadHelperService, ITabBarViewModel tabBarViewModel, ISurfPayloadService surfPayloadService)
        {
            _userSettingsService = userSettingsService ?? throw new ArgumentNullException(nameof(userSettingsService));
            _downloadHelperService = downloadHelperService ?? throw new ArgumentNullException(nameof(downloadHelperService));
            _tabBarViewModel = tabBarViewModel ?? throw new ArgumentNullException(nameof(tabBarViewModel));
            _surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
        }

        public string DownloadLocation
        {
            get => _downloadLocation;
            set
            {
                // Null or empty values are ignored, so a missing stored location leaves the
                // previous value in place; an identical value raises no notification.
                if (!string.IsNullOrEmpty(value) && _downloadLocation != value)
                {
                    _downloadLocation = value;
                    OnPropertyChanged(nameof(DownloadLocation));
                }
            }
        }

        public ICommand OpenFolderBrowserDialogCommand => new RelayCommands(SelectDownloadLocation);

        /// <summary>
        /// Kiosk mode hides this option regardless of its own flag.
        /// </summary>
        public bool HideRestoreTabsOnStartup => _userSettingsService.HideRestoreTabsOnStartup() || KioskModeEnabled;

        public bool HideOpenLinksInNewTab => _userSettingsService.HideOpenLinksInNewTab() || KioskModeEnabled;

        public bool HideUrlSuggestions => _userSettingsService.HideUrlSuggestion() || KioskModeEnabled;

        /// <summary>
        /// Under kiosk mode the three toggles above are already hidden, so the whole section is
        /// hidden only when the download-location and auto-open options are hidden too. Example:
        /// with kiosk mode on and the download location not hidden, the section stays visible.
        /// </summary>
        public bool HideAdvancedSettings => _userSettingsService.HideAdvancedSettings() || (KioskModeEnabled && HideDownloadLocations && HideAutoOpenDownloadedFiles);

        public bool HideAutoOpenDownloadedFiles => _userSettingsService.HideAutoOpenDownloadedFiles();

        public ICommand LoadAdvancedSettingsCommand => new RelayCommands(LoadAdvancedSettings);

        public bool UrlSuggestions
        {
            get => _urlSuggestions;
            set
            {
                _urlSuggestions = value;
                OnPropertyChanged(nameof(UrlSuggestions));
                // Persisted as the bool's string form ("True" or "False") on every assignment,
                // including assignments made by LoadAdvancedSettings.
                _userSettingsService.SetUrlSuggestion(value.ToString());
            }
        }

        public bool RestoreTabsOnStartup
        {
            get => _restoreTabsOnStartup;
            set
            {
                _restoreTabsOnStartup = value;
                OnPropertyChanged(nameof(RestoreTabsOnStartup));
                _userSettingsService.SetRestoreTabsOnStartup(value.ToString());
            }
        }

        public bool OpenLinksInNewTab
        {
            get => _openLinksInNewTab;
            set
            {
                _openLinksInNewTab = value;
                OnPropertyChanged(nameof(OpenLinksInNewTab));
                _userSettingsService.SetOpenLinksInNewTab(value.ToString());
            }
        }

        public bool OpenFileAutomaticallyAfterDownloading
        {
            get => _openFileAutomaticallyAfterDownloading;
            set
            {
                _openFileAutomaticallyAfterDownloading = value;
                OnPropertyChanged(nameof(OpenFileAutomaticallyAfterDownloading));
                _userSettingsService.SetAutoOpenDownloadedFiles(value.ToString());
            }
        }

        public bool HideDownloadLocations => _userSettingsService.HideDownloadLocation();
        /// <summary>
        /// Any missing link in the payload configuration chain yields false.
        /// </summary>
        public bool KioskModeEnabled => _surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings?.EnableKioskMode == true;

        private void SelectDownloadLocation(object path)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            // Cancelling the dialog leaves the location and stored settings untouched.
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                DownloadLocation = folderBrowserDialog.SelectedPath;
                // These calls run even when the same folder is picked again, although the property
                // setter then raises no notification.
                _userSettingsService.SetDownloadLocation(DownloadLocation);
                _downloadHelperService.SetDownloadLocation(DownloadLocation, _tabBarViewModel.TabList);
            }
        }

        private void LoadAdvancedSettings(object obj)
        {
            // Each assignment goes through the property setters, so loading also writes the values
            // straight back through the set methods.
            DownloadLocation = _userSettingsService.GetDownloadLocation();
            UrlSuggestions = _userSettingsService.GetUrlSuggestion();
            RestoreTabsOnStartup = _userSettingsService.GetRestoreTabsOnStartup();
            OpenLinksInNewTab = _userSettingsService.GetOpenLinksInNewTab();
            OpenFileAutomaticallyAfterDownloading = _userSettingsService.GetAutoOpenDownloadedFiles();
        }
    }
}
