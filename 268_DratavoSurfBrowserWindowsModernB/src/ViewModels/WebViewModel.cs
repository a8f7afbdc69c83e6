namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    using Microsoft.Web.WebView2.Wpf;
    using Utilities;

    /// <summary>
    /// Web View Model
    /// </summary>
    /// <seealso cref="Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels.ViewModelBase" />
    /// <seealso cref="Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels.IWebViewModel" />
    internal class WebViewModel : ViewModelBase, IWebViewModel
    {
        /// <summary>
        /// The web view
        /// </summary>
        private WebView2 webView;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebViewModel" /> class.
        /// </summary>
        public WebViewModel()
        {
            // Subscribes to the shared singleton with a strong handler, so the aggregator keeps
            // this view model alive for as long as it lives.
            EventAggregator eventAggregator = EventAggregator.Instance;
            eventAggregator.WebViewChanged += this.OnWebViewChanged;
        }

        /// <summary>
        /// Gets or sets the web view.
        /// </summary>
        /// <value>The web view.</value>
        public WebView2 CurrentWebView
        {
            get { return this.webView; }

            set
            {
                this.webView = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Called when [web view change].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="WebViewChangedEventArgs"/> instance containing the event data.</param>
        private void OnWebViewChanged(object sender, WebViewChangedEventArgs e)
        {
            // Whichever web view the aggregator reports becomes the bound one; a null in the event
            // data clears it.
            this.CurrentWebView = e.WebView;
        }
    }
}
