/*
 * Sends an analytics event through the injected event controller, using the event's key as the
 * topic and its JSON array as the payload.
 */
using System;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Events;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Services.Interfaces;
using Dratavo.XTSocket.Ipc.Interfaces;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Services
{
    /// <inheritdoc/>
    internal sealed class AnalyticsService : IAnalyticsService
    {
        private readonly IEvent _event;

        public AnalyticsService(IEvent eventController)
        {
            _event = eventController ?? throw new ArgumentNullException(nameof(eventController));
        }

        public async Task Send<T>(T e) where T : IAnalyticsEvents
        {
            // Because the method is async, this exception surfaces through the returned task.
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            await _event.SendAsync(e.EventKey, e.ToJArray());
        }
    }
}
