using Newtonsoft.Json.Linq;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Events
{
    /// <summary>
    /// Analytic Events interface defining properties for various events.
    /// </summary>
    internal interface IAnalyticsEvents
    {
        /// <summary>
        /// Gets analytics event key
        /// </summary>
        string EventKey { get; }

        /// <summary>
        /// Convert the object to JArray.
        /// </summary>
        /// <returns>JArray.</returns>
        JArray ToJArray();
    }
}
