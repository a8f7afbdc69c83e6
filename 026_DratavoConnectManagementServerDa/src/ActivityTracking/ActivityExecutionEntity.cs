namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

/// <summary>
/// One execution of an action on a target; both links are optional.
/// </summary>
public class ActivityExecutionEntity : IActivityExecution, IActivityExecutionBuilder
{
    public DateTimeOffset CreatedAt { get; set; }
    public Guid ActivityId { get; set; }
    public int? ActivityActionId { get; set; }
    public int? ActivityTargetId { get; set; }
    public int Id { get; set; }

    public ActivityExecutionTypes Type { get; set; }

    public string? Name { get; set; }

    public string? ExternalIdText { get; set; }
    public long? ExternalId { get; set; }
    public ExternalObjectTypes ExternalType { get; set; }

    public DateTimeOffset StartTime { get; set; }
    /// <summary>
    /// EndTime is nullable and StartTime is not, so every execution has a start time.
    /// </summary>
    public DateTimeOffset? EndTime { get; set; }

    public ActivityTrackingProgressState ProgressState { get; set; }
    public ActivityTrackingResultState ResultState { get; set; }
    public string? ResultStateDescription { get; set; }

    /// <summary>
    /// Kept on the row. Nothing in this class keeps it equal to ActivityArtifacts.Count.
    /// </summary>
    public int ActivityArtefactsCount { get; set; }

    // Relationships
    public virtual ActivityEntity Activity { get; set; } = null!;
    public virtual ActivityActionEntity? ActivityAction { get; set; }
    public virtual ActivityTargetEntity? ActivityTarget { get; set; }
    public virtual ICollection<ActivityArtefactEntity> ActivityArtifacts { get; set; } = null!;
}
