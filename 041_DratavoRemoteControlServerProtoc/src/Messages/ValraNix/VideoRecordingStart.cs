/*
 * Incoming start notice with three option flags, in the order mouse movement, mouse clicks, device
 * skin. Each flag is read as one byte, and any non-zero value means true. No serializer is
 * defined.
 */
using System;
using Dratavo.Comm.Protocol;


namespace Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix
{
    /// <summary>
    ///     Indicates that the agent has started video streaming.
    /// </summary>
    public class VideoRecordingStart : ValraNixMessage
    {
        public bool RecordMouseMovement { get; private set; }

        public bool RecordMouseClicks { get; private set; }

        public bool IncludeDeviceSkin { get; private set; }

        public VideoRecordingStart()
            : base(SACmd.SacVideoRecordingStart)
        {
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            // A byte of 2 or 255 also reads as true, not just 1.
            RecordMouseMovement = reader.ReadByte() != 0;
            RecordMouseClicks = reader.ReadByte() != 0;
            IncludeDeviceSkin = reader.ReadByte() != 0;
        }
    }
}
