/*
 * Sends pre-script, script and post-script text to one device, and can carry a response text with
 * a HasResponse flag, all in one fixed field sequence.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class SendScriptToDeviceMsg : Message
    {
        [MessageLog]
        public string DeviceId { get; set; }
        public string PreScript { get; set; }
        public string Script { get; set; }
        public string PostScript { get; set; }
        public bool HasResponse { get; set; }
        public string Response { get; set; }

        public SendScriptToDeviceMsg() : base(47)
        {
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(DeviceId);
            writer.WriteDratavoString(PreScript);
            writer.WriteDratavoString(Script);
            writer.WriteDratavoString(PostScript);
            // On the wire Response comes before HasResponse, the reverse of the property order;
            // the reader and writer must keep this sequence.
            writer.WriteDratavoString(Response);
            writer.Write(HasResponse);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            DeviceId = reader.ReadDratavoString();
            PreScript = reader.ReadDratavoString();
            Script = reader.ReadDratavoString();
            PostScript = reader.ReadDratavoString();
            Response = reader.ReadDratavoString();
            HasResponse = reader.ReadBoolean();
        }
    }
}
