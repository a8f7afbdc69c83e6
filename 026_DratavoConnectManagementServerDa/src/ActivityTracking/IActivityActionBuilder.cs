/*
 * Write side of an activity action: every descriptive and state field is set-only and only Id can
 * be read back, so values cannot be read through this interface after they are set.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public interface IActivityActionBuilder
    {
        int Id { get; }
        ActivityActionTypes Type { set; }
        string Name { set; }
        string ExternalIdText { set; }
        long? ExternalId { set; }
        ExternalObjectTypes ExternalType { set; }
        DateTimeOffset? StartTime { set; }
        DateTimeOffset? EndTime { set; }
        ActivityTrackingProgressState ProgressState { set; }
        ActivityTrackingResultState ResultState { set; }
        string ResultStateDescription { set; }
    }
}
