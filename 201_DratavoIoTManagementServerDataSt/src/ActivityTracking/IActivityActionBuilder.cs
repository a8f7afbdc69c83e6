/*
 * Write-only surface for filling in one activity action. Callers can read back only its int Id and
 * can set every other field, including type, outside identity, nullable start and end times,
 * progress and result, but cannot read any of them back.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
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
