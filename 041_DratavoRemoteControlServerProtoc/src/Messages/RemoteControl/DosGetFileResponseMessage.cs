using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// Reply to a get-file request; its payload is relayed unchanged.
    /// </summary>
    public class DosGetFileResponseMessage : RemoteControlMessage
    {
        public DosGetFileResponseMessage()
            : base(MessageType.PC_DOS_GET_FILE)
        {
        }
    }
}
