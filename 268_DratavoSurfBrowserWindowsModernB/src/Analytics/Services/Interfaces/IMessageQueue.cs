using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Events;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Services.Interfaces
{
    /// <summary>
    /// IMessageQueue abstract interface.
    /// </summary>
    internal interface IMessageQueue
    {
        /// <summary>
        /// Starts the implementation.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the implementation.
        /// </summary>
        void Stop();

        /// <summary>
        /// Enqueue the specified e.
        /// </summary>
        /// <param name="e">Analytics log event.</param>
        void Enqueue(IAnalyticsEvents e);
    }
}
