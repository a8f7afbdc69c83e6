namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System;

    /// <summary>
    /// The favicon of the page shown in the current tab changed.
    /// </summary>
    public class FaviconChangedEventArgs : EventArgs
    {
        public FaviconChangedEventArgs(string favIconUrl)
        {
            this.FavIconUrl = favIconUrl;
        }

        public string FavIconUrl { get; }
    }
}
