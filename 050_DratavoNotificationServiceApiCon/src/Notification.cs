using Dratavo.NotificationService.Api.Contracts;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Dratavo.NotificationService.Api.Contracts;

/// <summary>
/// The JSON "Kind" discriminator selects the subclass by the enum member name, so renaming a
/// NotificationKind member breaks existing payloads.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "Kind")]
[JsonDerivedType(typeof(NetPromoterScoreQuestionary), nameof(NotificationKind.NetPromoterScoreQuestionary))]
[JsonDerivedType(typeof(PublicAnnouncement), nameof(NotificationKind.PublicAnnouncement))]
public abstract class Notification
{
    /// <summary>
    /// Kind is not read from JSON (its name is the discriminator's), so it follows the subclass.
    /// </summary>
    protected Notification() => Kind = this switch
    {
        NetPromoterScoreQuestionary => NotificationKind.NetPromoterScoreQuestionary,
        PublicAnnouncement => NotificationKind.PublicAnnouncement,
        _ => default
    };

    [Required]
    public string Id { get; set; } = null!;

    [Required]
    [JsonIgnore]
    public NotificationKind Kind { get; set; }
}
