/*
 * Read-only record of an artefact in an activity; its action, target and execution links are each
 * a nullable int id, so an artefact can hang off any of them or straight off the activity.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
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
