/*
 * Feedback on an announcement, recording only whether it was dismissed.
 */
using System.ComponentModel.DataAnnotations;
namespace Dratavo.NotificationService.Api.Contracts;

public sealed class PublicAnnouncementFeedback : NotificationFeedback
{
    [Required]
    public bool WasDismissed { get; set; }
}
