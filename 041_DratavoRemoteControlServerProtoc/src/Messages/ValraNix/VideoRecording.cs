/*
 * Video recording message whose two directions carry different fields. An incoming payload
 * supplies FileName and DeviceId as two strings. An outgoing payload sends AttachmentLink and
 * AttachmentName. Because of this, serializing and then deserializing does not restore the same
 * properties.
 */
using System;
using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix
{
    public class VideoRecording : ValraNixMessage
    {
        public VideoRecording()
            : base(SACmd.SacVideoRecording)
        {
        }

        public string FileName { get; set; }

        public string DeviceId { get; set; }

        public string AttachmentLink { get; set; }

        public string AttachmentName { get; set; }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            // FileName is read first, then DeviceId.
            FileName = reader.ReadDratavoString();
            DeviceId = reader.ReadDratavoString();
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            writer.Write(AttachmentLink);
            writer.Write(AttachmentName);
        }
    }
}
