/*
 * Sends a device log line as a key/value string holding the device id, the text and a numeric log
 * id under short keys. Because the layout is keyed, the reader can detect a missing log-id entry,
 * and it then falls back to DefaultLogId instead of 0.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class RemoteControlLogMsg : Message
    {
        const string DeviceIdKey = "DevId";
        const string LogKey = "Msg";
        const string LogIdKey = "MsgId";
        const int DefaultLogId = 310;

        [MessageLog]
        public string DeviceId { get; set; }

        [MessageLog]
        public string Log { get; set; }

        [MessageLog]
        public int LogId { get; set; }

        public RemoteControlLogMsg() : base(101)
        { }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            var ks = new DratavoKeyString();
            ks[DeviceIdKey] = DeviceId;
            ks[LogKey] = Log;
            // All three keys are always written, so payloads from this writer always include a log
            // id.
            ks[LogIdKey] = LogId;
            writer.Write(ks);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            var ks = reader.ReadKeyString();
            DeviceId = ks.GetString(DeviceIdKey);
            Log = ks.GetString(LogKey);

            LogId = ks.Contains(LogIdKey) ? ks.GetInt32(LogIdKey, 0) : DefaultLogId;
        }
    }
}
