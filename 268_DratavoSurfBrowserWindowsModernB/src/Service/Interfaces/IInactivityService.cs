using System;
using System.Windows;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service.Interfaces
{
    /// <summary>
    /// Interface for the InactivityService.
    /// </summary>
    public interface IInactivityService : IDisposable {
		    
        /// <summary>
        /// Event triggered when the application becomes inactive.
        /// </summary>
        event EventHandler InactivityTimeout;

        /// <summary>
        /// occurs when event is window is activated.
        /// </summary>
        event EventHandler WindowActivated;

        /// <summary>
        /// occurs when event is window is deactivated.
        /// </summary>
        event EventHandler WindowDeactivated;

        /// <summary>
        /// Starts the inactivity timer.
        /// </summary>
        void StartInactivityTracking(FrameworkElement element);

        /// <summary>
        /// Stops the inactivity timer.
        /// </summary>
        void StopInactivityTimer();
    }
}
