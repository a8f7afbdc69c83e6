/*
 * Connection rebalance message carrying a server id, a device count and a DratavoKeyString of
 * server priorities, written and read in that fixed order. The priority object is created in the
 * constructor and reused: Clear empties it, and deserialization fills it in place instead of
 * replacing it.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class ServerConnectionRebalanceMsg : Message
    {
        public ServerConnectionRebalanceMsg() : base((int)MessageType.ServerConnectionRebalance)
        {
            ServerPriority = new DratavoKeyString();
        }

        [MessageLog]
        public int ServerId { get; set; }

        [MessageLog]
        public int NumberOfDeviceToDiscount { get; set; }

        [MessageLog]
        public DratavoKeyString ServerPriority { get; set; }

        public override void Clear()
        {
            base.Clear();
            // Calls Clear on the current instance, so ServerPriority must not have been set to
            // null through its public setter.
            ServerPriority.Clear();
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(ServerId);
            writer.Write(NumberOfDeviceToDiscount);
            writer.Write(ServerPriority);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            ServerId = reader.ReadInt32();
            NumberOfDeviceToDiscount = reader.ReadInt32();
            // The key string arrives as one Dratavo string and is loaded into the existing object.
            ServerPriority.Deserialize(reader.ReadDratavoString());
        }
    }
}
