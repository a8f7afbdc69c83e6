/*
 * Setter-only counterpart to IActivityExecution: callers read back only the int Id and write type,
 * identity, timing, progress and result. The link ids and artefact count of IActivityExecution
 * cannot be set here.
 */
using System;

namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public interface IActivityExecutionBuilder
    {
        int Id { get; }

        ActivityExecutionTypes Type { set; }
        string Name { set; }
        string ExternalIdText { set; }
        long? ExternalId { set; }
        ExternalObjectTypes ExternalType { set; }
        DateTimeOffset StartTime { set; }
        DateTimeOffset? EndTime { set; }
        ActivityTrackingProgressState ProgressState { set; }
        ActivityTrackingResultState ResultState { set; }
        string ResultStateDescription { set; }
    }
}
