/*
 * Converts encoded screen-frame messages into messages whose payload is a short header followed by
 * MP4 output from one Mp4Muxer and video track kept across calls. The stream overload peeks the
 * codec byte of a PC_ENCODED header, rewinds, deserializes the whole message and hands it to the
 * message overloads. Those overloads reserve zeroed header bytes, let convertToPocketMessage read
 * the incoming header into the fields and mux the remaining frame bytes, then rewind to fill the
 * header. Codec flags read from one message steer how later PC_Z_ENC messages are parsed until
 * Cleanup clears them.
 */
using System;
using System.IO;

using Dratavo.Comm.Protocol.RemoteControl.Web.MP4;
using Dratavo.Comm.Protocol.RemoteControl.Web.Messages;

namespace Dratavo.Comm.Protocol.RemoteControl.Web
{
    /// <summary>
    /// Media muxer class
    /// </summary>
    internal sealed class MediaMuxer : IDisposable
    {
        #region Fields

        private const uint CodecVideoAckRequiredFlag = 0x80000000; // Acknowledgement for incoming encoded video frame is required
        /// <summary>
        /// Time scale given to the video track when it is first created in muxVideo.
        /// </summary>
        private const int VideoTrackTimeScale = 20;

        /// <summary>
        /// Holds frame bytes the track has not consumed yet; new data is appended after them and it
        /// is emptied once everything is consumed.
        /// </summary>
        private MemoryStream m_media;
        private Mp4Muxer m_muxer;
        private Mp4Track m_track;

        /// <summary>
        /// This variable contains the list of codecs that has been received from the client.
        /// Note: this is an output variable for convertToPocketMessage() method.
        /// </summary>
        private CodecFlags m_codecs;

        /// <summary>
        /// Serializes muxVideo so the shared buffer, muxer and track are never used by two callers
        /// at once.
        /// </summary>
        private readonly object m_lock = new();

        /// <summary>
        /// Zero bytes written to reserve header space in the output payload; the real header values
        /// are written over them after muxing.
        /// </summary>
        private static readonly byte[] s_empty = new byte[8];

        /// <summary>
        /// The monitor from which the client will be receiving the pixels 
        /// </summary>
        private byte m_monitor;

        /// <summary>
        /// Bits per pixel at which the client wants to receive the pixels
        /// </summary>
        private byte m_bpp;

        /// <summary>
        /// Maximum video slice count, read when the mixed codec is used
        /// </summary>
        private byte m_maxVideoSliceCount;

        /// <summary>
        /// Session flags from the latest incoming header; copied back into the output header and
        /// tested by AckRequired.
        /// </summary>
        private int m_videoSessionFlags;

        #endregion

        #region Instance methods

        /// <summary>
        /// Converts the input message to PocketMessage.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="length"></param>
        /// <param name="type"></param>
        /// <param name="buffer"></param>
        /// <returns>true if the conversion is performed.</returns>
        public bool ConvertToPocketMessage(Stream input, int length, int type, out byte[] buffer)
        {
            buffer = null;

            if (length <= 0)
            {
                // With no length supplied, the length and type are read from the stream, and any
                // result other than 214 rejects the data.
                if (PocketMessage.GetMessageInfo(input, out length, out type) != 214)
                    return false;
            }

            if (type != (int)MessageType.PC_ENCODED && type != (int)MessageType.PC_Z_ENC)
                return false;

            if (type == (int)MessageType.PC_ENCODED)
            {
                var pos = input.Position;

                try
                {
                    using var encoded = new PocketCommWrapper();
                    encoded.DeserializeHeader(input);

                    if (encoded.IsCompressed || encoded.IsEncrypted)
                        return false;

                    // Fewer than four payload bytes after the header means the codec byte cannot
                    // be read yet, so the method reports success with a null buffer.
                    if (input.Position + 4 > input.Length)
                        return true;

                    // The fourth payload byte holds the codec flags, as in the header layout
                    // described in the message overload.
                    input.Position += 3; // skip the first 3 bytes of the payload
                    m_codecs = (CodecFlags)input.ReadByte();
                }
                catch (EndOfStreamException)
                {
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error($"Error decoding PC_FULLSCREEN message: {ex}");
                    return false;
                }
                finally
                {
                    // Restoring the position lets the full deserialize below start again at the
                    // message header.
                    input.Position = pos;
                }
            }

            // For PC_Z_ENC, this relies on codec flags kept from an earlier header; after Cleanup
            // they are zero and the message is rejected.
            if (!m_codecs.HasFlag(CodecFlags.CodecVideo))
                return false;

            // An incomplete message returns true with a null buffer, and nothing is consumed.
            if (input.Length - input.Position < length)
                return true;

            using var wrapper = new PocketCommMsg((MessageType)type);
            wrapper.Deserialize(input);

            // A null result from failed muxing still leaves the method returning true, with the
            // buffer null.
            using var msg = ConvertToPocketMessage(wrapper);
            using var buf = msg?.Serialize(false);
            buffer = buf?.ToArray();

            return true;
        }

