/*
 * Carries an alert in one of two wire layouts chosen by MsgType. A leading byte names the layout,
 * and SerializePayload and DeserializePayload then write or read a fixed field sequence for that
 * layout only. RaiseAlert carries the event id, device id, server id, log text and Macro. Alert
 * carries alert type and id, name, severity, device id, server id, status, time, logical id and
 * device name. Properties outside the chosen layout are neither sent nor overwritten on read, so
 * both methods must keep the same order in each case.
 */
using System;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class AlertMsg : Message
    {
        /// <summary>
        /// Each member's numeric value is sent as a single byte, so RaiseAlert is 0 and Alert is 1
        /// on the wire; reordering or inserting members changes what peers decode.
        /// </summary>
        public enum AlertMsgType
        {
            RaiseAlert,
            Alert
        }

        [MessageLog]
        public AlertMsgType MsgType { get; set; }

        [MessageLog]
        public string DeviceId { get; set; }

        [MessageLog]
        public string LogicalId { get; set; }

        [MessageLog]
        public string DeviceName { get; set; }

        [MessageLog]
        public byte AlertType { get; set; }

        [MessageLog]
        public int AlertId { get; set; }

        [MessageLog]
        public int EventId { get; set; }

        [MessageLog]
        public string Name { get; set; }

        public byte Severity { get; set; }
        public int ServerId { get; set; }
        public byte Status { get; set; }
        public DateTime Time { get; set; }
        public string Log { get; set; }
        public DratavoKeyString Macro { get; set; }

        #region Constructor
        public AlertMsg() : base((int)MessageType.Alert)
        {
        }
        #endregion

        #region Message overrides
        /// <summary>
        /// Only the reference-type properties are reset to null; numeric, enum and Time values keep
        /// their previous contents and are resent unless overwritten.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            DeviceId = null;
            LogicalId = null;
            DeviceName = null;
            Name = null;
            Log = null;
            Macro = null;
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write((byte)MsgType);

            // A MsgType outside the two cases writes only the type byte and no payload.
            switch (MsgType)
            {
                case AlertMsgType.RaiseAlert:
                    writer.Write(EventId);
                    writer.WriteDratavoString(DeviceId);
                    writer.Write(ServerId);
                    writer.WriteDratavoString(Log);
                    // Macro goes through the writer's key-string overload and is read back with
                    // ReadKeyString.
                    writer.Write(Macro);
                    break;

                case AlertMsgType.Alert:
                    writer.Write(AlertType);
                    writer.Write(AlertId);
                    writer.WriteDratavoString(Name);
                    writer.Write(Severity);
                    writer.WriteDratavoString(DeviceId);
                    writer.Write(ServerId);
                    writer.Write(Status);
                    writer.Write(Time);
                    writer.WriteDratavoString(LogicalId);
                    writer.WriteDratavoString(DeviceName);
                    break;
            }
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            // The type byte is read first because it decides which field sequence follows; an
            // unknown value reads nothing further.
            MsgType = (AlertMsgType)reader.ReadByte();

            switch (MsgType)
            {
                case AlertMsgType.RaiseAlert:
                    EventId = reader.ReadInt32();
                    DeviceId = reader.ReadDratavoString();
                    ServerId = reader.ReadInt32();
                    Log = reader.ReadDratavoString();
                    Macro = reader.ReadKeyString();
                    break;

                case AlertMsgType.Alert:
                    AlertType = reader.ReadByte();
                    AlertId = reader.ReadInt32();
                    Name = reader.ReadDratavoString();
                    Severity = reader.ReadByte();
                    DeviceId = reader.ReadDratavoString();
                    ServerId = reader.ReadInt32();
                    Status = reader.ReadByte();
                    Time = reader.ReadDateTime();
                    LogicalId = reader.ReadDratavoString();
                    DeviceName = reader.ReadDratavoString();
                    break;
            }
        }

        #endregion
    }
}
