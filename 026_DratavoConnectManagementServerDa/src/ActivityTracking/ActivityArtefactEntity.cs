namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

/// <summary>
/// Something an activity produced; it may hang off the activity alone or off one action, target or execution.
/// </summary>
public class ActivityArtefactEntity : IActivityArtefact, IActivityArtefactBuilder
{
    public DateTimeOffset CreatedAt { get; set; }
    /// <summary>
    /// A Guid, as ActivityEntity.Id is, while the action, target and execution links are nullable
    /// int ids. An artefact tied to the activity alone leaves all three null.
    /// </summary>
    public Guid ActivityId { get; set; }
    public int? ActivityActionId { get; set; }
    public int? ActivityTargetId { get; set; }
    public int? ActivityExecutionId { get; set; }
    public int Id { get; set; }

    public ActivityArtefactTypes Type { get; set; }

    public string? Name { get; set; }

    public string? ExternalIdText { get; set; }
    public long? ExternalId { get; set; }
    public ExternalObjectTypes ExternalType { get; set; }

    public DateTimeOffset? Time { get; set; }

    // Relationships
    public virtual ActivityEntity Ativity { get; set; } = null!;
    public virtual ActivityInitiatorEntity? Initiator { get; set; }
    public virtual ActivityActionEntity? ActivityAction { get; set; }
    public virtual ActivityTargetEntity? ActivityTarget { get; set; }
    public virtual ActivityExecutionEntity? ActivityExecution { get; set; }
}
