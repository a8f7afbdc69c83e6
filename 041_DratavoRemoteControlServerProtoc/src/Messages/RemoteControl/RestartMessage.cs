using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// Restart request of the screen stream; its payload is relayed unchanged.
    /// </summary>
    public class RestartMessage : RemoteControlMessage
    {
        public RestartMessage()
            : base(MessageType.PC_RESTART)
        {
        }
    }
}
