using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents the Dos Send File Data Request Message. The message is sent from client in order to request the file data being sent from Client to Server.
    /// </summary>
    public class DosSendFileDataRequestMessage : RemoteControlMessage
    {
        /// <summary>
        /// Initializes an instance with the message type preset.
        /// </summary>
        public DosSendFileDataRequestMessage()
            : base(MessageType.PC_DOS_SEND_FILE_DATA)
        {
        }
    }
}
