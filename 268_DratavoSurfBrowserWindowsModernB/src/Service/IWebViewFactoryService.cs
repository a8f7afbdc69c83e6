using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    /// <summary>
    /// Factory for creating and configuring WebView2 instances asynchronously.
    /// </summary>
    /// <remarks>
    /// This interface encapsulates the creation and configuration of WebView2
    /// instances, allowing for better abstraction and dependency injection.
    /// </remarks>
    public interface IWebViewFactoryService
    {
        /// <summary>
        /// Asynchronously creates a new instance of WebView2.
        /// </summary>
        /// <returns>A task that, when completed, returns the created WebView2 instance.</returns>
        Task<WebView2> CreateWebView();

        /// <summary>
        /// Asynchronously applies settings to the specified WebView2 instance.
        /// </summary>
        /// <returns>A task that, when completed, returns the configured WebView2 instance.</returns>
        Task<WebView2> ApplyWebViewSettings(WebView2 webView, bool shouldClearCookie);

        /// <summary>
        /// Reports whether the WebView2 can write to its download location, so downloads can be
        /// refused before they start.
        /// </summary>
        bool HasAccessDownloadLocation(CoreWebView2 coreWebView2);
    }
}
