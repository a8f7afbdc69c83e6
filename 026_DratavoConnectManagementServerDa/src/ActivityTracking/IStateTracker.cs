/*
 * Write side for state updates, taking raw shorts for the enum fields; its eight members match the
 * eight columns of UpdateStateTableDescriptor, and Index is the only one that can also be read.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public interface IStateTracker
    {
        Guid ActivityId { set; }
        int? Index { get; set; }
        DateTimeOffset? StartTime { set; }
        DateTimeOffset? EndTime { set; }
        short? ProgressState { set; }
        short? ResultState { set; }
        string ResultStateDescription { set; }
        short? ResultCode { set; }
    }
}
