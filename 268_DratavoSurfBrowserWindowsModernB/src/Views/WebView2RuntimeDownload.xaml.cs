namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views
{
    using System.Windows;

    /// <summary>
    /// Asks the user to install the WebView2 runtime, without which no page can be shown.
    /// </summary>
    public partial class WebView2RuntimeDownload : Window
    {
        public WebView2RuntimeDownload()
        {
            this.InitializeComponent();
        }
    }
}
