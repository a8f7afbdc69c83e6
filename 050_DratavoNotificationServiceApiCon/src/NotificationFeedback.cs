/*
 * Base of the feedback sent to the service; JSON picks the subclass from a "Kind" discriminator
 * that holds the enum member name, e.g. "PublicAnnouncementFeedback" yields
 * PublicAnnouncementFeedback.
 */
using System.Text.Json.Serialization;
using Dratavo.NotificationService.Api.Contracts;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.NotificationService.Api.Contracts;

[JsonPolymorphic(TypeDiscriminatorPropertyName = "Kind")]
[JsonDerivedType(typeof(NetPromoterScoreFeedback), nameof(NotificationFeedbackKind.NetPromoterScoreFeedback))]
[JsonDerivedType(typeof(PublicAnnouncementFeedback), nameof(NotificationFeedbackKind.PublicAnnouncementFeedback))]
public abstract class NotificationFeedback
{
    [Required]
    public NotificationFeedbackKind Kind { get; set; }
}
