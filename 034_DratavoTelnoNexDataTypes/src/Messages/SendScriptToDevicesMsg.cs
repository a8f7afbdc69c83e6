/*
 * Sends one script to many devices. It carries the server id, script type, inventory and file ids,
 * origin and trigger codes, the managed flag, offline-device and status-reporting flags, the
 * script name and text, and the target device list. Fixed-size fields are written first, then the
 * two strings, then the list, and DeserializePayload reads them back in exactly that order. Clear
 * resets only Script and Devices, so numeric and flag fields keep their values on a reused
 * instance.
 */
using System.Collections.Generic;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class SendScriptToDevicesMsg : Message
    {
        [MessageLog]
        public int ServerId { get; set; }
        public string Script { get; set; }
        public ScriptType ScriptType { get; set; }
        public int ScriptInventoryId { get; set; }
        public int ScriptFileId { get; set; }
        public bool IsManaged { get; set; }
        [MessageLog]
        public bool IncludeOfflineDevices { get; set; }
        [MessageLog]
        public bool ReportScriptStatus { get; set; }
        [MessageLog]
        public string ScriptName { get; set; }
        [MessageLog]
        public int ScriptOrigin { get; set; }
        [MessageLog]
        public int ScriptTrigger { get; set; }
        [MessageLog]
        public List<string> Devices { get; set; }

        public SendScriptToDevicesMsg() : base(50)
        {
        }

        public override void Clear()
        {
            base.Clear();
            Script = null;
            Devices = null;
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(ServerId);
            // ScriptType travels as a 32-bit int and is cast back directly, so an unknown code
            // from a peer becomes an undefined enum value rather than an error.
            writer.Write((int)ScriptType);
            writer.Write(ScriptInventoryId);
            writer.Write(ScriptFileId);
            // ScriptOrigin and ScriptTrigger are sent before the boolean flags, which differs from
            // the property declaration order.
            writer.Write(ScriptOrigin);
            writer.Write(ScriptTrigger);
            writer.Write(IsManaged);
            writer.Write(IncludeOfflineDevices);
            writer.Write(ReportScriptStatus);
            writer.WriteDratavoString(ScriptName);
            writer.WriteDratavoString(Script);
            writer.Write(Devices, (w, i) => w.WriteDratavoString(i));
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            ServerId = reader.ReadInt32();
            ScriptType = (ScriptType)reader.ReadInt32();
            ScriptInventoryId = reader.ReadInt32();
            ScriptFileId = reader.ReadInt32();
            ScriptOrigin = reader.ReadInt32();
            ScriptTrigger = reader.ReadInt32();
            IsManaged = reader.ReadBoolean();
            IncludeOfflineDevices = reader.ReadBoolean();
            ReportScriptStatus = reader.ReadBoolean();
            ScriptName = reader.ReadDratavoString();
            Script = reader.ReadDratavoString();
            Devices = reader.ReadList(r => r.ReadDratavoString());
        }
    }
}
