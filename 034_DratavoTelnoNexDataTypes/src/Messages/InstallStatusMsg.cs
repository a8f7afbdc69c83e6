/*
 * Carries install statuses for a device as a raw byte blob, preceded by a key string that holds
 * the device id under the key "ID".
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class InstallStatusMsg : Message
    {        
        public InstallStatusMsg() :
            base((int)MessageType.InstallStatus)
        {
        }

        [MessageLog]
        public string DeviceId { get; set; }

        [MessageLog]
        public byte[] Statuses { get; set; }

        public override void Clear()
        {
            base.Clear();

            DeviceId = null;
            Statuses = null;
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            var ks = new DratavoKeyString();

            // The read side looks up the same "ID" key, so both ends must use the same key name.
            ks.Set("ID", DeviceId);

            writer.Write(ks);
            writer.WriteBlob(Statuses);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            DratavoKeyString ks = reader.ReadKeyString();

            DeviceId = ks.GetString("ID");

            Statuses = reader.ReadBlob();
        }
    }
}
