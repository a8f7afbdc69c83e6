/*
 * Contract for fetching a user's notifications and sending feedback on one, each call carrying
 * installation, registration code and version.
 */
using Dratavo.NotificationService.Api.Contracts;
using Dratavo.NotificationService.Client;

namespace Dratavo.IoT.RalroFen.Notifications;

public interface IDratavoNotificationServiceClient
{
    Task<Notification[]> GetNotificationsAsync(string userId, string installationId, string registrationCode, string versionString);
    /// <summary>
    /// Unlike the fetch, this is synchronous and returns nothing.
    /// </summary>
    void SendFeedback(string notificationId, NotificationFeedback feedback, string installationId, string registrationCode, string versionString);
}
