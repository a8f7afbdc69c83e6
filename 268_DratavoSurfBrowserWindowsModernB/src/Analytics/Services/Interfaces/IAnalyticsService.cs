using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Events;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Services.Interfaces
{
    /// <summary>
    /// IAnalyticsService abstract interface.
    /// </summary>
    internal interface IAnalyticsService
    {
        /// <summary>
        /// Publish the specified analytics event.
        /// </summary>
        /// <typeparam name="T">Generic argument.</typeparam>
        /// <param name="e">Analytics event.</param>
        /// <returns>Task.</returns>
        Task Send<T>(T e) where T : IAnalyticsEvents;
    }
}
