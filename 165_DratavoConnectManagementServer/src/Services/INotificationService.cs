using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities.NotificationServiceViews;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Business logic for the Notification System.
/// </summary>
public interface INotificationService
{
    /// <summary>
    /// Dismiss a Public Announcment
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="notificationId">ID of the notification being dismissed.</param>
    void DismissPublicAnnouncement(ApplicationDbContext context, string notificationId);

    /// <summary>
    /// Builds list of notifications based on the three notification providers: system, distribution update, active response.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="userId">The ID of the logged in user.</param>
    /// <returns>A list of notifications.</returns>
    Task<List<NotificationView>> GetNotifications(ApplicationDbContext context, int userId);
}
