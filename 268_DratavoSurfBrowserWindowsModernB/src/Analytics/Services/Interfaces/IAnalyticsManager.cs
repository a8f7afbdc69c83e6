using Microsoft.Web.WebView2.Core;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Services.Interfaces
{
    /// <summary>
    /// Analytics manager is responsible for handling web analytics events
    /// </summary>
    public interface IAnalyticsManager
    {
        /// <summary>
        /// Handle visit start event for web page.
        /// </summary>
        /// <param name="url">Web page url.</param>
        void OnVisitStartEvent(string url);

        /// <summary>
        /// Handle visit end event for web page.
        /// </summary>
        /// <param name="url">Web page url.</param>
        void OnVisitEndEvent(string url);

        /// <summary>
        /// Handle webpage time taken to load first byte in milliseconds.
        /// </summary>
        /// <param name="url">Web page url.</param>
        void OnTimeToFirstByteEvent(string url);

        /// <summary>
        /// Handle webpage time taken to complete load in milliseconds.
        /// </summary>
        /// <param name="url">Web page url.</param>
        void OnTimeToLoadEvent(string url);

        /// <summary>
        /// Handle web error event for web page.
        /// </summary>
        /// <param name="url">Web page url.</param>
        /// <param name="errorType">Web error status.</param>
        /// <param name="errorCode">Error code.</param>
        void OnWebErrorEvent(string url, CoreWebView2WebErrorStatus errorType, int errorCode);
    }
}
