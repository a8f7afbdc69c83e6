namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

/// <summary>
/// Who or what started an activity; one row per activity, keyed by ActivityId and CreatedAt.
/// </summary>
public class ActivityInitiatorEntity : IActivityInitiator, IActivityInitiatorBuilder
{
    public DateTimeOffset CreatedAt { get; set; }
    public Guid ActivityId { get; set; }

    public ActivityInitiatorTypes Type { get; set; }

    public string? Name { get; set; }

    public string? ExternalIdText { get; set; }
    public long? ExternalId { get; set; }
    public ExternalObjectTypes ExternalType { get; set; }

    // Relationships
    public virtual ActivityEntity Activity { get; set; } = null!;
    public virtual ICollection<ActivityActionEntity> ActivityActions { get; set; } = null!;
    public virtual ICollection<ActivityTargetEntity> ActivityTargets { get; set; } = null!;
    public virtual ICollection<ActivityArtefactEntity> ActivityArtifacts { get; set; } = null!;
}
