/*
 * Incoming rotation notice. The payload is a single compressed integer read into Rotation, which
 * stays 0 until a payload is deserialized. It is never serialized.
 */
using System;
using Dratavo.Comm.Protocol;


namespace Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix
{
    public class VideoRecordingRotation : ValraNixMessage
    {
        public uint Rotation { get; private set; }

        public VideoRecordingRotation()
            : base(SACmd.SacVideoRotation)
        {
            Rotation = 0;
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            Rotation = reader.ReadCompressedInt();
        }
    }
}
