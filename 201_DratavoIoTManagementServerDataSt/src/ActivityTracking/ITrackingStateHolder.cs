/*
 * Read-only timing, progress and result state; StartTime and EndTime may both be null here, unlike
 * the required StartTime on executions.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public interface ITrackingStateHolder
    {
        DateTimeOffset? StartTime { get; }
        DateTimeOffset? EndTime { get; }
        ActivityTrackingProgressState ProgressState { get; }
        ActivityTrackingResultState ResultState { get; }
        string ResultStateDescription { get; }
    }
}
