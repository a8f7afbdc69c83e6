namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Sections of the configuration payload.
    /// </summary>
    public class CvPayloadList
    {
        /// <summary>
        /// Every section is null unless set. WebViewFactoryService reads CvPayload through null
        /// checks for that reason.
        /// </summary>
        public CvPayload CvPayload { get; set; }

        public AgentApplicationSettings AgentApplicationSettings { get; set; }

        public DownloadLocationSettings DownloadLocationSettings { get; set; }

        public ProxySettings ProxySettings { get; set; }

        public UrlFilteringSettings UrlFilteringSettings { get; set; }

        public LoginSettings LoginSettings { get; set; }

        public BookmarkSettings BookmarkSettings { get; set; }

        public KioskModeSettings KioskModeSettings { get; set; }

        public ScriptSettings ScriptSettings { get; set; }
    }
}
