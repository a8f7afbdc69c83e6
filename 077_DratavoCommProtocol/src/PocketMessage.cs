using System;
using System.IO;
using System.IO.Compression;
using System.Net;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Message of the pocket (remote control) protocols. Frame: total length (int32, big-endian,
    /// header included), signature byte of the protocol family, message type (int32), flags byte
    /// (response, compressed, encrypted), error code (int32), then the payload. A compressed payload
    /// is raw DEFLATE data; an encrypted one is scrambled with the connection's one-byte key.
    /// Derived classes write their fields to <see cref="Payload"/> in <see cref="SerializePayload"/>
    /// and read them back in <see cref="DeserializePayload"/>.
    /// </summary>
    public abstract class PocketMessage : IDisposable
    {
        private const int HeaderLength = 14; // bytes before the payload

        private const int PeekLength = 9; // length, signature and type
        private const int CompressThreshold = 256;

        [Flags]
        private enum PocketFlags : byte
        {
            None = 0,
            Response = 0x01,
            Compressed = 0x02,
            Encrypted = 0x04
        }

        internal int messageType;

        protected PocketMessage(int messageType)
        {
            this.messageType = messageType;
        }

        /// <summary>
        /// Signature byte of the protocol family, the fifth byte of every frame.
        /// </summary>
        public abstract int Signature { get; }

        public bool IsResponse { get; set; }

        public int ErrorCode { get; set; }

        /// <summary>
        /// Whether the payload travelled compressed (set by <see cref="Deserialize"/> and
        /// <see cref="Serialize"/>).
        /// </summary>
        public bool IsCompressed { get; private set; }

        /// <summary>
        /// Uncompressed, decrypted payload.
        /// </summary>
        public MemoryStream Payload => InternalPayload ??= new MemoryStream();

        protected internal MemoryStream InternalPayload { get; set; }

        /// <summary>
        /// Reads the frame start without moving the stream: returns the signature byte and gives the
        /// total length and the type (-1 until the type has arrived); 0 when fewer than five bytes
        /// are there.
        /// </summary>
        public static int GetMessageInfo(Stream stream, out int length, out int type)
        {
            length = 0;
            type = -1;
            long available = stream.Length - stream.Position;
            if (available < 5)
            {
                return 0;
            }
            long start = stream.Position;
            try
            {
                length = stream.ReadInt32();
                int signature = stream.ReadByte();
                if (available >= PeekLength)
                {
                    type = stream.ReadInt32();
                }
                return signature;
            }
            finally
            {
                stream.Position = start;
            }
        }

        /// <summary>
        /// Refuses frame lengths shorter than the header or longer than the input limit.
        /// </summary>
        public static void CheckMessageLength(int length)
        {
            if (length < HeaderLength || length > CommEnvironment.MaxInputDataLength)
            {
                throw new InvalidDataException($"Invalid pocket message length {length}");
            }
        }

        /// <summary>
        /// Writes the frame. The payload is compressed when <paramref name="compression"/> is set and
        /// that makes it smaller, and scrambled when <paramref name="encryptionKey"/> is not zero.
        /// </summary>
        public MemoryStream Serialize(bool compression = true, byte encryptionKey = 0)
        {
            Payload.Position = 0;
            SerializePayload();
            var body = InternalPayload?.ToArray() ?? Array.Empty<byte>();

            var flags = IsResponse ? PocketFlags.Response : PocketFlags.None;
            IsCompressed = false;
            if (compression && body.Length > CompressThreshold)
            {
                using var compressed = new MemoryStream();
                using (var deflate = new DeflateStream(compressed, CompressionLevel.Fastest, true))
                {
                    deflate.Write(body, 0, body.Length);
                }
                if (compressed.Length < body.Length)
                {
                    body = compressed.ToArray();
                    flags |= PocketFlags.Compressed;
                    IsCompressed = true;
                }
            }
            if (encryptionKey != 0)
            {
                Scramble(body, encryptionKey);
                flags |= PocketFlags.Encrypted;
            }

            var result = new MemoryStream(HeaderLength + body.Length);
            using (var writer = new DratavoStreamWriter(result))
            {
                writer.Write(HeaderLength + body.Length);
                writer.Write((byte)Signature);
                writer.Write(messageType);
                writer.Write((byte)flags);
                writer.Write(ErrorCode);
                writer.Write(body);
            }
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Reads one whole frame from the stream and then the payload fields.
        /// </summary>
        public void Deserialize(Stream stream, byte decryptionKey = 0)
        {
            Clear();
            int length;
            PocketFlags flags;
            using (var reader = new DratavoStreamReader(stream))
            {
                length = reader.ReadInt32();
                CheckMessageLength(length);
                if (length > stream.Length - stream.Position + 4)
                {
                    throw new InvalidDataException("Incomplete pocket message");
                }
                int signature = reader.ReadByte();
                if (signature != Signature)
                {
                    throw new InvalidDataException($"Unexpected pocket message signature {signature}");
                }
                flags = ReadHeader(reader);
            }

            var body = new byte[length - HeaderLength];
            stream.ReadExactly(body, 0, body.Length);
            if ((flags & PocketFlags.Encrypted) != 0)
            {
                Scramble(body, decryptionKey);
            }
            if ((flags & PocketFlags.Compressed) != 0)
            {
                using var input = new MemoryStream(body);
                using var deflate = new DeflateStream(input, CompressionMode.Decompress);
                var output = new MemoryStream();
                deflate.CopyTo(output);
                body = output.ToArray();
            }

            InternalPayload = new MemoryStream(body, 0, body.Length, true, true);
            DeserializePayload();
        }

        /// <summary>
        /// Reads the header fields that follow the signature byte.
        /// </summary>
        protected void DeserializeHeader(DratavoStreamReader reader)
        {
            ReadHeader(reader);
        }

        private PocketFlags ReadHeader(DratavoStreamReader reader)
        {
            messageType = reader.ReadInt32();
            var flags = (PocketFlags)reader.ReadByte();
            ErrorCode = reader.ReadInt32();
            IsResponse = (flags & PocketFlags.Response) != 0;
            IsCompressed = (flags & PocketFlags.Compressed) != 0;
            return flags;
        }

        /// <summary>
        /// Writer over the emptied payload.
        /// </summary>
        protected DratavoStreamWriter GetPayloadWriter()
        {
            Payload.SetLength(0);
            return new DratavoStreamWriter(Payload);
        }

        /// <summary>
        /// Reader over the payload from its start.
        /// </summary>
        public DratavoStreamReader GetPayloadReader()
        {
            Payload.Position = 0;
            return new DratavoStreamReader(Payload);
        }

        protected virtual void SerializePayload()
        {
        }

        protected virtual void DeserializePayload()
        {
        }

        public virtual void Clear()
        {
            IsResponse = false;
            IsCompressed = false;
            ErrorCode = 0;
            InternalPayload?.Dispose();
            InternalPayload = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                InternalPayload?.Dispose();
                InternalPayload = null;
            }
        }

        private static void Scramble(byte[] data, byte key)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= key;
            }
        }
    }

    /// <summary>
    /// The message type number of a pocket message. It is an extension property so that inside
    /// derived message classes the simple name MessageType keeps meaning the enum of their
    /// protocol family, as in <c>base(MessageType.PC_ADMIN)</c>.
    /// </summary>
    public static class PocketMessageExtension
    {
        extension(PocketMessage message)
        {
            public int MessageType
            {
                get => message.messageType;
                set => message.messageType = value;
            }
        }
    }
}
