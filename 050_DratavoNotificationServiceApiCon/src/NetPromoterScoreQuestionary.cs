/*
 * Notification holding a score question, captions for its lowest and highest score, and extra
 * questions; the three texts must be non-empty and the array non-null to pass validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Dratavo.NotificationService.Api.Contracts;

public sealed class NetPromoterScoreQuestionary : Notification
{
    [Required(AllowEmptyStrings = false)]
    public string ScoreQuestion { get; set; } = null!;

    [Required(AllowEmptyStrings = false)]
    public string LowestScoreMessage { get; set; } = null!;

    [Required(AllowEmptyStrings = false)]
    public string HighestScoreMessage { get; set; } = null!;

    [Required(AllowEmptyStrings = false)]
    public string[] Questions { get; set; } = null!;
}
