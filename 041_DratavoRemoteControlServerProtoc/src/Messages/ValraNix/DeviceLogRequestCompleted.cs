/*
 * Same two-Int32 layout as the capture-created message, under its own command code: a capture
 * activity id, then its type. Each is read and written in that order. A null reader or writer
 * throws ArgumentNullException.
 */
using System;
using Dratavo.Comm.Protocol;


namespace Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix
{
    /// <summary>
    ///     Contains information about the audit data.
    /// </summary>
    public class DeviceLogRequestCompleted : ValraNixMessage
    {
        public DeviceLogRequestCompleted()
            : base(SACmd.SacDeviceLogRequestCompleted)
        {
        }

        public int DeviceCaptureActivityId { get; set; }

        public int DeviceCaptureActivityType { get; set; }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            // Order must stay in step with SerializePayload: id first, then type.
            DeviceCaptureActivityId = reader.ReadInt32();
            DeviceCaptureActivityType = reader.ReadInt32();
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            writer.Write(DeviceCaptureActivityId);
            writer.Write(DeviceCaptureActivityType);
        }
    }
}
