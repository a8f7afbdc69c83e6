using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// Mouse event; its payload is relayed unchanged.
    /// </summary>
    public class MouseMessage : RemoteControlMessage
    {
        public MouseMessage()
            : base(MessageType.PC_MOUSE_EVENT)
        {
        }
    }
}
