using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// Changed part of the screen; it is decoded with the codec flags of the last full screen.
    /// </summary>
    public class DeltaScreenMessage : RemoteControlMessage
    {
        public DeltaScreenMessage()
            : base(MessageType.PC_DELTASCREEN)
        {
        }

        public byte CodecFlags { get; set; }
    }
}
