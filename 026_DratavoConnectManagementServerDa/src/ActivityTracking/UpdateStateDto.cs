using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    /// <summary>
    /// State change of an activity, action or execution, written in bulk through
    /// UpdateStateTableDescriptor (declared nowhere else; written from that caller).
    /// </summary>
    public class UpdateStateDto : IStateTracker
    {
        public Guid ActivityId { get; set; }
        public int? Index { get; set; }
        public DateTimeOffset? StartTime { get; set; }
        public DateTimeOffset? EndTime { get; set; }
        public short? ProgressState { get; set; }
        public short? ResultState { get; set; }
        public string ResultStateDescription { get; set; }
        public short? ResultCode { get; set; }
        public int? ParentActionId { get; set; }
        public int? ParentTargetId { get; set; }
    }
}
