using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// Full screen image from the device. The first payload byte holds the codec flags
    /// (<see cref="ScreenDataFlags"/>) that the following delta screens use; the image follows.
    /// </summary>
    public class FullScreenMessage : RemoteControlMessage
    {
        public FullScreenMessage()
            : base(MessageType.PC_FULLSCREEN)
        {
        }

        public byte CodecFlags { get; set; }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            CodecFlags = reader.BaseStream.Length > 0 ? reader.ReadByte() : (byte)0;
        }
    }
}
