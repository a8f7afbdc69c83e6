/*
 * Notifies that a rule changed, with its id, type, activation state and start time, plus a stop
 * time guarded by HasStopTime. Both times are always written and read, and StopTime is sent even
 * when HasStopTime is false, so readers should check the flag first. Fields must stay in the same
 * order on both sides.
 */
using Dratavo.Comm.Protocol;
using System;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class RuleChangedNotifyMsg : Message
    {
        [MessageLog]
        public int RuleId { get; set; }
        [MessageLog]
        public int RuleType { get; set; }
        [MessageLog]
        public bool IsActivated { get; set; }
        public DateTime StartTime { get; set; }
        public bool HasStopTime { get; set; }
        public DateTime StopTime { get; set; }

        public RuleChangedNotifyMsg() : base(45)
        {
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(RuleId);
            writer.Write(RuleType);
            writer.Write(IsActivated);
            writer.Write(StartTime);
            writer.Write(HasStopTime);
            writer.Write(StopTime);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            RuleId = reader.ReadInt32();
            RuleType = reader.ReadInt32();
            IsActivated = reader.ReadBoolean();
            StartTime = reader.ReadDateTime();
            HasStopTime = reader.ReadBoolean();
            StopTime = reader.ReadDateTime();
        }
    }
}
