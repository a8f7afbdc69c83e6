/*
 * Read-only target of an activity with its own int Id. It carries per-target tallies of
 * executions, split into total, in progress, succeeded and failed, plus a count of artefacts.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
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
