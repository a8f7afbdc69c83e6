namespace Dratavo.Comm.Protocol.RemoteControl.Web.Messages
{
    /// <summary>
    /// The PC_INIT request a console sends to a device (embedded in StartRemoteControlMsg, or as the
    /// payload of the init RC message): the counterpart of <see cref="InitResponse"/>.
    /// Layout: size, code, inverted version bytes (as in the response), reserved byte, session flags,
    /// the two disable flags, then the extra key string while bytes remain.
    /// </summary>
    public sealed class InitRequest
    {
        private const ushort HeaderSize = 12;

        /// <summary>Key the device uses for the messages that follow.</summary>
        public byte Code { get; set; }
        public byte VerHigh { get; set; }
        public byte VerLow { get; set; }
        public uint SessionFlags { get; set; }
        public bool DisableUserDisplay { get; set; }
        public bool DisableUserInteraction { get; set; }
        public DratavoKeyString ExtraData { get; set; }

        public void Serialize(DratavoStreamWriter writer)
        {
            writer.Write(HeaderSize);
            writer.Write(Code);
            writer.Write((byte)~VerLow);
            writer.Write((byte)~VerHigh);
            writer.Write((byte)0);
            writer.Write(SessionFlags);
            writer.Write(DisableUserDisplay);
            writer.Write(DisableUserInteraction);
            writer.WriteDratavoString(ExtraData?.ToString());
        }

        public void Deserialize(DratavoStreamReader reader)
        {
            reader.ReadUInt16();
            Code = reader.ReadByte();
            VerLow = (byte)~reader.ReadByte();
            VerHigh = (byte)~reader.ReadByte();
            reader.ReadByte();
            SessionFlags = reader.ReadUInt32();
            DisableUserDisplay = reader.ReadBoolean();
            DisableUserInteraction = reader.ReadBoolean();
            ExtraData = null;
            if (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var keys = reader.ReadDratavoString();
                ExtraData = keys == null ? null : new DratavoKeyString(keys);
            }
        }
    }
}
