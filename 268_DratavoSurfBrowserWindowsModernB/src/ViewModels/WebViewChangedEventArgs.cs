namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    using System;
    using Microsoft.Web.WebView2.Wpf;

    /// <summary>
    /// The web view of the newly selected tab, to be shown in the page area.
    /// </summary>
    public class WebViewChangedEventArgs : EventArgs
    {
        public WebViewChangedEventArgs(WebView2 webView)
        {
            this.WebView = webView;
        }

        public WebView2 WebView { get; }
    }
}
