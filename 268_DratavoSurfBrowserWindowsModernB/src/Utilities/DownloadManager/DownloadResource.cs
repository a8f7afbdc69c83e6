namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities.DownloadManager
{
    using System.Threading;

    /// <summary>
    /// State of one running download. A chunked download is one whose server sent no length, so
    /// its TotalFileSize stays 0 until it ends.
    /// </summary>
    public class DownloadResource
    {
        public int Id { get; set; }

        public string Url { get; set; }

        public long CurrentFileSize { get; set; }

        public long TotalFileSize { get; set; }

        public bool IsDownloadChunked { get; set; }

        public CancellationTokenSource CancellationTokenSource { get; set; }
    }
}