        /// <summary>
        /// Converts client's PC_ENCODED/PC_Z_ENC message to TS's PC_ENCODED/PC_Z_ENC message
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>TS's PC_ENCODED/PC_Z_ENC message</returns>
        public PocketCommMsg ConvertToPocketMessage(PocketCommMsg msg)
        {
            // PC_FULLSCREEN message layout:
            //  Byte 00: display No
            //  Byte 01: bits per pixel
            //  Byte 02: screen orientation
            //  Byte 03: flags
            //  Byte 04-07: video session flags

            var pkt = new PocketCommMsg(msg.Type);
            var payload = pkt.Payload;

            // Header size: 8 bytes for PC_FULLSCREEN (four single bytes plus the int flags),
            // otherwise 8 with the mixed codec or 4 without. For example, PC_Z_ENC without
            // CodecMixed reserves 4 bytes, exactly filled by the session flags.
            var size = msg.Type == MessageType.PC_FULLSCREEN ? 8 :
                m_codecs.HasFlag(CodecFlags.CodecMixed) ? 8 : sizeof(int);
            payload.Write(s_empty, 0, size);

            // Muxing appends after the reserved bytes; a failure disposes the new message so no
            // partial packet escapes.
            if (!convertToPocketMessage(payload, msg.Payload, msg.MessageType))
            {
                pkt.Dispose();
                return null;
            }

            payload.Position = 0;

            using (var writer = new DratavoStreamWriter(payload))
            {
                // Only PC_FULLSCREEN gets the four single-byte fields; every type ends the header
                // with the session flags.
                if (msg.Type == MessageType.PC_FULLSCREEN)
                {
                    writer.Write(m_monitor);
                    writer.Write(m_bpp);
                    writer.Write((byte)ScreenOrientation);
                    writer.Write((byte)m_codecs);
                }

                writer.Write(m_videoSessionFlags);
            }

            return pkt;
        }

        /// <summary>
        /// Converts TS's PC_ENCODED message to client's PC_ENCODED message
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="scale"></param>
        /// <returns>Client's PC_ENCODED message</returns>
        public PocketCommMsg ConvertToWebMessage(PocketCommMsg msg, int scale = 0)
        {
            // A recorder gets the same layout as the message overload, not the client layout
            // below.
            if (IsRecorder)
                return ConvertToPocketMessage(msg);

            // Client message layout:
            //  Byte 00: screen orientation
            //  Byte 01: scale
            //  Byte 02-05: codec flags
            //  Byte 06-..: the frame data

            var buffer = new PocketCommMsg(msg.Type);
            var output = buffer.Payload;
            // Reserves 6 bytes: orientation, scale and the 4-byte flags.
            output.Write(s_empty, 0, 6);

            if (!convertToPocketMessage(output, msg.Payload, msg.MessageType))
            {
                buffer.Dispose();
                return null;
            }

            output.Position = 0;
            using var writer = new DratavoStreamWriter(output);
            writer.Write((byte)ScreenOrientation);
            writer.Write((byte)scale);

            var flags = (uint)m_codecs;

            // An extra bit is set in the flags written to the client when the incoming session
            // flags ask for acknowledgement.
            if (AckRequired)
                flags |= 0x08000000;

            writer.Write(flags);

            return buffer;
        }

