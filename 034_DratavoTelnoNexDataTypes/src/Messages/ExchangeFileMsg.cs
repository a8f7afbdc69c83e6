/*
 * Carries a file exchange request: a device id, source and target file lists, a file count, the
 * direction, a destination kind and an optional response text. SerializePayload and
 * DeserializePayload must keep the same field order. The destination is written last, so a payload
 * that ends right after HasResponse still reads, with the destination set to Device.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class ExchangeFileMsg : Message
    {
        public enum ExchangeDestinationType
        {
            Device = 0,
            Ds = 1
        }

        public ExchangeFileMsg() :
            base((int)MessageType.ExchangeFile)
        {
        }

        [MessageLog]
        public string DeviceId { get; set; }

        [MessageLog]
        public string SourceFiles { get; set; }

        [MessageLog]
        public string TargetFiles { get; set; }

        [MessageLog]
        public int NumberOfFiles { get; set; }

        [MessageLog]
        public bool Upload { get; set; }

        public ExchangeDestinationType ExchangeDestination { get; set; }

        public bool HasResponse { get; set; }

        public string Response { get; set; }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(DeviceId);
            writer.WriteDratavoString(SourceFiles);
            writer.WriteDratavoString(TargetFiles);
            writer.WriteDratavoString(Response);
            writer.Write(NumberOfFiles);
            writer.Write(Upload ? 0 : 1);
            writer.Write(HasResponse);
            writer.Write((int)ExchangeDestination);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            DeviceId = reader.ReadDratavoString();
            SourceFiles = reader.ReadDratavoString();
            TargetFiles = reader.ReadDratavoString();
            Response = reader.ReadDratavoString();
            NumberOfFiles = reader.ReadInt32();
            Upload = reader.ReadInt32() == 0;
            HasResponse = reader.ReadBoolean();

            // The destination is optional trailing data. Comparing Position with Length needs a
            // seekable stream, and it stops the reader from reading past the end.
            if (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                ExchangeDestination = (ExchangeDestinationType)reader.ReadInt32();
            }
            else
            {
                ExchangeDestination = ExchangeDestinationType.Device;
            }
        }
    }
}
