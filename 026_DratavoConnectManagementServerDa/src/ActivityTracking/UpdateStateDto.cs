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

        /// <summary>
        /// Applies a later update of the same item over this one: every value the later update
        /// carries replaces the current one, values it leaves null are kept.
        /// </summary>
        public void Aggregate(UpdateStateDto later)
        {
            StartTime = later.StartTime ?? StartTime;
            EndTime = later.EndTime ?? EndTime;
            ProgressState = later.ProgressState ?? ProgressState;
            ResultState = later.ResultState ?? ResultState;
            ResultStateDescription = later.ResultStateDescription ?? ResultStateDescription;
            ResultCode = later.ResultCode ?? ResultCode;
            ParentActionId = later.ParentActionId ?? ParentActionId;
            ParentTargetId = later.ParentTargetId ?? ParentTargetId;
        }
    }
}
