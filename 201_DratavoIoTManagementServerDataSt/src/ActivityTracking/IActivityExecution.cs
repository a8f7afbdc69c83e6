/*
 * Read-only record of one execution within an activity. It is linked to the activity by Guid and
 * optionally to an action and target by nullable ids. It carries a required StartTime, a nullable
 * EndTime, progress, result and ActivityArtefactsCount.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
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
