using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// Reply carrying file data; its payload is relayed unchanged.
    /// </summary>
    public class DosGetFileDataResponseMessage : RemoteControlMessage
    {
        public DosGetFileDataResponseMessage()
            : base(MessageType.PC_DOS_GET_FILE_DATA)
        {
        }
    }
}
