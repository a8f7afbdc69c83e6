/*
 * Contract for fetching a user's notifications for one product version and sending feedback on one
 * notification by its id.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Dratavo.NotificationService.Api.Contracts;

namespace Dratavo.NotificationService.Api.Contracts;

public interface INotificationService
{
    Notification[] GetNotifications([Required] string productName, [Required] string productVersion, [Required] string userName);

    void SendFeedback([Required] string notificationId, [Required] NotificationFeedback feedback);
}

public enum NotificationKind
{
    /// <summary>
    /// Members start at 1, so the default 0 names no kind.
    /// </summary>
    NetPromoterScoreQuestionary = 1,
    PublicAnnouncement = 2
}

public enum NotificationFeedbackKind
{
    NetPromoterScoreFeedback = 1,
    PublicAnnouncementFeedback = 2
}
