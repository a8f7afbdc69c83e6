/*
 * Request that opens a tunnel session, made of device and user identity, token, stage, tunnel
 * session id, a flag word, target host and two booleans. There is a single layout with no optional
 * parts, so every field is written and read in the same fixed order. ExclusiveTunneling and
 * ForceTunneling are bits 0x01 and 0x02 of m_flags, which travels as one uint. Clear resets every
 * property except Token.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class StartTunnellingMsg : Message
    {
        /// <summary>
        /// Any other bits received in the flag word are kept and written back unchanged, because
        /// the whole word is read and written.
        /// </summary>
        private const uint FLAG_EXCLUSIVE_TUNNELING = 0x01;
        private const uint FLAG_FORCE_TUNNELING = 0x02;
        private uint m_flags;

        [MessageLog]
        public string DeviceId { get; set; }

        [MessageLog]
        public string UserName { get; set; }

        /// <summary>
        /// Unlike the identity fields, Token has no MessageLog attribute, and Clear does not reset
        /// it.
        /// </summary>
        public string Token { get; set; }

        [MessageLog]
        public int Stage { get; set; }

        [MessageLog]
        public int TunnelSessionId { get; set; }

        public bool ExclusiveTunneling
        {
            get { return Extension.TestBit(m_flags, FLAG_EXCLUSIVE_TUNNELING); }
            set { Extension.SetBit(ref m_flags, FLAG_EXCLUSIVE_TUNNELING, value); }
        }

        public bool ForceTunneling
        {
            get { return Extension.TestBit(m_flags, FLAG_FORCE_TUNNELING); }
            set { Extension.SetBit(ref m_flags, FLAG_FORCE_TUNNELING, value); }
        }

        [MessageLog]
        public string Host { get; set; }

        [MessageLog]
        public bool Ssl { get; set; }

        [MessageLog]
        public bool Ssh { get; set; }

        /// <summary>
        /// The header type is StartTunnelling (102).
        /// </summary>
        public StartTunnellingMsg()
            : base((int)MessageType.StartTunnelling)
        {
            Priority = MessageHeader.MessagePriority.High;
        }

        /// <summary>
        /// Token is not cleared here, so a reused instance keeps the previous token unless it is
        /// overwritten.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            Stage = 0;
            TunnelSessionId = 0;
            m_flags = 0;
            Host = null;
            Ssl = false;
            Ssh = false;
            DeviceId = null;
            UserName = null;
        }

        /// <summary>
        /// The order must match DeserializePayload field for field; a new field has to be added at
        /// the same position in both methods.
        /// </summary>
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(DeviceId);
            writer.WriteDratavoString(UserName);
            writer.WriteDratavoString(Token);
            writer.Write(Stage);
            writer.Write(TunnelSessionId);
            writer.Write(m_flags);
            writer.WriteDratavoString(Host);
            // Written with the writer's bool overload and read back with ReadBoolean.
            writer.Write(Ssl);
            writer.Write(Ssh);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            DeviceId = reader.ReadDratavoString();
            UserName = reader.ReadDratavoString();
            Token = reader.ReadDratavoString();
            Stage = reader.ReadInt32();
            TunnelSessionId = reader.ReadInt32();
            m_flags = reader.ReadUInt32();
            Host = reader.ReadDratavoString();
            Ssl = reader.ReadBoolean();
            Ssh = reader.ReadBoolean();
        }
    }
}
