namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System;

    /// <summary>
    /// Progress of all running downloads together, in percent.
    /// </summary>
    public class DownloadPercentChangedArgs : EventArgs
    {
        public DownloadPercentChangedArgs(double percentage)
        {
            this.Percentage = percentage;
        }

        public double Percentage { get; }
    }
}
