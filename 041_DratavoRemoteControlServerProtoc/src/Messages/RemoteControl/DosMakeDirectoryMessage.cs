using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents the Dos Make Directory message. This message sent in order to create a directory on remote device.
    /// </summary>
    public class DosMakeDirectoryMessage : RemoteControlMessage
    {
        /// <summary>
        /// Initializes an instance with the message type preset.
        /// </summary>
        public DosMakeDirectoryMessage()
            : base(MessageType.PC_DOS_MKDIR)
        {
        }
    }
}
