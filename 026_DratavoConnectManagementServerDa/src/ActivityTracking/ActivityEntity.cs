namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

/// <summary>
/// One tracked activity with running totals of its actions, targets, executions and artefacts.
/// </summary>
public class ActivityEntity : IActivity, IActivityBuilder
{
    public DateTimeOffset CreatedAt { get; set; }
    public Guid Id { get; set; }

    public bool Aggregatable { get; set; }

    public ActivityTypes Type { get; set; }

    public string? Name { get; set; }

    public string? ExternalIdText { get; set; }
    public long? ExternalId { get; set; }
    public ExternalObjectTypes ExternalType { get; set; }

    public DateTimeOffset StartTime { get; set; }
    /// <summary>
    /// Nullable while StartTime is not. The startup reset writes it for rows it finds still in
    /// progress.
    /// </summary>
    public DateTimeOffset? EndTime { get; set; }

    public ActivityTrackingProgressState ProgressState { get; set; }
    public ActivityTrackingResultState ResultState { get; set; }
    public string? ResultStateDescription { get; set; }
    public ActivityTrackingResultCode ResultCode { get; set; }

    //and counters
    public int ActivityActionsCount { get; set; }
    public int ActivityActionsInProgressCount { get; set; }
    public int ActivityActionsSucceededCount { get; set; }
    public int ActivityActionsFailedCount { get; set; }
    public int ActivityActionsInterruptedCount { get; set; }

    public int ActivityTargetsCount { get; set; }
    public int ActivityTargetsSucceededCount { get; set; }
    public int ActivityTargetsFailedCount { get; set; }
    public int ActivityTargetsInterruptedCount { get; set; }

    public int ActivityExecutionsCount { get; set; }
    public int ActivityExecutionsInProgressCount { get; set; }
    public int ActivityExecutionsSucceededCount { get; set; }
    public int ActivityExecutionsFailedCount { get; set; }
    public int ActivityExecutionsSkippedCount { get; set; }
    public int ActivityExecutionsInterruptedCount { get; set; }

    public int ActivityArtefactsCount { get; set; }

    // Relationships
    public virtual ActivityInitiatorEntity? Initiator { get; set; }
    /// <summary>
    /// The null-forgiving initialisers only quiet the nullable warning. The collections stay null
    /// until they are loaded or assigned.
    /// </summary>
    public virtual ICollection<ActivityActionEntity> ActivityActions { get; set; } = null!;
    public virtual ICollection<ActivityTargetEntity> ActivityTargets { get; set; } = null!;
    public virtual ICollection<ActivityExecutionEntity> ActivityExecutions { get; set; } = null!;
    public virtual ICollection<ActivityArtefactEntity> ActivityArtifacts { get; set; } = null!;
}
