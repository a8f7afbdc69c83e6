namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities.DownloadManager
{
    using System;

    /// <summary>
    /// A download completed or was interrupted (DownloadStatus names).
    /// </summary>
    public class DownloadStateChangeEventArgs : EventArgs
    {
        public int Id { get; set; }

        public string Location { get; set; }

        public string DownloadState { get; set; }

        public string InterruptReason { get; set; }
    }
}
