/*
 * Asks for a text message to be shown on a list of devices, with a message type code, a display
 * time in seconds and whether offline devices are included. The device list is written item by
 * item as Dratavo strings and read back with the matching ReadList. Clear resets only Message and
 * Devices.
 */
using System.Collections.Generic;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class SendMessageToDevicesMsg : Message
    {
        public int TypeOfMessage { get; set; }
        public int DisplayTimeInSeconds { get; set; }
        [MessageLog]
        public string Message { get; set; }
        [MessageLog]
        public bool IncludeOfflineDevices { get; set; }
        [MessageLog]
        public List<string> Devices { get; set; }

        public SendMessageToDevicesMsg() : base(46)
        {
        }

        public override void Clear()
        {
            base.Clear();
            Message = null;
            Devices = null;
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(TypeOfMessage);
            writer.Write(DisplayTimeInSeconds);
            writer.WriteDratavoString(Message);
            // IncludeOfflineDevices comes after the list on the wire, so its position differs from
            // the property order.
            writer.Write(Devices, (w, i) => w.WriteDratavoString(i));
            writer.Write(IncludeOfflineDevices);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            TypeOfMessage = reader.ReadInt32();
            DisplayTimeInSeconds = reader.ReadInt32();
            Message = reader.ReadDratavoString();
            Devices = reader.ReadList(r => r.ReadDratavoString());
            IncludeOfflineDevices = reader.ReadBoolean();
        }
    }
}
