namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Browser features the administrator turns on or off.
    /// </summary>
    public class ApplicationSettings
    {
        public bool DisableBookmarks { get; set; }

        public bool DisableCopyPaste { get; set; }

        public bool DisableDownloads { get; set; }

        public bool DisablePrint { get; set; }

        public bool DisableScreenCapture { get; set; }

        public bool EnableKioskMode { get; set; }

        public bool OpenNewTabInBackground { get; set; }

        public string ExcludedFileFormats { get; set; }

        /// <summary>
        /// Seconds without user input after which the session ends; 0 turns the timeout off.
        /// </summary>
        public int InactivityTimeout { get; set; }

        /// <summary>
        /// Network types (NetworkType names) on which browsing is allowed; empty allows all.
        /// </summary>
        public FeatureToggle AllowedNetworks { get; set; }
    }
}
