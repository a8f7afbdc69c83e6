namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Which user settings are hidden, and their default values.
    /// </summary>
    public class AgentApplicationSettings
    {
        /// <summary>
        /// A flag that is never set stays false, and the setting is not hidden.
        /// </summary>
        public bool HideTextScaling { get; set; }

        public bool HideFullScreenMode { get; set; }

        public bool HideRestoreTabsOnStartup { get; set; }

        public bool HideOpenLinksInNewTab { get; set; }

        public bool HideUrlSuggestions { get; set; }

        public bool HideDownloadLocation { get; set; }

        public bool HideResetSettings { get; set; }

        public bool HideAccessibility { get; set; }

        public bool HideAdvanced { get; set; }

        public bool HideAutoOpenDownloadedFiles { get; set; }

        /// <summary>
        /// These defaults apply until the user changes the setting.
        /// </summary>
        public int DefaultTextScaling { get; set; }

        public bool DefaultFullScreenMode { get; set; }

        public bool DefaultRestoreTabsOnStartup { get; set; }

        public bool DefaultOpenLinksInNewTab { get; set; }

        public bool DefaultUrlSuggestions { get; set; }

        public bool DefaultAutoOpenDownloadedFiles { get; set; }
    }
}
