/*
 * Read-only view of one execution in an activity, optionally tied to an action and a target
 * through nullable ids. StartTime is required while EndTime is nullable, and the only counter it
 * carries is for artefacts.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public interface IActivityExecution
    {
        Guid ActivityId { get; }
        int? ActivityActionId { get; }
        int? ActivityTargetId { get; }
        int Id { get; }
        ActivityExecutionTypes Type { get; }
        string Name { get; }
        string ExternalIdText { get; }
        long? ExternalId { get; }
        ExternalObjectTypes ExternalType { get; }
        DateTimeOffset StartTime { get; }
        DateTimeOffset? EndTime { get; }
        ActivityTrackingProgressState ProgressState { get; }
        ActivityTrackingResultState ResultState { get; }
        string ResultStateDescription { get; }
        int ActivityArtefactsCount { get; }
    }
}
