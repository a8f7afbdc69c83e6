namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities.DownloadManager
{
    using System;

    /// <summary>
    /// Bytes received so far of one download; TotalFileSize is 0 when the server sends no length.
    /// </summary>
    public class DownloadProgressChangeArgs : EventArgs
    {
        public int Id { get; set; }

        public string DownloadLocation { get; set; }

        public long CurrentFileSize { get; set; }

        public long TotalFileSize { get; set; }
    }
}
