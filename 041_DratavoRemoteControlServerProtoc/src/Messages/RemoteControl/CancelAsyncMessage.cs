using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents the Cancel ASync Message.
    /// </summary>
    public class CancelAsyncMessage : RemoteControlMessage
    {
        /// <summary>
        /// It has no payload fields, so only the message type identifies the request.
        /// </summary>
        public CancelAsyncMessage()
            : base(MessageType.PC_CANCEL_ASYNC)
        {
        }
    }
}
