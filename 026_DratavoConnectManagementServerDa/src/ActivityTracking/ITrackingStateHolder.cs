/*
 * Read side of tracking state with typed enums: where IStateTracker takes a short such as 2, this
 * exposes ActivityTrackingProgressState.Completed.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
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
