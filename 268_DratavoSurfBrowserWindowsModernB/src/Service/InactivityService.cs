/*
 * Tracks how long the window hosting a given element stays deactivated and raises
 * InactivityTimeout when the configured period passes. Deactivation raises WindowDeactivated and
 * starts a DispatcherTimer, and activation raises WindowActivated and stops it, so the timer only
 * runs while the window is in the background. The timer exists only if inactivity timeout was
 * enabled when the service was constructed, and StartInactivityTracking must be called before any
 * of this happens. Dispose detaches the window handlers and stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service.Interfaces;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    /// <summary>
    /// Provides inactivity detection and timeout functionality for tracking user inactivity.
    /// </summary>
    public sealed class InactivityService : IInactivityService, IDisposable
    {
        private readonly ISurfPayloadHelperService surfPayloadHelperService;
        private readonly DispatcherTimer inactiveTimer;
        private Window parentWindow;

        public event EventHandler InactivityTimeout;
        public event EventHandler WindowActivated;
        public event EventHandler WindowDeactivated;

        public InactivityService(ISurfPayloadService surfPayloadService, ISurfPayloadHelperService surfPayloadHelperService)
        {
            this.surfPayloadHelperService = surfPayloadHelperService ?? throw new ArgumentNullException(nameof(surfPayloadHelperService));

            if (this.surfPayloadHelperService.IsInactivityTimeoutEnabled())
            {
                // The timer is left null when the feature is off, so each later use first checks
                // for null or re-checks the setting.
                inactiveTimer = new DispatcherTimer();
            }
        }

        /// <summary>
        /// Starts tracking user inactivity for the specified element.
        /// </summary>
        /// <param name="element">The framework element to track activity on.</param>
        public void StartInactivityTracking(FrameworkElement element)
        {
            SetTrigerForInactiveTimer(element);
        }

        /// <summary>
        /// Stops the inactivity timer if it is running.
        /// </summary>
        public void StopInactivityTimer()
        {
            if (inactiveTimer != null && surfPayloadHelperService.IsInactivityTimeoutEnabled())
            {
                inactiveTimer.Stop();
            }
        }

        /// <summary>
        /// Releases resources used by the service.
        /// </summary>
        public void Dispose()
        {
            if (parentWindow != null)
            {
                parentWindow.Activated -= ResetInactiveTimer;
                parentWindow.Deactivated -= StartInactiveTimer;
            }
            StopInactivityTimer();
        }

        private void SetTrigerForInactiveTimer(FrameworkElement element)
        {
            // The element must already be placed in a window; if it is not, nothing is subscribed
            // and no timer is configured.
            parentWindow = Window.GetWindow(element);

            if (parentWindow is null)
            {
                return;
            }

            parentWindow.Activated += ResetInactiveTimer;
            parentWindow.Deactivated += StartInactiveTimer;

            if (surfPayloadHelperService.IsInactivityTimeoutEnabled())
            {
                var inactiveDuration = surfPayloadHelperService.GetInactivityTimeout();
                // The configured timeout is read in milliseconds; for example 300000 gives a
                // five-minute interval.
                inactiveTimer.Interval = TimeSpan.FromMilliseconds(inactiveDuration);
                inactiveTimer.Tick += InactiveTimerInvoked;
            }
        }

        private void InactiveTimerInvoked(object sender, EventArgs e)
        {
            // A DispatcherTimer keeps ticking at its interval until it is stopped, so the event
            // repeats while the window stays deactivated; the Raise extension passes
            // EventArgs.Empty as the sender and empty args to handlers.
            InactivityTimeout.Raise(EventArgs.Empty);
        }

        private void StartInactiveTimer(object sender, EventArgs e)
        {
            WindowDeactivated.Raise(EventArgs.Empty);

            if (inactiveTimer == null)
            {
                return;
            }

            if (surfPayloadHelperService.IsInactivityTimeoutEnabled())
            {
                inactiveTimer.Start();
            }
        }

        private void ResetInactiveTimer(object sender, EventArgs e)
        {
            WindowActivated?.Raise(EventArgs.Empty);
            StopInactivityTimer();
        }
    }
}
