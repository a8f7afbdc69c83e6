/*
 * Carries one server name as its whole payload, written and read as a single Dratavo string.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class PingServerMsg : Message
    {
        [MessageLog]
        public string ServerName { get; set; }

        public PingServerMsg() : base(29)
        {
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(ServerName);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            ServerName = reader.ReadDratavoString();
        }
    }
}
