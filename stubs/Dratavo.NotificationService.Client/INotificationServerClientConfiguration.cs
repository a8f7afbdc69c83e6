// Stands in for Dratavo.NotificationService.Client's INotificationServerClientConfiguration (package not served here).
using System;
using Dratavo.NotificationService.Client.Model;

namespace Dratavo.NotificationService.Client
{
    /// <summary>
    /// Where the notification service is and which product asks it.
    /// </summary>
    public interface INotificationServerClientConfiguration
    {
        Uri NotificationServiceUri { get; }

        Product Product { get; }
    }
}
