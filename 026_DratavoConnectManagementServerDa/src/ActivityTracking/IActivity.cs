/*
 * Read-only view of one tracked activity: its Guid identity, an aggregatable flag, name and
 * external reference, timing, progress and result, plus roll-up counters for the actions, targets,
 * executions and artefacts recorded under it. Those child records point back to it through their
 * ActivityId Guid and carry int ids of their own. StartTime is required here, while EndTime is
 * nullable. The matching builder interface has setters for identity, naming and timing but only
 * getters for state.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public interface IActivity
    {
        Guid Id { get; }
        bool Aggregatable { get; }
        ActivityTypes Type { get; }
        string Name { get; }
        string ExternalIdText { get; }
        long? ExternalId { get; }
        ExternalObjectTypes ExternalType { get; }
        DateTimeOffset StartTime { get; }
        DateTimeOffset? EndTime { get; }
        ActivityTrackingProgressState ProgressState { get; }
        ActivityTrackingResultState ResultState { get; }
        string ResultStateDescription { get; }
        ActivityTrackingResultCode ResultCode { get; }
        int ActivityActionsCount { get; }
        int ActivityActionsInProgressCount { get; }
        int ActivityActionsSucceededCount { get; }
        int ActivityActionsFailedCount { get; }
        int ActivityTargetsCount { get; }
        int ActivityTargetsSucceededCount { get; }
        int ActivityTargetsFailedCount { get; }
        int ActivityExecutionsCount { get; }
        int ActivityExecutionsInProgressCount { get; }
        int ActivityExecutionsSucceededCount { get; }
        int ActivityExecutionsFailedCount { get; }
        int ActivityExecutionsSkippedCount { get; }
        int ActivityArtefactsCount { get; }
        int ActivityActionsInterruptedCount { get; }
        int ActivityTargetsInterruptedCount { get; }
        int ActivityExecutionsInterruptedCount { get; }
    }
}
