/*
 * Announcement notification with a title, a text, and a follow-up link with its caption;
 * CanBeDissmissed flags whether it may be dismissed, and Notification's constructor sets its Kind.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.NotificationService.Api.Contracts;

public sealed class PublicAnnouncement : Notification
{
    [Required(AllowEmptyStrings = false)]
    public string AnnouncementTitle { get; set; } = null!;

    [Required(AllowEmptyStrings = false)]
    public string AnnouncementText { get; set; } = null!;

    [Required]
    public Uri FollowUpUri { get; set; } = null!;

    [Required(AllowEmptyStrings = false)]
    public string FollowUpText { get; set; } = null!;

    [Required] 
    public bool CanBeDissmissed { get; set; }
}
