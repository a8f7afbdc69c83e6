using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// Login request. Its wire order is user name, password, then a 32-bit timeout.
    /// </summary>
    public class LoginRequest : RemoteControlMessage
    {
        public LoginRequest()
            : base(MessageType.PC_LOGIN) { }

        /// <summary>
        /// User name
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Login timeout
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// De-serializes payload from reader to internal fields
        /// </summary>
        /// <param name="reader">reader to deserialize data from</param>
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            // Reads follow the same field order that SerializePayload writes. Changing one without
            // the other breaks the round trip.
            UserName = reader.ReadDratavoString();
            Password = reader.ReadDratavoString();
            Timeout = reader.ReadInt32();
        }

        /// <summary>
        /// Serializes payload from internal fields to writer
        /// </summary>
        /// <param name="writer">writer to serialize data into</param>
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(UserName);
            writer.Write(Password);
            writer.Write(Timeout);
        }
    }
}
