/*
 * Carries a request about a single file for a device: a relative URL, a local file name, a token
 * and the direction, plus a status code, last write time, attributes and extra text. The payload
 * is a fixed sequence of nine fields with no optional parts. SerializePayload and
 * DeserializePayload must therefore list them in the same order and with the same types.
 */
using System;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class FileRequestMsg : Message
    {
        public FileRequestMsg() :
            base((int)MessageType.FileRequest)
        {
        }

        [MessageLog]
        public string DeviceId { get; set; }

        [MessageLog]
        public string RelativeUrl { get; set; }

        [MessageLog]
        public string LocalFileName { get; set; }

        [MessageLog]
        public string Token { get; set; }

        [MessageLog]
        public bool Upload { get; set; }

        [MessageLog]
        public int StatusCode { get; set; }

        [MessageLog]
        public DateTime LastWriteTimeUtc { get; set; }

        [MessageLog]
        public int FileAttributes { get; set; }

        [MessageLog]
        public string ExtraInfo { get; set; }

        public override void Clear()
        {
            base.Clear();

            // The chained assignment sets all five string properties to null in one statement.
            ExtraInfo = Token = LocalFileName = RelativeUrl = DeviceId = null;
            Upload = false;
            StatusCode = 0;
            LastWriteTimeUtc = default(DateTime);
            FileAttributes = 0;
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(DeviceId);
            writer.WriteDratavoString(RelativeUrl);
            writer.WriteDratavoString(LocalFileName);
            writer.WriteDratavoString(Token);
            writer.Write(Upload);
            writer.Write(StatusCode);
            // LastWriteTimeUtc goes through the writer's DateTime overload and comes back through
            // ReadDateTime, so both ends depend on that pair's encoding.
            writer.Write(LastWriteTimeUtc);
            writer.Write(FileAttributes);
            writer.WriteDratavoString(ExtraInfo);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            DeviceId = reader.ReadDratavoString();
            RelativeUrl = reader.ReadDratavoString();
            LocalFileName = reader.ReadDratavoString();
            Token = reader.ReadDratavoString();
            Upload = reader.ReadBoolean();
            StatusCode = reader.ReadInt32();
            LastWriteTimeUtc = reader.ReadDateTime();
            FileAttributes = reader.ReadInt32();
            ExtraInfo = reader.ReadDratavoString();
        }
    }
}
