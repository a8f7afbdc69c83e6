/*
 * Debug message of type 4 that carries a command, a flag set and a subtype. These are followed by
 * a configuration string for the On command, or by a log text and an address for every other
 * command. LogMessage fills it with the JSON form of another message, and the serializer and
 * deserializer handle the fields in the same order.
 */
using System;

namespace Dratavo.Comm.Protocol
{
    public sealed class CommDebugMsg : Message
    {
        public CommDebugMsg() : base(4)
        {
            Clear(); // If not, the properties will not be set to default values in the object
        }

        public CommDebugMsg.DebugCommand Command { get; set; }

        public CommDebugMsg.DebugFlags Flags { get; set; }

        public CommDebugMsg.DebugSubType SubType { get; set; }

        public string Message { get; set; }

        public string Address { get; set; }

        public string Configuration { get; set; }

        public void LogMessage(Message msg)
        {
            this.Command = DebugCommand.Log;
            this.Message = msg.ToJsonString();
        }

        public void LogMessage(PocketMessage msg)
        {
            Command = DebugCommand.Log;
            Message = msg.ToJsonString();
        }

        public override void Clear()
        {
            base.Clear();
            // SubType is not reset here, so a reused message keeps its previous subtype, while a
            // new one starts at None.
            this.Command = DebugCommand.None;
            this.Flags = DebugFlags.None;
            this.Message = null;
            this.Address = null;
            this.Configuration = null;
        }

        // inherited
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            // Wire order is the command as one byte, then flags and subtype as 32-bit values, then
            // the strings; DeserializePayload must read in this order.
            writer.Write((byte)this.Command);
            writer.Write((uint) this.Flags);
            writer.Write((uint)this.SubType);

            // Only the On command carries Configuration; Message and Address are not written for
            // it.
            if (this.Command == DebugCommand.On)
            {
                writer.WriteDratavoString(this.Configuration);
            }
            else
            {
                writer.WriteDratavoString(this.Message);
                writer.WriteDratavoString(this.Address);
            }
        }

        // inherited
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            this.Command = (CommDebugMsg.DebugCommand)reader.ReadByte();
            this.Flags = (CommDebugMsg.DebugFlags)reader.ReadUInt32();
            this.SubType = (CommDebugMsg.DebugSubType)reader.ReadUInt32();

            if (this.Command == DebugCommand.On)
            {
                this.Configuration = reader.ReadDratavoString();
            }
            else
            {
                this.Message = reader.ReadDratavoString();
                this.Address = reader.ReadDratavoString();
            }
        }

        /// <summary>
        /// Numbered from 0 by position (On is 0, None is 5) and sent as a byte, so reordering the
        /// members changes the wire values.
        /// </summary>
        public enum DebugCommand
        {
            On,
            Off,
            Ack,
            Nak,
            Log,
            None,
        }

        [Flags]
        public enum DebugFlags : uint
        {
            None = 0,
            Error = 1,
            NoPulse = 4,
            Inbound = 8,
            Outbound = 16,
            PocketIn = 32,
            PocketOut = 64,
        }

        public enum DebugSubType : uint
        {
            None,      // For Backward Compatibility
            Comm,
            PocketComm,
        }
    }
}
