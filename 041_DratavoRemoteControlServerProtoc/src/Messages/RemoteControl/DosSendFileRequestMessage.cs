using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents the Dos Send File Request Message. This message is sent from server to the client in a request to get the file path of the file being sent over from client to server.
    /// </summary>
    public class DosSendFileRequestMessage : RemoteControlMessage
    {
        /// <summary>
        /// Initializes an instance with the message type preset.
        /// </summary>
        public DosSendFileRequestMessage()
            : base(MessageType.PC_DOS_SEND_FILE)
        {
        }
    }
}
