namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Download folder set by the administrator.
    /// </summary>
    public class DownloadLocationSettings
    {
        public bool Enabled { get; set; }

        public string DownloadLocation { get; set; }
    }
}
