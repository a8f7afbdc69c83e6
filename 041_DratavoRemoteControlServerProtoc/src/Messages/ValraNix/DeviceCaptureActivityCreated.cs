/*
 * Carries a device capture activity id and its type as two Int32 values. They are written and read
 * in the same order, so the message round-trips. A null reader or writer throws
 * ArgumentNullException.
 */
using System;
using Dratavo.Comm.Protocol;


namespace Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix
{
    /// <summary>
    ///     Contains information about the audit data.
    /// </summary>
    public class DeviceCaptureActivityCreated : ValraNixMessage
    {
        public DeviceCaptureActivityCreated()
            : base(SACmd.SacDeviceCaptureActivityCreated)
        {
        }

        public int DeviceCaptureActivityId { get; set; }

        public int DeviceCaptureActivityType { get; set; }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            // Order matters and must match SerializePayload: id first, then type.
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
