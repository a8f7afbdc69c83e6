namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// User settings, with what the payload hides and its default values.
    /// </summary>
    public interface IUserSettingsService
    {
        /// <summary>
        /// The Hide methods report what the payload hides from the user; the Default methods give
        /// values used until the user sets one.
        /// </summary>
        bool HideTextScaling();

        bool HideFullScreenMode();

        bool HideRestoreTabsOnStartup();

        bool HideOpenLinksInNewTab();

        bool HideUrlSuggestion();

        bool HideDownloadLocation();

        bool HideResetSettings();

        bool HideAccessibilitySettings();

        bool HideAdvancedSettings();

        bool HideAutoOpenDownloadedFiles();

        int DefaultTextScaling();

        bool DefaultFullScreenMode();

        bool DefaultRestoreTabsOnStartup();

        bool DefaultOpenLinksInNewTab();

        bool DefaultUrlSuggestions();

        string DefaultDownloadLocation();

        /// <summary>
        /// Setters take every value as a string, while the getters return typed values.
        /// </summary>
        void SetTextScaling(string value);

        void SetFullScreenMode(string value);

        void SetRestoreTabsOnStartup(string value);

        void SetOpenLinksInNewTab(string value);

        void SetUrlSuggestion(string value);

        void SetDownloadLocation(string value);

        void SetAutoOpenDownloadedFiles(string value);

        /// <summary>
        /// A percentage: WebViewFactoryService divides it by 100, so 125 gives a zoom factor of
        /// 1.25.
        /// </summary>
        int GetTextScaling();

        bool GetFullScreenMode();

        bool GetRestoreTabsOnStartup();

        bool GetOpenLinksInNewTab();

        bool GetUrlSuggestion();

        string GetDownloadLocation();

        bool GetAutoOpenDownloadedFiles();

        void SetUserSettings();

        void ResetUserSettings();
    }
}
