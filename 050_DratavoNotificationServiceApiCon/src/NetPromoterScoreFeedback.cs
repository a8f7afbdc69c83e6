/*
 * Feedback on a score questionnaire: whether it was dismissed, plus an optional score and comment.
 */
using System.ComponentModel.DataAnnotations;
namespace Dratavo.NotificationService.Api.Contracts;

public sealed class NetPromoterScoreFeedback : NotificationFeedback
{
    [Required]
    public bool WasDismissed { get; set; }

    public int? Score { get; set; }

    public string? Comment { get; set; }
}
