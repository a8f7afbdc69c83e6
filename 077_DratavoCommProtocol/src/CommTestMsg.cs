/*
 * Test message of type 6, sent uncompressed, that asks the receiver to echo a payload of
 * ReturnPayloadSize bytes back on the same connection.
 */
using System;

using SD = System.IO.Compression;

namespace Dratavo.Comm.Protocol
{
	public class CommTestMsg : Message
	{
        /// <summary>
        /// Static, so the limit is shared by every instance.
        /// </summary>
        public static int MaxPayloadSize { get; set; } = CommEnvironment.MaxInputDataLength;

        public CommTestMsg() : base(6)
        {
            CompressionLevel = SD.CompressionLevel.NoCompression;
        }

        [MessageLog()]
        public int ReturnPayloadSize { get; set; }

        [MessageLog()]
        public ArraySegment<byte> Payload { get; set; }

        public override void Process()
        {
            // Sizes above MaxPayloadSize are rejected before any buffer is allocated.
            if (ReturnPayloadSize > MaxPayloadSize)
                throw new ArgumentOutOfRangeException(nameof(ReturnPayloadSize)
                    , $"ReturnPayloadSize {ReturnPayloadSize} exceeds the maximum allowed length of {MaxPayloadSize} bytes.");
            CompressionLevel = SD.CompressionLevel.NoCompression;
            // Reuses the received bytes when there are enough, otherwise allocates zeroed bytes.
            // With 100 bytes received, 40 returns the first 40 and 200 returns 200 new zero bytes;
            // 0 or less sends an empty payload.
            Payload = (ReturnPayloadSize > 0) ?
                (Payload.Count < ReturnPayloadSize ? new ArraySegment<byte>(new byte[ReturnPayloadSize]) : new ArraySegment<byte>(Payload.Array, Payload.Offset, ReturnPayloadSize)) :
                new ArraySegment<byte>();
            Connection.Send(this);
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(ReturnPayloadSize);
            writer.WriteBlob(Payload.Array, Payload.Offset, Payload.Count);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            ReturnPayloadSize = reader.ReadInt32();
            Payload = new ArraySegment<byte>(reader.ReadBlob());
        }
    }
}