        /// <summary>
        /// Cleans up the media.
        /// </summary>
        public void Cleanup()
        {
            // Disposing the buffer and dropping the muxer and track makes the next muxVideo call
            // start a fresh MP4 stream.
            m_media?.Dispose();
            m_media = null;
            m_muxer = null;
            m_track = null;
            m_codecs = 0;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            dispose(true);
            GC.SuppressFinalize(this);
        }

        private void dispose(bool disposing)
        {
            if(disposing)
            {
                Cleanup();
            }
        }

        #endregion

        #region Private

        /// <param name="output"></param>
        /// <param name="buffer"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool convertToPocketMessage(Stream output, MemoryStream buffer, int type)
        {
            // Parsing starts at the beginning of the payload, whatever position the caller left.
            buffer.Position = 0;

            using (var reader = new DratavoStreamReader(buffer))
            {
                if (type == (int)MessageType.PC_FULLSCREEN) // PC_ENCODED
                {
                    // Full header: monitor, bits per pixel, orientation, codec flags, then a
                    // 4-byte int of session flags; all are kept for later output headers.
                    m_monitor = reader.ReadByte();
                    m_bpp = reader.ReadByte();
                    ScreenOrientation = reader.ReadByte();
                    m_codecs = (CodecFlags)reader.ReadByte();
                    m_videoSessionFlags = reader.ReadInt32();
                }
                else if (type == (int)MessageType.PC_Z_ENC) // PC_Z_ENC
                {
                    // The slice-count byte is only present when the remembered codec flags include
                    // CodecMixed.
                    if (m_codecs.HasFlag(CodecFlags.CodecMixed))
                        m_maxVideoSliceCount = reader.ReadByte();

                    m_videoSessionFlags = reader.ReadInt32();
                }
                else
                {
                    throw new InvalidDataException($"Unknown message type ({type})");
                }

                // video codec
                if (!m_codecs.HasFlag(CodecFlags.CodecVideo))
                    throw new InvalidDataException($"Video codec not found from codec flags ({m_codecs})");

                // The frame data is what follows the parsed header in the payload's underlying
                // array; success means the track consumed at least one byte.
                return 0 < muxVideo(output, buffer.GetBuffer(), (int)buffer.Position, (int)(buffer.Length - buffer.Position));
            }
        }

        private int muxVideo(Stream dest, byte[] buffer, int offset, int length)
        {
            lock (m_lock)
            {
                if (m_media == null)
                    m_media = new MemoryStream();

                if (m_muxer == null)
                    m_muxer = new Mp4Muxer();

                if (m_track == null)
                {
                    m_track = m_muxer.AddVideoTrack(VideoTrackTimeScale, 0);
                    if (this.IsRecorder)
                        m_track.MaxFrameDuration = 0;
                }

                // The current position marks the start of unconsumed data, so new bytes are
                // appended at the end and the track reads from the old position.
                var pos = m_media.Position;

                m_media.Position = m_media.Length;
                m_media.Write(buffer, offset, length);

                m_media.Position = pos;
                int bytes = m_track.Write(m_media.GetBuffer(), (int)m_media.Position, (int)(m_media.Length - m_media.Position));

                // When nothing is consumed, the data stays buffered for the next call. For
                // example, 100 leftover bytes plus 500 new ones, all consumed, bring the position
                // to the length and the buffer is reset to empty.
                if (bytes > 0)
                {
                    m_muxer.Flush(dest);

                    m_media.Position += bytes;

                    if (m_media.Position == m_media.Length)
                        m_media.SetLength(0);

                    Log.Debug($"Muxer: {bytes} bytes processed, {dest.Length} bytes generated");
                }

                return bytes;
            }
        }

        #endregion

        #region Properties

        public bool NewStreamOnNextKeyFrame
        {
            // False when there is no track yet or the track is not an H264Track; setting the value
            // in those cases has no effect.
            get => (m_track as H264Track)?.StopOnNextSps ?? false;
            set
            {
                if(m_track is H264Track track)
                {
                    track.StopOnNextSps = value;
                }
            }
        }

        public int ScreenOrientation { get; private set; }

        public bool IsRecorder { get; set; }

        /// <summary>
        /// True when bit 31 of the stored session flags is set.
        /// </summary>
        private bool AckRequired => (m_videoSessionFlags & CodecVideoAckRequiredFlag) > 0;

        #endregion
    }
}
