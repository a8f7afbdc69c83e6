/*
 * Turns payload-supplied policy into user settings stored through the settings service. The Hide
 * and Default methods read agent application settings from a payload config fetched anew on each
 * call. When any link is missing they fall back to false, to 100 for text scaling, or to the
 * profile Downloads folder. Each Set method hands SetSettings the key name, a value, the payload
 * default and a save flag that is the inverse of the matching Hide flag. SetUserSettings and
 * ResetUserSettings walk every UserSettingsKey name. A name with no case in their switches, or in
 * IsSettingsUpdated, throws InvalidEnumArgumentException.
 */
using System;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Database;
using System.ComponentModel;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    internal sealed class UserSettingsService : IUserSettingsService
    {
        /// <summary>
        /// Fallback used both when the payload gives no default text scale and when the stored
        /// value won't parse as an int.
        /// </summary>
        private const int defaultTextScale = 100;
        private readonly ISurfPayloadService surfPayloadService;
        private readonly ISettingsService settingsService;

        public UserSettingsService(ISurfPayloadService surfPayloadService, ISettingsService settingsService)
        {
            this.surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
            this.settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        }

        public bool HideTextScaling()
        {
            // Every Hide and Default method below follows this chain: any null link, a missing
            // payload config included, gives the fallback, so with no payload nothing is hidden
            // and boolean defaults are false.
            return (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.HideTextScaling ?? false);
        }

        public bool HideFullScreenMode()
        {
            return (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.HideFullScreenMode ?? false);
        }

        public bool HideRestoreTabsOnStartup()
        {
            return (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.HideRestoreTabsOnStartup ?? false);
        }

        public bool HideOpenLinksInNewTab()
        {
            return (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.HideOpenLinksInNewTab ?? false);
        }

        public bool HideUrlSuggestion()
        {
            return (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.HideUrlSuggestions ?? false);
        }

        public bool HideDownloadLocation()
        {
            return (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.HideDownloadLocation ?? false);
        }

        public bool HideResetSettings()
        {
            return (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.HideResetSettings??false);
        }

        public int DefaultTextScaling()
        {
            // With no payload default this returns 100; a payload value such as 125 is returned as
            // it is, with no range check.
            return (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.DefaultTextScaling ?? defaultTextScale);
        }

        public bool DefaultFullScreenMode()
        {
            return (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.DefaultFullScreenMode ?? false);
        }

        public bool DefaultRestoreTabsOnStartup()
        {
            return (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.DefaultRestoreTabsOnStartup ?? false);
        }

        public bool DefaultOpenLinksInNewTab()
        {
            return (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.DefaultOpenLinksInNewTab ?? false);
        }

        public bool DefaultUrlSuggestions()
        {
            return (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.DefaultUrlSuggestions ?? false);
        }

        public string DefaultDownloadLocation()
        {
            // Read from DownloadLocationSettings, a different branch from the
            // AgentApplicationSettings used by the other defaults.
            string downloadLocation = surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.DownloadLocationSettings?.DownloadLocation;
            // Empty counts as missing just like null; either gives the user profile folder
            // combined with "Downloads".
            if (string.IsNullOrEmpty(downloadLocation))
            {
                downloadLocation = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            }
            return downloadLocation;
        }

        public void SetTextScaling(string value)
        {
            // This local shadows the constant and holds the payload default, sent as text, e.g.
            // "100".
            var defaultTextScale = DefaultTextScaling();
            // The save flag is the negation of the Hide flag: when the payload hides text scaling,
            // the setting goes to SetSettings with save set to false. The other setters follow the
            // same rule.
            var saveTextScale = !HideTextScaling();
            settingsService.SetSettings(UserSettingsKey.TextScaling.ToString(), value, defaultTextScale.ToString(), saveTextScale);
        }

        public void SetFullScreenMode(string value)
        {
            // bool.ToString gives "True" or "False", the same text the Get methods below compare
            // against.
            var defaultFullScrnMode = DefaultFullScreenMode().ToString();
            var saveFullScrnMode = !HideFullScreenMode();
            settingsService.SetSettings(UserSettingsKey.FullScreenMode.ToString(), value, defaultFullScrnMode, saveFullScrnMode);
        }

        public void SetRestoreTabsOnStartup(string value)
        {
            var defaultRestoreTabsOnStrup = DefaultRestoreTabsOnStartup().ToString();
            var saveTabOnStrup = !HideRestoreTabsOnStartup();
            settingsService.SetSettings(UserSettingsKey.RestoreTabsOnStartup.ToString(), value, defaultRestoreTabsOnStrup, saveTabOnStrup);
        }

        public void SetOpenLinksInNewTab(string value)
        {
            var defaultOpenLinksInNewTab = DefaultOpenLinksInNewTab().ToString();
            var saveOpenLinksInNewTab = !HideOpenLinksInNewTab();
            settingsService.SetSettings(UserSettingsKey.OpenLinksInNewTab.ToString(), value, defaultOpenLinksInNewTab, saveOpenLinksInNewTab);
        }

        public void SetUrlSuggestion(string value)
        {
            var defaultUrlSuggestion = DefaultUrlSuggestions().ToString();
            var saveUrlSuggestion = !HideUrlSuggestion();
            settingsService.SetSettings(UserSettingsKey.UrlSuggestion.ToString(), value, defaultUrlSuggestion, saveUrlSuggestion);
        }

        public void SetDownloadLocation(string value)
        {
            string downloadLocation = DefaultDownloadLocation();
            var saveDownloadLocation = !HideDownloadLocation();
            settingsService.SetSettings(UserSettingsKey.DownloadLocation.ToString(), value, downloadLocation, saveDownloadLocation);
        }

        public void SetAutoOpenDownloadedFiles(string value)
        {
            // There is no Default method for this key, so the payload default is read inline here,
            // again in ResetUserSettings and again in IsSettingsUpdated; all three must stay in
            // step.
            var defaultAutoOpen = (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.DefaultAutoOpenDownloadedFiles ?? false).ToString();
            var saveAutoOpen = !HideAutoOpenDownloadedFiles();
            settingsService.SetSettings(UserSettingsKey.OpenFileAutomaticallyAfterDownloading.ToString(),
                value, defaultAutoOpen, saveAutoOpen);
        }

        public int GetTextScaling()
        {
            // A missing or non-numeric stored value, e.g. "abc", gives 100 instead of an error.
            return int.TryParse(settingsService.GetSettingsValue(UserSettingsKey.TextScaling.ToString()), out int value) ? value : defaultTextScale;
        }

        public bool GetFullScreenMode()
        {
            // string.Equals is ordinal and case-sensitive here, so only the exact text "True", as
            // bool.ToString writes it, reads as true; "true" reads as false.
            return settingsService.GetSettingsValue(UserSettingsKey.FullScreenMode.ToString()).Equals("True");
        }

        public bool GetRestoreTabsOnStartup()
        {
            return settingsService.GetSettingsValue(UserSettingsKey.RestoreTabsOnStartup.ToString()).Equals("True");
        }

        public bool GetOpenLinksInNewTab()
        {
            return settingsService.GetSettingsValue(UserSettingsKey.OpenLinksInNewTab.ToString()).Equals("True");
        }

        public bool GetUrlSuggestion()
        {
            // Unlike the Equals checks above, bool.TryParse ignores case and surrounding white
            // space, and a null or unparseable value leaves the result false.
            bool.TryParse(settingsService.GetSettingsValue(UserSettingsKey.UrlSuggestion.ToString()), out bool value);
            return value;
        }

        public string GetDownloadLocation()
        {
            // Returned as stored, without the Downloads-folder fallback that
            // DefaultDownloadLocation applies.
            return settingsService.GetSettingsValue(UserSettingsKey.DownloadLocation.ToString());
        }

        public void SetUserSettings()
        {
            // Enum.GetNames returns the names in the order of their values, so keys are checked
            // and written in that order.
            foreach (string userSettingsKey in Enum.GetNames(typeof(UserSettingsKey)))
            {
                // Only keys for which IsSettingsUpdated returns true are rewritten; an unknown
                // name throws inside that call before it reaches the switch below.
                if (IsSettingsUpdated(userSettingsKey))
                {
                    // Every key is written with an empty value; the setter supplies the current
                    // payload default and save flag alongside it.
                    string value = string.Empty;
                    switch (userSettingsKey)
                    {
                        case nameof(UserSettingsKey.UrlSuggestion):
                            SetUrlSuggestion(value);
                            break;
                        case nameof(UserSettingsKey.TextScaling):
                            SetTextScaling(value);
                            break;
                        case nameof(UserSettingsKey.FullScreenMode):
                            SetFullScreenMode(value);
                            break;
                        case nameof(UserSettingsKey.RestoreTabsOnStartup):
                            SetRestoreTabsOnStartup(value);
                            break;
                        case nameof(UserSettingsKey.OpenLinksInNewTab):
                            SetOpenLinksInNewTab(value);
                            break;
                        case nameof(UserSettingsKey.DownloadLocation):
                            SetDownloadLocation(value);
                            break;
                        case nameof(UserSettingsKey.OpenFileAutomaticallyAfterDownloading):
                            SetAutoOpenDownloadedFiles(value);
                            break;
                        default:
                            throw new InvalidEnumArgumentException("No such key exists");
                    }
                }
            }
        }

        public void ResetUserSettings()
        {
            foreach (string userSettingsKey in Enum.GetNames(typeof(UserSettingsKey)))
            {
                // Each case writes the payload default as the value itself, so after a reset the
                // stored value equals the default sent with it, e.g. "100" for text scaling when
                // there is no payload.
                switch (userSettingsKey)
                {
                    case nameof(UserSettingsKey.UrlSuggestion):
                        var urlSuggestion = DefaultUrlSuggestions().ToString();
                        SetUrlSuggestion(urlSuggestion);
                        break;
                    case nameof(UserSettingsKey.TextScaling):
                        var textScaling = DefaultTextScaling().ToString();
                        SetTextScaling(textScaling);
                        break;
                    case nameof(UserSettingsKey.FullScreenMode):
                        var fullScreenMode = DefaultFullScreenMode().ToString();
                        SetFullScreenMode(fullScreenMode);
                        break;
                    case nameof(UserSettingsKey.RestoreTabsOnStartup):
                        var restoreTabsOnStartup = DefaultRestoreTabsOnStartup().ToString();
                        SetRestoreTabsOnStartup(restoreTabsOnStartup);
                        break;
                    case nameof(UserSettingsKey.OpenLinksInNewTab):
                        var openLinksInNewTab = DefaultOpenLinksInNewTab().ToString();
                        SetOpenLinksInNewTab(openLinksInNewTab);
                        break;
                    case nameof(UserSettingsKey.DownloadLocation):
                        var downloadLocation = DefaultDownloadLocation();
                        SetDownloadLocation(downloadLocation);
                        break;
                    case nameof(UserSettingsKey.OpenFileAutomaticallyAfterDownloading):
                        // Read inline because this key has no Default method;
                        // SetAutoOpenDownloadedFiles then reads the same default again for its own
                        // default argument.
                        var defaultAutoOpen = (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.DefaultAutoOpenDownloadedFiles ?? false).ToString();
                        SetAutoOpenDownloadedFiles(defaultAutoOpen);
                        break;
                    default:
                        throw new InvalidEnumArgumentException("No such key exists");
                }
            }
        }

        public bool HideAccessibilitySettings()
        {
            return (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.HideAccessibility ?? false);
        }

        public bool HideAdvancedSettings()
        {
            return (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.HideAdvanced ?? false);
        }

        public bool HideAutoOpenDownloadedFiles()
        {
            // Supplies the save flag used by SetAutoOpenDownloadedFiles and by the update check
            // for this key.
            return (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.HideAutoOpenDownloadedFiles ?? false);
        }

        public bool GetAutoOpenDownloadedFiles()
        {
            // Parsed with bool.TryParse like GetUrlSuggestion, so case is ignored and a missing
            // value reads as false.
            bool.TryParse(settingsService.GetSettingsValue(UserSettingsKey.OpenFileAutomaticallyAfterDownloading.ToString()), out bool value);
            return value;
        }

        private bool IsSettingsUpdated(string key)
        {
            // A null or empty key is reported as not updated instead of reaching the throwing
            // default case.
            if (string.IsNullOrEmpty(key)) return false;

            // Each case builds the same default text and save flag that the matching Set method
            // sends, so the check uses the values a write would pass. With no payload, text
            // scaling is checked with "100" and save set to true.
            switch (key)
            {
                case nameof(UserSettingsKey.UrlSuggestion):
                    var urlSugg = DefaultUrlSuggestions().ToString();
                    var urlSuggSaveEnable = !HideUrlSuggestion();
                    return settingsService.IsPayloadDataUpdated(key, urlSugg, urlSuggSaveEnable);
                case nameof(UserSettingsKey.TextScaling):
                    var txtScaling = DefaultTextScaling().ToString();
                    var txtScalingSaveEnable = !HideTextScaling();
                    return settingsService.IsPayloadDataUpdated(key, txtScaling, txtScalingSaveEnable);
                case nameof(UserSettingsKey.FullScreenMode):
                    var fullScreenMode = DefaultFullScreenMode().ToString();
                    var fullScreenModeSaveEnable = !HideFullScreenMode();
                    return settingsService.IsPayloadDataUpdated(key, fullScreenMode, fullScreenModeSaveEnable);
                case nameof(UserSettingsKey.RestoreTabsOnStartup):
                    var restoreTabsSrtup = DefaultRestoreTabsOnStartup().ToString();
                    var restoreTabsSrtupSaveEnable = !HideRestoreTabsOnStartup();
                    return settingsService.IsPayloadDataUpdated(key, restoreTabsSrtup, restoreTabsSrtupSaveEnable);
                case nameof(UserSettingsKey.OpenLinksInNewTab):
                    var openInNewTab = DefaultOpenLinksInNewTab().ToString();
                    var newTabSaveEnable = !HideOpenLinksInNewTab();
                    return settingsService.IsPayloadDataUpdated(key, openInNewTab, newTabSaveEnable);
                case nameof(UserSettingsKey.DownloadLocation):
                    var downloadLct = DefaultDownloadLocation();
                    var downloadLctSaveEnable = !HideDownloadLocation();
                    return settingsService.IsPayloadDataUpdated(key, downloadLct, downloadLctSaveEnable);
                case nameof(UserSettingsKey.OpenFileAutomaticallyAfterDownloading):
                    var isAutoOpen = (surfPayloadService?.GetPayloadConfig()?.CvPayloadList?.AgentApplicationSettings?.DefaultAutoOpenDownloadedFiles ?? false).ToString();
                    var isAutoOpenSaveEnable = !HideAutoOpenDownloadedFiles();
                    return settingsService.IsPayloadDataUpdated(key, isAutoOpen, isAutoOpenSaveEnable);
                default:
                    throw new InvalidEnumArgumentException("No such key exists");
            }
        }
    }
}
