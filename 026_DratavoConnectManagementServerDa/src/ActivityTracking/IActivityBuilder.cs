/*
 * Write side of an activity: identity flags, naming and timing are set-only, while ProgressState,
 * ResultState and ResultStateDescription are get-only, so state cannot be changed through this
 * interface.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public interface IActivityBuilder
    {
        Guid Id { get; }
        bool Aggregatable { set; }
        ActivityTypes Type { set; }
        string Name { set; }
        string ExternalIdText { set; }
        long? ExternalId { set; }
        ExternalObjectTypes ExternalType { set; }
        DateTimeOffset StartTime { set; }
        DateTimeOffset? EndTime { set; }
        ActivityTrackingProgressState ProgressState { get; }
        ActivityTrackingResultState ResultState { get; }
        string ResultStateDescription { get; }
    }
}
