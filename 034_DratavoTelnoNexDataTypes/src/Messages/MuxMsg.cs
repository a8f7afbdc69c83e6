/*
 * Packs either a run of serialized messages or one binary blob into a single message addressed to
 * a Destination string. The get-only Payload stream is created once and reused. AddMessage appends
 * each message's serialized bytes at the end. AddBinaryPayload writes raw bytes only into an empty
 * buffer, and the two kinds cannot be mixed. On the wire the payload travels as a type code, the
 * destination and a blob. After receipt the stream is rewound, so GetNextMessage hands it to
 * MessageFactory.Deserialize from its current position.
 */
using System;
using System.IO;
using System.Text.Json.Serialization;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.JsonConverters;
using Dratavo.TelnoNex.DataTypes.Serialization;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    [JsonConverter(typeof(MuxMsgVpnJsonConverter))]
    public class MuxMsg : Message
    {
        public enum PayloadTypes
        {
            Message,
            Binary
        }

        /// <summary>
        /// Payload has no setter, so this stream is the instance's only buffer; Clear and
        /// AddMessage truncate it with SetLength instead of replacing it.
        /// </summary>
        public MuxMsg() : base(251)
        {
            Payload = new MemoryStream();
        }

        /// <summary>
        /// Kept as an int and compared against PayloadTypes; its default of 0 equals Message, so a
        /// fresh instance counts as a message payload.
        /// </summary>
        public int PayloadType { get; set; }
        public bool IsMessagePayload => PayloadType == (int)PayloadTypes.Message;
        public string Destination { get; set; }

        [JsonConverter(typeof(StreamAsLengthJsonConverter))]
        public MemoryStream Payload { get; }


        public override void Clear()
        {
            base.Clear();
            PayloadType = (int)PayloadTypes.Message;
            Destination = null;
            Payload.SetLength(0);
        }

        public void AddMessage(Message message)
        {
            // Without a connection this falls back to CommVersion 0 and a null signing
            // configuration.
            AddMessage(message, Connection?.CommVersion ?? 0, Connection?.SigningConfiguration);
        }

        public void AddMessage(Message message, CommVersion commVersion)
        {
            AddMessage(message, commVersion, Connection?.SigningConfiguration);
        }

        public void AddMessage(Message message, CommVersion commVersion, MessageSigningConfiguration configuration)
        {
            VerifyNullPayload();

            // Reached with the type set to Binary only when the buffer is empty, because
            // VerifyNullPayload throws otherwise; resetting the type lets the appended messages be
            // read back by GetNextMessage.
            if (!IsMessagePayload)
            {
                PayloadType = (int)PayloadTypes.Message;
                Payload.SetLength(0); //Clear the Payload Buffer
            }

            // Seeking to the end makes repeated calls append, and also keeps received content when
            // Position was left at 0 by DeserializePayload.
            Payload.Position = Payload.Length; //Write at end
            message.Serialize(Payload, commVersion, configuration);
        }

        public void AddBinaryPayload(byte[] payload)
        {
            // Only one binary write is allowed: any existing bytes, whether messages or binary,
            // make this throw.
            VerifyNullBinaryPayload();

            PayloadType = (int)PayloadTypes.Binary;
            Payload.Write(payload, 0, payload.Length);
        }

        public Message GetNextMessage()
        {
            // Returns null for binary payloads; otherwise deserializes from the stream's current
            // position.
            return IsMessagePayload ? MessageFactory.Deserialize(Payload, Connection?.SigningConfiguration) : null;
        }


        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            // The type code is narrowed to 16 bits and read back with ReadInt16, so field order
            // and widths here must match DeserializePayload.
            writer.Write((short)PayloadType);
            writer.WriteDratavoString(Destination);
            // GetBuffer returns the whole internal array, so the count is limited to Length to
            // leave out unused capacity.
            writer.WriteBlob(Payload.GetBuffer(), 0, (int)Payload.Length);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            PayloadType = reader.ReadInt16();
            Destination = reader.ReadDratavoString();

            var payload = reader.ReadBlob();
            // A null blob writes zero bytes; bytes are appended after whatever Payload already
            // holds, then the stream is rewound for GetNextMessage.
            Payload.Write(payload, 0, payload?.Length ?? 0);
            Payload.Position = 0;
        }

        private void VerifyNullPayload()
        {
            if (!IsMessagePayload && Payload.Length > 0)
            {
                throw new ArgumentException("Cant mix Message and Binary Payloads in single MuxMsg");
            }
        }

        private void VerifyNullBinaryPayload()
        {
            if (Payload.Length > 0)
            {
                throw new ArgumentException("Can't add multiply binary payloads to MuxMsg");
            }
        }
    }
}
