using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.TelnoNex.PerfMetrics;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// This class encapsulates the core message fields and provides all the facilities needed for serialization and deserialization.
    /// </summary>
    public class Message : MessageHeader
    {
        /// <summary>
        /// Payloads of at most this many bytes are never compressed; both serializers clear
        /// IsCompressed at or below it.
        /// </summary>
        internal const int MaxBufferLengthOnStack = 32768;
        private const int CompressThreshold = 1024;
        /// <summary>
        /// 16 KiB. This is the deflate block size used to allow size headroom on receive and the
        /// largest copy buffer in CopyBounded.
        /// </summary>
        private const int CompressBlockSize = 0x4000;
        /// <summary>
        /// Extra bytes allowed per deflate block when a compressed payload is larger than its
        /// declared uncompressed length.
        /// </summary>
        private const int CompressBlockOverheadMax = 5;
        /// <summary>
        /// An AsyncLocal value flows into async calls started after it is set. A value set inside
        /// such a call does not flow back to the caller.
        /// </summary>
        private static readonly AsyncLocal<IReadOnlyDictionary<string, string>> msgProperties = new AsyncLocal<IReadOnlyDictionary<string, string>>();

        /// <summary>
        /// Gets or sets a dictionary of user defined message metadata properties which will consume no message body budget.
        /// </summary>
        /// <returns>The current async context value.</returns>
        public static IReadOnlyDictionary<string, string> CurrentProperties
        {
            get { return msgProperties.Value; }
            set { msgProperties.Value = value;  }
        }

        private static readonly Lazy<PerformanceTracer.Counter> perfTraceMessageSign = new Lazy<PerformanceTracer.Counter>(() => PerformanceTracer.Current.GetOrAdd("message.sign"));
        /// <summary>
        /// Ref struct, so it lives only on the stack inside Deserialize. Dispose must run
        /// (Deserialize calls it in finally) to leave the outer stream just past the message and to
        /// undo any length change.
        /// </summary>
        private readonly ref struct PayloadWrapper
        {
            private static readonly byte[] emptyBuffer = Array.Empty<byte>();
            private readonly MemoryStream memoryStream;
            private readonly Stream seekableStream;
            private readonly ReadOnlyStream readOnlyStream;
            private readonly long? originalSeekableStreamLength;

            /// <summary>
            /// Picks the cheapest way to expose exactly payloadLength bytes at the current
            /// position. The first matching branch wins.
            /// </summary>
            public PayloadWrapper(Stream stream, int payloadLength, bool encrypted = false, int encryptionKey = 0)
            {
                memoryStream = null;
                seekableStream = null;
                readOnlyStream = null;
                originalSeekableStreamLength = null;

                if (encrypted)
                {
                    // Decryption runs in place on the segment returned by ReadBytes. The read-only
                    // MemoryStream then covers only that segment.
                    var decrypted = stream.ReadBytes(payloadLength);
                    DecryptBuffer(decrypted.Array, decrypted.Offset, payloadLength, (byte)encryptionKey);
                    memoryStream = new MemoryStream(decrypted.Array, decrypted.Offset, decrypted.Count, false, true);
                }
                else if (payloadLength == (int)(stream.Length - stream.Position))
                {
                    seekableStream = stream; // the remainder of this stream is payload
                }
                else if (stream is PagedMemoryStream)
                {
                    seekableStream = stream; // PagedMemoryStream supports tricks to wrap multiple streams as one
                    originalSeekableStreamLength = stream.Length;
                    // The length is cut to the payload end so readers stop there. Dispose restores
                    // the saved length.
                    stream.SetLength(stream.Position + payloadLength);
                }
                else if (stream.TryGetBuffer(payloadLength, out var buffer))
                {
                    memoryStream = new MemoryStream(buffer.Array, buffer.Offset, buffer.Count, false, true);
                }
                else
                {
                    // Last resort: a stream view limited to payloadLength bytes of the source.
                    readOnlyStream = new ReadOnlyStream(stream, payloadLength);
                }
            }

            /// <summary>
            /// Null only for a default wrapper, which Deserialize* return when the message has no
            /// payload bytes.
            /// </summary>
            public Stream Payload => seekableStream ?? memoryStream ?? (Stream)readOnlyStream;

            public bool Verify(MessageSigningConfiguration configuration, byte[] signature)
            {
                // With no verify key configured, every message passes, whether or not it carries a
                // signature.
                if (configuration?.VerifyKey == null)
                {
                    return true;
                }

                // A verify key is set but the sender did not sign, so the message is rejected.
                if (signature == null)
                {
                    return false;
                }

                // Captured before VerifyData reads the stream to its end, so payload parsing can
                // start again from the same place.
                var position = seekableStream?.Position;
                var payload = Payload;
                // With no payload the signature is checked against zero bytes.
                var result = payload != null
                    ? configuration.VerifyKey.VerifyData(payload, signature, configuration.HashAlgorithm, configuration.SignaturePadding)
                    : configuration.VerifyKey.VerifyData(emptyBuffer, signature, configuration.HashAlgorithm, configuration.SignaturePadding);

                if (position.HasValue)
                {
                    // If we started reading this message from the middle of a stream we must restore the position
                    seekableStream.Position = position.Value;
                }
                else
                {
                    // Otherwise rewind the payload stream
                    if (payload != null)
                    {
                        // Position 0 is the payload start for the MemoryStream and ReadOnlyStream
                        // views.
                        payload.Position = 0;
                    }
                }

                return result;
            }

            /// <summary>
            /// Output goes to a paged stream rewound to 0. A compressed length of 0 means the whole
            /// payload view is read.
            /// </summary>
            public Stream Decompress(int decompressLength, bool nowrap)
            {
                var payload = Payload;
                var decompressed = new PagedMemoryStream(SohBufferManager.Instance);
                Message.Decompress(decompressed, payload, 0, decompressLength, false, nowrap);
                decompressed.Position = 0;
                return decompressed;
            }

            public void Dispose()
            {
                if (readOnlyStream != null)
                {
                    // Seeking to the end consumes any unread payload so the source stream ends up
                    // past the message.
                    readOnlyStream.Seek(0, SeekOrigin.End);
                    readOnlyStream.Dispose();
                }
                else if (seekableStream != null)
                {
                    // seek to the end to avoid any outstanding reads when using wrapped streams
                    seekableStream.Seek(0, SeekOrigin.End);

                    if (originalSeekableStreamLength.HasValue)
                    {
                        seekableStream.SetLength(originalSeekableStreamLength.Value);
                    }
                }
                else
                {
                    // MemoryStream doesn't have any unmanaged resources, but still directly access the field in case
                    // derived implementations relies on such behavior
                    memoryStream?.Dispose();
                }
            }
        }

        public CompressionLevel CompressionLevel { get; set; } = CompressionLevel.Fastest;

        /// <summary>
        /// TimeStamp is set at construction and again by Clear and after each Deserialize.
        /// </summary>
        protected Message(int type) : base(type)
        {
            TimeStamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Gets the communication connection associated with this request message.
        /// </summary>
        [JsonIgnore]
        public ICommConnection Connection { get; set; }

        /// <summary>
        /// Gets the time stamp for this message. This field is currently updated before
        /// serialization and after deserialization. However, it is readonly and does not
        /// participate in serialization.
        /// </summary>
        [MessageLog]
        public DateTime TimeStamp { get; private set; }

        [Obsolete("Replaced by the new property CompressionLevel")]
        [JsonIgnore]
        public bool Compression
        {
            get
            {
                return IsCompressed;
            }
            set
            {
                EnableFlags(MessageFlags.IsCompressed, value);
            }
        }

        [Obsolete("GZIP is no more in use")]
        [JsonIgnore]
        public bool GzipCompression
        {
            get
            {
                return IsGzipCompressed;
            }
            set
            {
                EnableFlags(MessageFlags.IsGzipCompressed, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the message has been compressed by sender.
        /// </summary>
        [Obsolete("Replaced by the new property CompressionLevel")]
        [JsonIgnore]
        public bool Precompressed { get; set; }

        /// <summary>
        /// Gets the message length in the packet.
        /// This is different from MessageLen field as the former is the
        /// length of full message while the latter is payload only.
        /// </summary>
        [MessageLog(Name = "Length")]
        public int MessageLength { get; internal set; }

        [JsonIgnore]
        internal bool IsReceived { get; set; }

        /// <summary>
        /// Returns the stream that has compressed data in "stream".
        /// </summary>
        /// <param name="stream">Source stream that needs to be compressed.</param>
        /// <param name="useGzip">True to enable GZIP format and false to use DEFLATE instead.</param>
        /// <param name="level">The compression level to use</param>
        /// <param name="nowrap">No header/footer wrapping, only applies to DEFLATE.</param>
        /// <returns>Resulting compress stream</returns>
        public static MemoryStream Compress(Stream stream, bool useGzip = false, CompressionLevel level = CompressionLevel.Fastest, bool nowrap = false)
        {
            var result = new MemoryStream();
            Compress(result, stream, useGzip, level, nowrap);
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Writes compressed data in "stream" to "compressed".
        /// </summary>
        /// <param name="compressed">Destination stream for compressed result.</param>
        /// <param name="stream">Source stream that needs to be compressed.</param>
        /// <param name="useGzip">True to enable GZIP format and false to use DEFLATE instead.</param>
        /// <param name="level">The compression level to use</param>
        /// <param name="nowrap">No header/footer wrapping, only applies to DEFLATE.</param>
        public static void Compress(Stream compressed, Stream stream, bool useGzip = false, CompressionLevel level = CompressionLevel.Fastest, bool nowrap = false)
        {
            if (compressed == null)
            {
                throw new ArgumentNullException("compressed");
            }
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (useGzip)
            {
                // leaveOpen is true so the destination survives. Disposing the compressor flushes
                // its final block.
                using (var deflate = new GZipStream(compressed, level, true))
                {
                    deflate.CopyFrom(stream);
                }
            }
            else if (nowrap)
            {
                // Raw deflate with no header or trailer; Comm 1.1 payloads use this form.
                using (var deflate = new DeflateStream(compressed, level, true))
                {
                    deflate.CopyFrom(stream);
                }
            }
            else
            {
                // A two-byte header goes before the raw deflate data and a four-byte checksum
                // after it. These are the 6 bytes that the wrapped Decompress paths strip.
                compressed.WriteByte(0x58);
                compressed.WriteByte(0x85);
                // All remaining input is read into one segment, because it feeds both the
                // compressor and the checksum below.
                var segment = stream.ReadBytes((int)(stream.Length - stream.Position));
                var buffer = segment.Array;

                var offset = segment.Offset;
                // The deflate stream must be disposed, flushing its last block, before the trailer
                // is appended.
                using (var deflate = new DeflateStream(compressed, level, true))
                {
                    deflate.Write(buffer, offset, segment.Count);
                }

                // Adler-32 over the uncompressed bytes; 65521 is its modulus.
                uint a = 1;
                uint b = 0;
                for (int i = 0; i < segment.Count; i++)
                {
                    a = (a + buffer[i + offset]) % 65521;
                    b = (b + a) % 65521;
                }

                // For empty input a=1 and b=0, so the hash is 1 and the trailer bytes are 00 00 00
                // 01.
                var hash = ((int)b << 16) + (int)a;
                // Converting to network order before GetBytes gives big-endian trailer bytes on
                // any host.
                compressed.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(hash)), 0, 4);
            }
        }

        /// <summary>
        /// Pull the data in the buffer and decompress it to return a new MemoryStream.
        /// </summary>
        /// <param name="buffer">Compressed data byte array</param>
        /// <param name="offset">Offset in the byte array to start reading compressed data</param>
        /// <param name="length">Length of the compressed data</param>
        /// <param name="decompressedLength">Length of the final decompressed data if known beforehand</param>
        /// <param name="useGzip">True to decompress by GZIP and false to use DEFLATE instead.</param>
        /// <param name="nowrap">No header/footer wrapping, only applies to DEFLATE.</param>
        /// <returns>Stream object that holds decompressed data</returns>
        public static MemoryStream Decompress(byte[] buffer, int offset, int length, int decompressedLength = 0, bool useGzip = false, bool nowrap = false)
        {
            // decompressedLength only presizes the result. Zero is allowed.
            var result = new MemoryStream(decompressedLength);
            Decompress(result, buffer, offset, length, useGzip, nowrap);
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Pull the compressed data in the buffer and writes the decompressed stream to output.
        /// </summary>
        /// <param name="stream">Destination stream to write decompressed data to.</param>
        /// <param name="buffer">Compressed data byte array</param>
        /// <param name="offset">Offset in the byte array to start reading compressed data</param>
        /// <param name="length">Length of the compressed data</param>
        /// <param name="useGzip">True to decompress by GZIP and false to use DEFLATE instead.</param>
        /// <param name="nowrap">No header/footer wrapping, only applies to DEFLATE.</param>
        public static void Decompress(Stream stream, byte[] buffer, int offset, int length, bool useGzip = false, bool nowrap = false)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (useGzip)
            {
                using (var input = new MemoryStream(buffer, offset, length, false, true))
                using (var deflate = new GZipStream(input, CompressionMode.Decompress, true))
                {
                    stream.CopyFrom(deflate);
                }
            }
            else
            {
                if (!nowrap)
                {
                    // The wrapped form needs at least its 2-byte header and 4-byte trailer.
                    if (length < 6)
                    {
                        throw new ArgumentException("Not enough data to decompress.");
                    }
                    // The 2 header bytes are skipped and the 4 trailer bytes are left out of the
                    // deflate input.
                    offset += 2;
                    length -= 6;
                }

                using (var input = new MemoryStream(buffer, offset, length, false, true))
                using (var deflate = new DeflateStream(input, CompressionMode.Decompress, true))
                {
                    stream.CopyFrom(deflate);
                }
            }
        }

        /// <summary>
        /// Pull the data in the source stream and decompress it to return a new stream.
        /// </summary>
        /// <param name="compressed">Compressed data stream</param>
        /// <param name="compressedPayloadLength">How much data will be read from the compressed data stream</param>
        /// <param name="decompressedLength">Length of the final decompressed data if known beforehand</param>
        /// <param name="useGzip">True to decompress by GZIP and false to use DEFLATE instead.</param>
        /// <param name="nowrap">No header/footer wrapping, only applies to DEFLATE.</param>
        /// <returns>Stream object that holds decompressed data</returns>
        public static MemoryStream Decompress(Stream compressed, int compressedPayloadLength = 0, int decompressedLength = 0, bool useGzip = false, bool nowrap = false)
        {
            // The arguments are passed as compressedPayloadLength, then 0 for decompressedLength,
            // which leaves the output copy unbounded.
            var result = new MemoryStream(decompressedLength);
            Decompress(result, compressed, compressedPayloadLength, 0, useGzip, nowrap);
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Pull the compressed data from the source stream and writes the decompressed stream to output.
        /// </summary>
        /// <param name="stream">Destination stream to write decompressed data to.</param>
        /// <param name="compressed">Compressed data stream, caller must ensure there are enough data remained in the stream</param>
        /// <param name="compressedPayloadLength">How much data will be read from the compressed data stream</param>
        /// <param name="decompressedLength">Length of the final decompressed data if known beforehand</param>
        /// <param name="useGzip">True to decompress by GZIP and false to use DEFLATE instead of GZIP.</param>
        /// <param name="nowrap">No header/footer wrapping, only applies to DEFLATE.</param>
        public static void Decompress(Stream stream, Stream compressed, int compressedPayloadLength = 0, int decompressedLength = 0, bool useGzip = false, bool nowrap = false)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (compressed == null)
            {
                throw new ArgumentNullException("compressed");
            }

            // Everything from the current position to the end is an upper bound on what can be
            // read. It is cast to int, so sources are assumed below 2 GiB.
            var availLength = (int)(compressed.Length - compressed.Position); // to be read upper bound

            // Zero or negative means "use all remaining bytes". Asking for more than remains
            // throws.
            if (compressedPayloadLength <= 0)
            {
                compressedPayloadLength = availLength;
            }
            else if (compressedPayloadLength > availLength)
            {
                throw new ArgumentException("Not enough data to decompress.");
            }

            if (decompressedLength > 0 && stream is MemoryStream memoryStream)
            {
                // Capacity grows by decompressedLength on top of what the stream already holds.
                memoryStream.Capacity += decompressedLength;
            }

            if (useGzip)
            {
                // The stream is wrapped only when the compressed data stops before the end of the
                // source, so the decompressor cannot read past it.
                using (var input = compressedPayloadLength < availLength ? new ReadOnlyStream(compressed, compressedPayloadLength) : null)
                using (var deflate = new GZipStream(input ?? compressed, CompressionMode.Decompress, true))
                {
                    stream.CopyFrom(deflate);
                }
            }
            else
            {
                if (!nowrap)
                {
                    if (compressedPayloadLength < 6)
                    {
                        throw new ArgumentException("Not enough data to decompress.");
                    }
                    // Moves past the two-byte header. The length then excludes the header and the
                    // four-byte trailer.
                    compressed.Position += 2;
                    compressedPayloadLength -= 6;
                }

                using (var input = compressedPayloadLength < availLength ? new ReadOnlyStream(compressed, compressedPayloadLength) : null)
                using (var deflate = new DeflateStream(input ?? compressed, CompressionMode.Decompress, true))
                {
                    // When decompressedLength is positive, output beyond it throws rather than
                    // growing without limit.
                    CopyBounded(stream, deflate, decompressedLength);
                    if (!nowrap)
                    {
                        // Steps over the four-byte trailer so the source is left after the
                        // compressed block.
                        compressed.Position += 4;
                    }
                }
            }
        }

        /// <summary>
        /// Serializes this message to a MemoryStream for packet transmission.
        /// </summary>
        /// <returns>The MemoryStream containing the serialized message.</returns>
        public MemoryStream Serialize()
        {
            return Serialize(CommVersion.Undefined);
        }

        /// <summary>
        /// Serializes this message to a MemoryStream for packet transmission.
        /// </summary>
        /// <param name="commVersion">indicate the desired COMM version to be used when serializing this message.</param>
        /// <returns>The MemoryStream containing the serialized message.</returns>
        public MemoryStream Serialize(CommVersion commVersion)
        {
            var result = new MemoryStream();
            Serialize(result, commVersion);
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Serializes this message to a stream for packet transmission.
        /// </summary>
        /// <param name="stream">The stream where the serialized data is written.</param>
        public void Serialize(Stream stream)
        {
            Serialize(stream, CommVersion.Undefined, null);
        }

        /// <summary>
        /// Serializes this message to a stream for packet transmission.
        /// </summary>
        /// <param name="stream">The stream where the serialized data is written.</param>
        /// <param name="commVersion">indicate the desired COMM version to be used when serializing this message.</param>
        public void Serialize(Stream stream, CommVersion commVersion)
        {
            Serialize(stream, commVersion, null);
        }

        /// <summary>
        /// Serializes this message to a stream for packet transmission.
        /// </summary>
        /// <param name="stream">The stream where the serialized data is written.</param>
        /// <param name="commVersion">indicate the desired COMM version to be used when serializing this message.</param>
        /// <param name="signingConfiguration">the message signing configuration to use</param>
        public void Serialize(Stream stream, CommVersion commVersion, MessageSigningConfiguration signingConfiguration)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // The encrypted flag is always cleared on send; nothing in the serializers encrypts.
            EnableFlags(MessageFlags.IsEncrypted, false);

            if (commVersion == CommVersion.Undefined)
            {
                // Undefined resolves to the connection's version, or to the process-wide supported
                // version when there is no connection.
                commVersion = Connection?.CommVersion ?? MessageProtocolHandler.SupportedVersion;
            }

            if (commVersion == CommVersion.Comm1)
            {
                SerializeProtocol10(stream, signingConfiguration);
            }
            else if (commVersion == CommVersion.Comm2)
            {
                // serialize to separate stream and compress at protocol level
                SerializeProtocol11(stream, signingConfiguration);
            }
            else
            {
                throw new NotImplementedException($"Unknown COMM version {commVersion}");
            }
        }

        /// <summary>
        /// Serializes this message in the COMM 1.0 format.
        /// </summary>
        private void SerializeProtocol10(Stream resultStream, MessageSigningConfiguration signingConfiguration)
        {
            using (var writer = new DratavoStreamWriter(resultStream))
            {
                // All header fields are written as placeholders and patched by position later, so
                // the stream need not start at 0.
                long messageLengthPosition = resultStream.Position;

                writer.Write((uint)0); // MessageLength;

                // Deserialize reads this byte as the COMM version and accepts the message only if
                // it equals CommVersion.Comm1.
                writer.Write((byte)0xD5);
                writer.Write((byte)Type);
                writer.Write(SequentialId);
                writer.Write((byte)Priority);

                long messageFlagsPosition = resultStream.Position;
                writer.Write((uint)0); // message flags will be updated later

                writer.Write((byte)ErrorCode);
                writer.Write(SessionId);

                long payloadLengthPosition = resultStream.Position;
                writer.Write((uint)0); // MessagePayloadLength;
                long checksumPosition = resultStream.Position;
                writer.Write((ushort)0); // HeaderChecksum;
                writer.Write((ushort)0);

                using (var payloadStream = new PagedMemoryStream(SohBufferManager.Instance))
                {
                    using (var payloadWriter = new DratavoStreamWriter(payloadStream))
                    {
                        SerializePayload(payloadWriter);
                    }

                    payloadStream.Position = 0;
                    // The uncompressed payload length is written in network order.
                    // DeserializeProtocol10 reads it back with NetworkToHostOrder.
                    writer.Update(payloadLengthPosition, (uint)IPAddress.HostToNetworkOrder((int)payloadStream.Length));

                    // Compression is only ever switched off here. It happens only if IsCompressed
                    // was already set on the message.
                    if (payloadStream.Length <= CompressThreshold || CompressionLevel == CompressionLevel.NoCompression)
                    {
                        EnableFlags(MessageFlags.IsCompressed, false);
                    }

                    using (var compressedStream = IsCompressed ? new PagedMemoryStream(SohBufferManager.Instance) : null)
                    {
                        if (compressedStream != null)
                        {
                            Compress(compressedStream, payloadStream, false, CompressionLevel);
                            // The raw payload is sent when compression saves nothing.
                            if (compressedStream.Length >= payloadStream.Length)
                            {
                                EnableFlags(MessageFlags.IsCompressed, false);
                            }
                        }

                        var bodyStream = IsCompressed ? compressedStream : payloadStream;
                        // Signing is silently dropped when no sign key is configured.
                        SignMessage &= signingConfiguration?.SignKey != null;

                        if (SignMessage)
                        {
                            var currentTime = perfTraceMessageSign.Value?.CurrentTime ?? TimeSpan.Zero;
                            bodyStream.Position = 0;
                            // The signature covers the body exactly as sent, compressed if
                            // compressed, which is what Verify checks before decompressing.
                            var signature = signingConfiguration.SignKey.SignData(bodyStream, signingConfiguration.HashAlgorithm, signingConfiguration.SignaturePadding);
                            writer.WriteBlob(signature);
                            perfTraceMessageSign.Value?.AddSample(currentTime);
                        }

                        // write the message body
                        bodyStream.Position = 0;
                        resultStream.CopyFrom(bodyStream);
                    }
                }

                // Compute the whole message length and fill it back on top
                int messageLength = (int)(resultStream.Length - messageLengthPosition);

                writer.Update(messageLengthPosition, (uint)messageLength);
                // Flags are patched only after the compress and sign decisions have changed them.
                // Bit 31 is set only when the supported version is Comm2.
                writer.Update(messageFlagsPosition, (uint)InternalMessageFlags | (MessageProtocolHandler.SupportedVersion == CommVersion.Comm2 ? 1U << 31 : 0U));

                // compute checksum from header
                resultStream.Position = messageLengthPosition;
                var payload = resultStream.ReadBytes(messageLength);
                writer.Update(checksumPosition, Checksum(payload.Array, payload.Offset, payload.Count));
            }
        }

        /// <summary>
        /// Serializes this message in the COMM 1.1 format.
        /// </summary>
        /// <param name="resultStream">The serialization result stream.</param>
        /// <param name="signingConfiguration">the message signing configuration to use</param>
        private void SerializeProtocol11(Stream resultStream, MessageSigningConfiguration signingConfiguration)
        {
            using (var payloadStream = new PagedMemoryStream(SohBufferManager.Instance))
            {
                using (var payloadWriter = new DratavoStreamWriter2(payloadStream))
                {
                    // Properties go first in the payload. Deserialize reads them before
                    // DeserializePayload whenever HasProperties is set.
                    if (HasProperties)
                    {
                        payloadWriter.Write(Properties);
                    }

                    SerializePayload(payloadWriter);
                }

                SerializeProtocol11(resultStream, payloadStream, signingConfiguration);
            }
        }

        private void SerializeProtocol11(Stream resultStream, Stream messagePayloadStream, MessageSigningConfiguration signingConfiguration)
        {
            // The payload stream is read from 0 both for compression and for plain copying.
            messagePayloadStream.Position = 0;

            // perform deflate only if message is large enough otherwise CompressThreshold or is NoCompression level
            if (messagePayloadStream.Length <= CompressThreshold || CompressionLevel == CompressionLevel.NoCompression)
            {
                EnableFlags(MessageFlags.IsCompressed, false);
            }

            SignMessage &= signingConfiguration?.SignKey != null;

            // compress message payload up front only when it also needs to be signed;
            // otherwise it is compressed straight into the result stream below
            using (var compressedStream = IsCompressed && SignMessage ? new PagedMemoryStream(SohBufferManager.Instance) : null)
            {
                if (compressedStream != null)
                {
                    Compress(compressedStream, messagePayloadStream, false, CompressionLevel, true);
                    if (compressedStream.Length >= messagePayloadStream.Length)
                    {
                        EnableFlags(MessageFlags.IsCompressed, false);
                    }
                }

                // This is the message start. It is used both to patch the total length and to
                // truncate if compression is undone.
                var saveToSignOrCompressStreamPosition = resultStream.Position;
                using (var writer = new DratavoStreamWriter2(resultStream))
                {
                    // A fixed-width placeholder, so Update can overwrite it in place without
                    // shifting later bytes.
                    writer.WriteFixedInt32(0); // placeholder of message header length; will update later
                    writer.Write((byte)0xD0); // COMM version 1.1

                    writer.Write(Type); // message type id

                    // These flags must be final before the flags field is written, because they
                    // decide which optional fields follow.
                    EnableFlags(MessageFlags.HasPriority, Priority != MessagePriority.Medium);
                    EnableFlags(MessageFlags.HasSequentialId, SequentialId != 0);
                    EnableFlags(MessageFlags.HasErrorCode, ErrorCode != 0);
                    EnableFlags(MessageFlags.HasProperties, HasProperties);

                    writer.Write((int)InternalMessageFlags); // message flags
                    if (HasPriority)
                    {
                        writer.Write((byte)Priority);
                    }

                    if (HasSequentialId)
                    {
                        writer.Write(SequentialId);
                    }

                    if (HasErrorCode)
                    {
                        writer.Write(ErrorCode);
                    }

                    // Null when compressing without signing. Then the payload is deflated straight
                    // into resultStream below.
                    var originalPayloadStream = IsCompressed ? compressedStream : messagePayloadStream;

                    if (SignMessage)
                    {
                        var currentTime = perfTraceMessageSign.Value?.CurrentTime ?? TimeSpan.Zero;
                        originalPayloadStream.Position = 0;
                        var signature = signingConfiguration.SignKey.SignData(originalPayloadStream, signingConfiguration.HashAlgorithm, signingConfiguration.SignaturePadding);
                        writer.WriteBlob(signature);
                        perfTraceMessageSign.Value?.AddSample(currentTime);
                    }

                    if (IsCompressed)
                    {
                        // The uncompressed length follows the signature. DeserializeProtocol11
                        // reads in the same order: flags, priority, sequential id, error code,
                        // signature, length, body.
                        writer.Write((int)messagePayloadStream.Length);
                    }

                    if (originalPayloadStream == null)
                    {
                        var payloadSavePosition = resultStream.Position;

                        // compress more efficiently by writing a compress stream straight to the original payload stream
                        using (var compressedOutputStream = new DeflateStream(resultStream, CompressionLevel, true))
                        {
                            compressedOutputStream.CopyFrom(messagePayloadStream);
                        }

                        // revert in case compression actually makes it larger
                        if (resultStream.Position - payloadSavePosition > messagePayloadStream.Length)
                        {
                            // In this branch SignMessage is false and IsCompressed is now cleared.
                            // The rerun takes the plain-copy path and recurses no further.
                            EnableFlags(MessageFlags.IsCompressed, false);
                            resultStream.Position = saveToSignOrCompressStreamPosition;
                            resultStream.SetLength(saveToSignOrCompressStreamPosition);
                            SerializeProtocol11(resultStream, messagePayloadStream, signingConfiguration);
                            return;
                        }
                    }
                    else
                    {
                        originalPayloadStream.Position = 0;
                        resultStream.CopyFrom(originalPayloadStream);
                    }

                    // Like Comm 1.0, the total includes the 4-byte length field itself.
                    var messageTotalLength = resultStream.Length - saveToSignOrCompressStreamPosition;
                    writer.Update(saveToSignOrCompressStreamPosition, (uint)messageTotalLength);
                }
            }
        }

        /// <summary>
        /// Deserializes this message from a stream.
        /// </summary>
        /// <param name="stream">The stream containing the serialized message.</param>
        public void Deserialize(Stream stream)
        {
            Deserialize(stream, null);
        }

        /// <summary>
        /// Deserializes this message from a stream.
        /// </summary>
        /// <param name="stream">The stream containing the serialized message.</param>
        /// <param name="signingConfiguration">the message signing configuration to use</param>
        public void Deserialize(Stream stream, MessageSigningConfiguration signingConfiguration)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // Clears every field first, so a reused or pooled instance keeps nothing from an
            // earlier message.
            Clear();

            long markedPosition = stream.Position;
            // Enough length to process
            int payloadLength = stream.ReadInt32();
            if (payloadLength <= 5) // version + message type + 2 bytes checksum (Comm 1.X version)
            {
                throw new InvalidDataException($"Invalid message length {payloadLength}");
            }

            // The length counts from markedPosition, including the 4 length bytes. The message
            // must already be fully present in the stream.
            if (payloadLength > (int)(stream.Length - markedPosition)) // message length contains message length bytes; the above are excluded
            {
                throw new SerializationException("Incomplete message");
            }

            var messageVersion = (CommVersion)stream.ReadByte();
            if (messageVersion != CommVersion.Comm1 && messageVersion != CommVersion.Comm2)
            {
                throw new NotImplementedException($"Unknown COMM version {messageVersion}");
            }

            // Comm 1.0 stores the type as one byte and Comm 1.1 as a 7-bit encoded int.
            int messageType = (messageVersion == CommVersion.Comm1) ? stream.ReadByte() : stream.Read7BitEncodedInt();

            if (messageType != Type)
            {
                throw new SerializationException($"Expect message type {Type} but got type {messageType}");
            }

            MessageLength = payloadLength;

            PayloadWrapper payload;
            int decompressPayloadLength;
            byte[] signature;

            payload = messageVersion == CommVersion.Comm1
                ? DeserializeProtocol10(stream, markedPosition, payloadLength, out decompressPayloadLength, out signature)
                : DeserializeProtocol11(stream, markedPosition, payloadLength, out decompressPayloadLength, out signature);

            try
            {
                if (!payload.Verify(signingConfiguration, signature))
                {
                    throw new SecurityException($"Message {Type} comes with an invalid signature");
                }

                if (payload.Payload is Stream payloadStream)
                {
                    // Comm 1.0 payloads use the wrapped deflate form and Comm 1.1 payloads use raw
                    // deflate.
                    using (var payloadDeflateStream = IsCompressed ? payload.Decompress(decompressPayloadLength, messageVersion != CommVersion.Comm1) : null)
                    using (var reader = DratavoStreamReader.GetReader(payloadDeflateStream ?? payloadStream, messageVersion))
                    {
                        Properties = ((InternalMessageFlags & MessageFlags.HasProperties) != 0) ? reader.ReadDratavoString() : null;
                        DeserializePayload(reader);
                    }
                }

                TimeStamp = DateTime.UtcNow;
            }
            finally
            {
                // Runs even on a signature or parse failure, so the stream still ends up past this
                // message.
                payload.Dispose();
            }
        }

        /// <summary>
        /// Deserializes this message for messages sent with COMM 1.0 version
        /// </summary>
        /// <param name="stream">input data stream</param>
        /// <param name="baseMarkedPosition">base position of current message in the stream</param>
        /// <param name="messageTotalLength">total length of the message</param>
        /// <param name="decompressPayloadLength">the payload length to be decompressed</param>
        /// <param name="signature">message signature if any</param>
        /// <returns>the unencrypted part of the message payload</returns>
        private PayloadWrapper DeserializeProtocol10(Stream stream, long baseMarkedPosition, int messageTotalLength, out int decompressPayloadLength, out byte[] signature)
        {
            using (var reader = new DratavoStreamReader(stream))
            {
                SequentialId = reader.ReadUInt32();  // sequentialId.
                Priority = (MessagePriority)reader.ReadByte();  // priority
                InternalMessageFlags = (MessageFlags)reader.ReadUInt32();  // Message flags

                ErrorCode = reader.ReadByte(); // error code
                SessionId = reader.ReadUInt32(); // Session Id

                // This is the uncompressed payload length, which also serves as the sanity bound
                // below.
                decompressPayloadLength = IPAddress.NetworkToHostOrder(reader.ReadInt32()); // read payload length

                // Skips the four bytes written as the header checksum and the zero ushort after
                // it.
                stream.Position += 4; // the checksum itself

                int remainingLength = messageTotalLength - (int)(stream.Position - baseMarkedPosition);

                int encryptionKey = 0;
                if (IsEncrypted)
                {
                    // Only the low byte of the four-byte field is used as the key. All 4 bytes
                    // still come off remainingLength.
                    encryptionKey = (byte)reader.ReadUInt32();
                    encryptionKey ^= 0xD5;
                    remainingLength -= 4; // 4 bytes as key
                }

                signature = null;
                if (HasSignature)
                {
                    // we need to read the signature and skip it
                    long before = stream.Position;
                    signature = reader.ReadBlob();
                    remainingLength -= (int)(stream.Position - before);
                }

                if (remainingLength > 0)
                {
                    // The declared length must not be smaller than the bytes on the wire and must
                    // not exceed the configured input limit, even when the payload is not
                    // compressed.
                    if (decompressPayloadLength < remainingLength || decompressPayloadLength > CommEnvironment.MaxInputDataLength)
                    {
                        throw new SerializationException($"Invalid message payload length {decompressPayloadLength}, type {GetType().Name}");
                    }
                    return new PayloadWrapper(stream, remainingLength, IsEncrypted, encryptionKey);
                }

                // A default wrapper means there is no payload. Deserialize then skips payload
                // parsing, and Verify checks against empty data.
                return default;
            }
        }

        /// <summary>
        /// Deserializes this message for messages sent with COMM 1.1 version
        /// </summary>
        /// <param name="stream">input data stream</param>
        /// <param name="baseMarkedPosition">base position of current message in the stream</param>
        /// <param name="messageTotalLength">total length of the message</param>
        /// <param name="decompressPayloadLength">the payload length to be decompressed</param>
        /// <param name="signature">message signature if any</param>
        /// <returns>the unencrypted part of the message payload</returns>
        private PayloadWrapper DeserializeProtocol11(Stream stream, long baseMarkedPosition, int messageTotalLength, out int decompressPayloadLength, out byte[] signature)
        {
            using (var reader = new DratavoStreamReader2(stream))
            {
                InternalMessageFlags = (MessageFlags)reader.ReadInt32(); // Message flags
                if (HasPriority)
                {
                    Priority = (MessagePriority)reader.ReadByte(); ;  // priority
                }

                if (HasSequentialId)
                {
                    SequentialId = (uint)reader.ReadInt32(); // read sequence id
                }

                if (HasErrorCode)
                {
                    ErrorCode = (uint)reader.ReadInt32(); // read error code
                }

                signature = HasSignature ? reader.ReadBlob() : null; // read signature
                // Stays 0 for uncompressed messages. The stream Decompress overload treats 0 as
                // "no output bound".
                decompressPayloadLength = 0; // 0 indicates no decompression

                int remainingLength = messageTotalLength - (int)(stream.Position - baseMarkedPosition);

                if (remainingLength > 0)
                {
                    if (IsCompressed)
                    {
                        decompressPayloadLength = reader.ReadInt32(); // read payload length
                        // Recomputed because the 4-byte length field just read is not payload.
                        remainingLength = messageTotalLength - (int)(stream.Position - baseMarkedPosition);

                        // Allow a few bytes of block overhead per deflate block, since the compressed data
                        // may be slightly larger than the decompressed data.
                        var decompressBlockHeadroom = (decompressPayloadLength / CompressBlockSize + 2) * CompressBlockOverheadMax;
                        // Example: a declared 100000 bytes gives (100000 / 16384 + 2) * 5 = 40
                        // bytes of headroom, so up to 100040 compressed bytes pass. A declared 0
                        // skips the size comparison.
                        if ((decompressPayloadLength > 0 && decompressPayloadLength + decompressBlockHeadroom < remainingLength || decompressPayloadLength > CommEnvironment.MaxInputDataLength) || decompressPayloadLength < 0)
                        {
                            throw new SerializationException($"Invalid message payload length {decompressPayloadLength} < {remainingLength}, type {GetType().Name}");
                        }
                    }

                    return new PayloadWrapper(stream, remainingLength);
                }

                return default;
            }
        }

        /// <summary>
        /// Resets the message to it's original (uninitialized) state.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            TimeStamp = DateTime.UtcNow;
            // Resets compression to Fastest. Compression still happens only if IsCompressed is set
            // again.
            CompressionLevel = CompressionLevel.Fastest;
            MessageLength = 0;
            IsReceived = false;
        }

        /// <summary>
        /// Process() method - synchronous.
        /// </summary>
        public virtual void Process() { }

        /// <summary>
        /// Process() method - asynchronous.
        /// </summary>
        public virtual Task ProcessAsync()
        {
            // The default async path runs Process synchronously and returns a completed task.
            Process();
            return Task.CompletedTask;
        }

        /// <summary>
        /// A method to implement payload serialization.
        /// </summary>
        /// <param name="writer">DratavoStreamWriter</param>
        protected virtual void SerializePayload(DratavoStreamWriter writer) { }

        /// <summary>
        /// A method to implement payload deserialization.
        /// </summary>
        /// <param name="reader">DratavoStreamReader</param>
        protected virtual void DeserializePayload(DratavoStreamReader reader) { }

        /// <summary>
        /// A plain byte sum kept in a ushort, so it wraps modulo 65536. For example, bytes FF FF 02
        /// sum to 0x0200.
        /// </summary>
        private static ushort Checksum(byte[] buffer, int offset, int length)
        {
            ushort sum = 0;
            for (int i = 0; i < length; i++)
            {
                sum += buffer[offset + i];
            }
            return sum;
        }

        private static void CopyBounded(Stream destination, Stream source, int maxLength)
        {
            // A zero or negative limit means the length is unknown, and the copy is unbounded.
            if (maxLength <= 0)
            {
                destination.CopyFrom(source);
                return;
            }

            // One byte more than the limit lets an overrun show up on the first read. For example,
            // maxLength 100 gives a 101-byte buffer.
            var buffer = new byte[Math.Min(maxLength + 1, CompressBlockSize)];
            long total = 0;
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                total += read;
                if (total > maxLength)
                {
                    throw new InvalidDataException("Decompressed data exceeds the declared length.");
                }
                destination.Write(buffer, 0, read);
            }
        }

        [ExcludeFromCodeCoverage]
        private static void DecryptBuffer(byte[] buffer, int offset, int length, byte key)
        {
            byte[] CODE = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte hash = (byte)(key ^ 0x95);
            for (int i = 0; i < length; ++i)
            {
                buffer[offset + i] ^= (byte)(hash ^ CODE[i % CODE.Length] * i);
            }
        }
    }
}
