/*
 * Shared base for the agent dump-log request and response. It fixes the message type to
 * PC_AGENT_DUMP_LOG and puts the dump type first in the payload as one byte. Subclasses call these
 * methods before reading or writing their own fields.
 */
using System;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    public abstract class AgentDumpLogBaseMessage : RemoteControlMessage
    {
        protected AgentDumpLogBaseMessage()
            : base(MessageType.PC_AGENT_DUMP_LOG)
        {
        }

        public DumpLogMessageTypes DumpType { get; set; }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            // Only one byte is read or written, so an enum value above 255 would not survive a
            // round trip.
            DumpType = (DumpLogMessageTypes) reader.ReadByte();
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            writer.Write((byte) DumpType);
        }
    }
}
