/*
 * Read-only view of one target inside an activity, with counters for the executions and artefacts
 * recorded against it. It carries no timing or state fields, only identity, external reference and
 * counters.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public interface IActivityTarget
    {
        Guid ActivityId { get; }
        int Id { get; }
        ActivityTargetTypes Type { get; }
        string Name { get; }
        string ExternalIdText { get; }
        long? ExternalId { get; }
        ExternalObjectTypes ExternalType { get; }
        int ActivityExecutionsCount { get; }
        int ActivityExecutionsInProgressCount { get; }
        int ActivityExecutionsSucceededCount { get; }
        int ActivityExecutionsFailedCount { get; }
        int ActivityArtefactsCount { get; }
    }
}
