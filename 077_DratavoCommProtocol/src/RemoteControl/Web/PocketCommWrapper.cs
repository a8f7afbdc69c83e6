using System.IO;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Dratavo.Comm.Protocol.RemoteControl.Web
{
    /// <summary>
    /// Holds the raw bytes of a device message and decodes the payload only when it is asked for,
    /// so messages can be passed on unchanged.
    /// </summary>
    internal sealed class PocketCommWrapper : PocketCommMsg
    {
        #region Fields

        private byte[] m_body;
        private byte m_decryptionKey;
        private bool m_msgLoaded;

        #endregion

        #region Constructors

        public PocketCommWrapper()
            : base(MessageType.PC_UNDEF)
        { }

        #endregion

        #region Instance methods

        /// <summary>
        /// Gets body length
        /// </summary>
        [JsonPropertyName("MessageLength")]
        public int Length => m_body?.Length ?? 0;

        public int DeserializeHeader(Stream stream)
        {
            Clear();

            var start = stream.Position;
            var length = 0;

            using (var reader = new DratavoStreamReader(stream))
            {
                // The length prefix counts the whole message including this header, since
                // Deserialize reads that many bytes from the same start.
                length = reader.ReadInt32();

                // apply some safety in case the data is corrupted
                if (length > stream.Length - start)
                    throw new SerializationException("Incomplete RC message");

                var marker = reader.ReadByte();
                if (marker != Signature)
                    throw new SerializationException($"Unknown RC message signature: 0x{marker:X2}");

                DeserializeHeader(reader);
            }

            // Only the header is read; the position goes back to the start so the caller can read
            // the full message.
            stream.Position = start;
            return length;
        }

        public void Deserialize(Stream stream, byte decryptionKey = 0)
        {
            var length = DeserializeHeader(stream);

            m_body = new byte[length];
            // A single Read can return fewer bytes than length on streams that deliver data in
            // parts; callers check completeness beforehand.
            stream.Read(m_body, 0, length);

            m_decryptionKey = decryptionKey;
            m_msgLoaded = false;
        }

        /// <summary>
        /// Raw serialization of cached message body
        /// If encryption/compression key changes or the message was loaded, LoadPayload is called 
        /// </summary>
        /// <param name="compression">when true, overrides the compression setting of the wrapped message</param>
        /// <param name="encryptionKey">when positive, overrides the encryption setting of the wrapped message</param>
        /// <returns></returns>
        public new MemoryStream Serialize(bool compression = true, byte encryptionKey = 0)
        {
            // The cached bytes are returned as they are only if the payload was never decoded and
            // the compression and encryption settings match those it arrived with.
            if (!m_msgLoaded && m_decryptionKey == encryptionKey && IsCompressed == compression)
                return new MemoryStream(m_body, 0, m_body.Length, false, true);

            LoadPayload();
            return base.Serialize(compression, encryptionKey);
        }

        public new DratavoStreamReader GetPayloadReader()
        {
            LoadPayload();

            return base.GetPayloadReader();
        }

        public void LoadPayload()
        {
            if (m_msgLoaded)
                return;

            // Set before decoding so a failed decode is not retried.
            m_msgLoaded = true;

            using var stream = new MemoryStream(m_body);
            base.Deserialize(stream, m_decryptionKey);
        }

        #endregion
    }
}
