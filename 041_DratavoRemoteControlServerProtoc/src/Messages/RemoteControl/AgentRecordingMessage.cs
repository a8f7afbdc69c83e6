using System;
using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// Agent-side recording command: the first payload byte is the command
    /// (<see cref="AgentRecordingMessageTypes"/>), as in the annotation messages.
    /// </summary>
    public class AgentRecordingMessage : RemoteControlMessage
    {
        public AgentRecordingMessage()
            : base(MessageType.PC_AGENT_RECORD)
        {
        }

        public AgentRecordingMessageTypes CommandId { get; set; }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            // Enum.ToObject accepts any byte, so a command byte with no named
            // AgentRecordingMessageTypes member is stored as that number rather than rejected.
            CommandId = (AgentRecordingMessageTypes)Enum.ToObject(typeof(AgentRecordingMessageTypes), reader.ReadByte());
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            // Exactly one payload byte is written, matching the single ReadByte in
            // DeserializePayload.
            writer.Write((byte)CommandId);
        }
    }

    public class AgentRecordingMessageStart : AgentRecordingMessage
    {
        /// <summary>
        /// DeserializePayload overwrites this preset command, so a received message reports the
        /// byte that was actually sent.
        /// </summary>
        public AgentRecordingMessageStart() { CommandId = AgentRecordingMessageTypes.StartRecording; }
    }

    public class AgentRecordingMessageStop : AgentRecordingMessage
    {
        public AgentRecordingMessageStop() { CommandId = AgentRecordingMessageTypes.StopRecording; }
    }

    public class AgentRecordingMessagePause : AgentRecordingMessage
    {
        public AgentRecordingMessagePause() { CommandId = AgentRecordingMessageTypes.PauseRecording; }
    }

    public class AgentRecordingMessageResume : AgentRecordingMessage
    {
        public AgentRecordingMessageResume() { CommandId = AgentRecordingMessageTypes.ResumeRecoridng; }
    }

    public class AgentRecordingMessageGet : AgentRecordingMessage
    {
        public AgentRecordingMessageGet() { CommandId = AgentRecordingMessageTypes.GetRecording; }
    }
}
