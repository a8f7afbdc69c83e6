using System.Threading.Tasks;
using Dratavo.NotificationService.Api.Contracts;

namespace Dratavo.Connect.RalroFen.Notifications
{
    /// <summary>
    /// Contract for fetching and acknowledging notifications; every call identifies the caller by
    /// installation id, registration code and version string.
    /// </summary>
    public interface IDratavoNotificationServiceClient
    {
        /// <summary>
        /// Retrieve new notifications related to this particular service instance.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="installationId">The installation identifier.</param>
        /// <param name="registrationCode">The registration code.</param>
        /// <param name="versionString">Requester version string.</param>
        /// <returns>Array of notifications.</returns>
        Task<Notification[]> GetNotificationsAsync(string userId, string installationId, string registrationCode, string versionString);

        /// <summary>
        /// Reports feedback on one notification, identified by its id. This call is synchronous and
        /// returns nothing, so callers get no result or completion signal from the contract itself.
        /// </summary>
        void SendFeedback(string notificationId, NotificationFeedback feedback, string installationId, string registrationCode, string versionString);
    }
}
