/*
 * Implements INotificationService for when notifications are turned off: each call only logs what
 * was asked, dismissing does nothing more, and reading notifications always yields an empty list.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities.NotificationServiceViews;

namespace Dratavo.Connect.ManagementServer.Services
{
    public class NotificationDisabledService : INotificationService
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public NotificationDisabledService()
        {
        }

        public void DismissPublicAnnouncement(ApplicationDbContext context, string notificationId)
        {
            Log.Information("Disabled Notification service: Dismiss notification Id {NotificationId}", notificationId);
        }

        public async Task<List<NotificationView>> GetNotifications(ApplicationDbContext context, int userId)
        {
            Log.Information("Disabled Notification service: Get notification for user Id {UserId}", userId);
            // Task.Run builds the empty list on the thread pool, so callers await a task just as
            // they do with NotificationService.
            return await Task.Run(() => new List<NotificationView>());
        }
    }
}
