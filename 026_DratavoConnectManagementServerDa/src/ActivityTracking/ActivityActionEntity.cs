namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

/// <summary>
/// One action of an activity, with running totals of the targets, executions and artefacts under it.
/// </summary>
public class ActivityActionEntity : IActivityAction, IActivityActionBuilder
{
    /// <summary>
    /// Rows created before a service start and still in progress are closed by the startup reset
    /// query.
    /// </summary>
    public DateTimeOffset CreatedAt { get; set; }
    public Guid ActivityId { get; set; }
    public int Id { get; set; }

    public ActivityActionTypes Type { get; set; }

    public string? Name { get; set; }

    public string? ExternalIdText { get; set; }
    public long? ExternalId { get; set; }
    public ExternalObjectTypes ExternalType { get; set; }

    public DateTimeOffset? StartTime { get; set; }
    public DateTimeOffset? EndTime { get; set; }

    public ActivityTrackingProgressState ProgressState { get; set; }
    public ActivityTrackingResultState ResultState { get; set; }
    public string? ResultStateDescription { get; set; }

    //and counters
    public int ActivityTargetsCount { get; set; }
    /// <summary>
    /// In the table, these counters change only by the deltas the counters update query adds, so
    /// the values here count only when a row is inserted.
    /// </summary>
    public int ActivityTargetsSucceededCount { get; set; }
    public int ActivityTargetsFailedCount { get; set; }
    public int ActivityTargetsSkippedCount { get; set; }
    public int ActivityTargetsInterruptedCount { get; set; }

    public int ActivityExecutionsCount { get; set; }
    public int ActivityExecutionsInProgressCount { get; set; }
    public int ActivityExecutionsSucceededCount { get; set; }
    public int ActivityExecutionsFailedCount { get; set; }
    public int ActivityExecutionsSkippedCount { get; set; }
    public int ActivityExecutionsInterruptedCount { get; set; }

    public int ActivityArtefactsCount { get; set; }

    // Relationships
    public virtual ActivityEntity Ativity { get; set; } = null!;
    public virtual ActivityInitiatorEntity? Initiator { get; set; }
    /// <summary>
    /// null! only satisfies the nullable checks. A new entity has these collections null until
    /// something assigns them.
    /// </summary>
    public virtual ICollection<ActivityExecutionEntity> ActivityExecutions { get; set; } = null!;
    public virtual ICollection<ActivityArtefactEntity> ActivityArtifacts { get; set; } = null!;
}
