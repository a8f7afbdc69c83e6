using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// Request to delete a file on the device; its payload is relayed unchanged.
    /// </summary>
    public class DosDeleteFileMessage : RemoteControlMessage
    {
        public DosDeleteFileMessage()
            : base(MessageType.PC_DOS_DEL)
        {
        }
    }
}
