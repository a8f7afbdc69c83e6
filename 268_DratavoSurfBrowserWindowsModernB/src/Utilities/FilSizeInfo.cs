namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    /// <summary>
    /// Bytes received so far and expected in all of one running download.
    /// </summary>
    public class FilSizeInfo
    {
        public FilSizeInfo(long currentFileSize, long totalFileSize)
        {
            this.CurrentFileSize = currentFileSize;
            this.TotalFileSize = totalFileSize;
        }

        public long CurrentFileSize { get; set; }

        public long TotalFileSize { get; set; }
    }
}
