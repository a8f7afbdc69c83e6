/*
 * Populates a top-level activity identified by a Guid. Its StartTime is non-nullable, so a value
 * is required. Progress, result state and description can be read but not set through this
 * interface.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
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
