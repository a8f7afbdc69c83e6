/*
 * Represents one target of an activity, identified by ActivityId plus Id, with the external object
 * it refers to, running counters of executions by state and of artefacts, and links to its
 * activity, initiator, executions and artefacts. The counter properties are the columns that
 * ActivityTargetTableDescriptor's counter query adds deltas to.
 */
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

public class ActivityTargetEntity : IActivityTarget, IActivityTargetBuilder
{
    public const string TableName = "ActivityTargets";

    public DateTimeOffset CreatedAt { get; set; }
    public Guid ActivityId { get; set; }
    public int Id { get; set; }

    public ActivityTargetTypes Type { get; set; }

    public string? Name { get; set; }

    public string? ExternalIdText { get; set; }
    public long? ExternalId { get; set; }
    public ExternalObjectTypes ExternalType { get; set; }

    //and counters
    public int ActivityExecutionsCount { get; set; }

    public int ActivityExecutionsInProgressCount { get; set; }

    public int ActivityExecutionsSucceededCount { get; set; }

    public int ActivityExecutionsFailedCount { get; set; }

    public int ActivityArtefactsCount { get; set; }

    // Relationships
    public virtual ActivityEntity Activity { get; set; } = null!;
    public virtual ActivityInitiatorEntity? Initiator { get; set; }
    /// <summary>
    /// Both collections start as null despite the non-nullable type and are only usable once
    /// something assigns them.
    /// </summary>
    public virtual ICollection<ActivityExecutionEntity> ActivityExecutions { get; set; } = null!;
    public virtual ICollection<ActivityArtefactEntity> ActivityArtifacts { get; set; } = null!;
}
