/*
 * Read-only view of an artefact recorded during an activity. It is keyed by the activity Guid and
 * may be tied to an action, target or execution through nullable int ids, each with its own Time.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public interface IActivityArtefact
    {
        Guid ActivityId { get; }
        int? ActivityActionId { get; }
        int? ActivityTargetId { get; }
        int? ActivityExecutionId { get; }

        int Id { get; }
        ActivityArtefactTypes Type { get; }
        string Name { get; }
        string ExternalIdText { get; }
        long? ExternalId { get; }
        ExternalObjectTypes ExternalType { get; }
        DateTimeOffset? Time { get; }
    }
}
