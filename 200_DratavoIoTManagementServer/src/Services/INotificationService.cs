using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.WebEntities.NotificationServiceViews;

namespace Dratavo.IoT.ManagementServer.Services;

/// <summary>
/// Reads and dismisses user notifications.
/// </summary>
public interface INotificationService
{
    /// <summary>
    /// Retrieves notifications bound to the session user.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="userId">The ID of the session user.</param>
    /// <returns>Notifications for the user</returns>
    Task<List<NotificationView>> GetNotifications(ApplicationDbContext context, int userId);

    /// <summary>
    /// Dismisses a public announcement notification for the current user
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="notificationId">Notification ID.</param>
    void DismissPublicAnnouncement(ApplicationDbContext context, string notificationId);
}
