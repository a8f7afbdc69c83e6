using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class is used for build send messages and for parse send messages.
    /// </summary>
    internal class KeyboardSendMessage : RemoteControlMessage
    {
        /// <summary>
        /// Incoming plain key message whose payload is a single 32-bit key code.
        /// </summary>
        public KeyboardSendMessage()
            : base(MessageType.PC_SENDKEY) { }

        /// <summary>
        /// Virtual key code for sending
        /// </summary>
        public int Code { get; private set; }

        /// <summary>
        /// Deserializes payload from reader to internal fields
        /// </summary>
        /// <param name="reader">reader to deserialize data from</param>
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            Code = reader.ReadInt32();
        }
    }
}
