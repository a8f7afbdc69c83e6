/*
 * Carries an arbitrary byte payload, tagged with a BinaryDataType, in an owned MemoryStream that
 * is sent as one blob. AddMessage appends serialized messages to that stream and GetNextMessage
 * reads them back through MessageFactory, so one instance can carry several messages. Clear
 * empties the stream for reuse, and Dispose releases it.
 */
using System;
using System.IO;
using System.Text.Json.Serialization;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.JsonConverters;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class BinaryDataMsg : Message, IDisposable
    {
        /// <summary>
        /// Sent as an Int32 of the member's position, so members must keep their order.
        /// </summary>
        public enum BinaryDataType
        {
            Unknown,
            RootCertificate,
            UserLogin,
            PrivateKey,
            Pfx,
            FileEncryptionKey,
            SspiData,
            StatsRequest,
            StatsReceived,
            DeviceStats,
            TnCStatRequest,
            TnCStatReceived,
            DeviceTnCStat,
            CombinedStatsReceived,
            DeviceCombinedStats,
            MessageTrain,
            WindowsClassicUserLogin,
        }

        [MessageLog]
        public BinaryDataType DataType { get; set; }

        [JsonConverter(typeof(StreamAsLengthJsonConverter))]
        public MemoryStream BinaryData { get; private set; }

        public BinaryDataMsg() : base((int)MessageType.BinaryData)
        {
            BinaryData = new MemoryStream();
        }

        public override void Clear()
        {
            base.Clear();
            DataType = BinaryDataType.Unknown;
            // SetLength(0) keeps the same stream object and discards its contents.
            BinaryData.SetLength(0);
        }

        /// <summary>
        /// Without a Connection, the default CommVersion and a null signing configuration are used.
        /// </summary>
        public void AddMessage(Message message) => AddMessage(message, Connection?.CommVersion ?? default, Connection?.SigningConfiguration);

        public void AddMessage(Message message, CommVersion commVersion) => AddMessage(message, commVersion, Connection?.SigningConfiguration);

        public void AddMessage(Message message, CommVersion commVersion, MessageSigningConfiguration configuration)
        {
            // Moving to the end first makes each call append after earlier messages, even if the
            // stream was rewound for reading.
            BinaryData.Position = BinaryData.Length;
            message.Serialize(BinaryData, commVersion, configuration);
        }

        public Message GetNextMessage()
        {
            // Every call hands over the same stream, so reading starts wherever its position
            // stands; DeserializePayload leaves it at 0.
            return MessageFactory.Deserialize(BinaryData, Connection?.SigningConfiguration);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write((int)DataType);
            // GetBuffer returns the whole internal buffer, which can be longer than the data, so
            // only Length bytes are written.
            writer.WriteBlob(BinaryData.GetBuffer(), 0, (int)BinaryData.Length);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            DataType = (BinaryDataType)reader.ReadInt32();
            var blob = reader.ReadBlob();
            if (blob != null)
            {
                BinaryData.Write(blob, 0, blob.Length);
            }
            // Rewinding leaves the stream ready for GetNextMessage to read from the start.
            BinaryData.Position = 0;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the managed path disposes the stream; there is no finalizer work.
                BinaryData.Dispose();
            }
        }
    }
}
