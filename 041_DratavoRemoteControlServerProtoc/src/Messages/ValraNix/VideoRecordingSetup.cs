/*
 * Incoming setup message. The constructor creates an empty VideoRecordingSkinData, and
 * deserialization fills that same instance from the payload. RecordingSkinSettings is therefore
 * never null, but holds defaults until a payload is read.
 */
using System;
using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix
{
    public class VideoRecordingSetup : ValraNixMessage
    {
        public VideoRecordingSkinData RecordingSkinSettings { get; private set; }

        public VideoRecordingSetup()
            : base(SACmd.SacVideoRecordingSetup)
        {
            RecordingSkinSettings = new VideoRecordingSkinData();
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            RecordingSkinSettings.Deserialize(reader);
        }
    }
}
