/*
 * Read-only view of one action inside an activity, linked by ActivityId and identified by an int
 * Id. Besides timing and outcome it exposes counters for the targets, executions and artefacts
 * under the action, including a skipped-target count that IActivity does not carry.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public interface IActivityAction
    {
        Guid ActivityId { get; }
        int Id { get; }
        ActivityActionTypes Type { get; }
        string Name { get; }
        string ExternalIdText { get; }
        long? ExternalId { get; }
        ExternalObjectTypes ExternalType { get; }
        /// <summary>
        /// Nullable, unlike IActivity.StartTime, so an action can be reported without a start time.
        /// </summary>
        DateTimeOffset? StartTime { get; }
        DateTimeOffset? EndTime { get; }
        ActivityTrackingProgressState ProgressState { get; }
        ActivityTrackingResultState ResultState { get; }
        string ResultStateDescription { get; }
        int ActivityTargetsCount { get; }
        int ActivityTargetsSucceededCount { get; }
        int ActivityTargetsFailedCount { get; }
        int ActivityTargetsSkippedCount { get; }
        int ActivityExecutionsCount { get; }
        int ActivityExecutionsInProgressCount { get; }
        int ActivityExecutionsSucceededCount { get; }
        int ActivityExecutionsFailedCount { get; }
        int ActivityExecutionsSkippedCount { get; }
        int ActivityArtefactsCount { get; }
        int ActivityTargetsInterruptedCount { get; }
        int ActivityExecutionsInterruptedCount { get; }
    }
}
