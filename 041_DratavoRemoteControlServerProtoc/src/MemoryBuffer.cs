using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace Dratavo.RemoteControl.Server.Protocol
{
    /// <summary>
    /// Underlying memory buffer for message serialization/deserialization.
    /// </summary>
    public sealed class MemoryBuffer : IDisposable
    {
        private readonly BinaryReader m_reader;
        private readonly BinaryWriter m_writer;

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryBuffer"/> class.
        /// </summary>
        public MemoryBuffer()
            : this(new MemoryStream())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryBuffer"/> class with the specified stream.
        /// </summary>
        /// <param name="stream">Underlying stream.</param>
        public MemoryBuffer(Stream stream)
        {
            // The reader and writer share one stream and therefore one position; interleaving
            // reads and writes moves that shared position.
            m_reader = new BinaryReader(stream, Encoding.Unicode);
            m_writer = new BinaryWriter(stream, Encoding.Unicode);
        }

        /// <summary>
        /// Gets the underlying stream.
        /// </summary>
        public Stream BaseStream
        {
            get { return m_reader.BaseStream; }
        }

        private long Length
        {
            get { return Stream.Length; }
            set { Stream.SetLength(value); }
        }

        private Stream Stream
        {
            get { return m_reader.BaseStream; }
        }

        /// <summary>
        /// Gets the buffer.
        /// </summary>
        /// <returns>Array segment with a buffer.</returns>
        public ArraySegment<byte> GetBuffer()
        {
            // GetBuffer returns the whole backing array, which can be longer than the data. The
            // segment is trimmed to Length, and the cast fails if the stream is not a
            // MemoryStream.
            byte[] underlyingArray = ((MemoryStream)Stream).GetBuffer();
            if (underlyingArray.Length < Length)
            {
                throw new System.ArgumentOutOfRangeException(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        "underlyingArray.Length = {0}, Length = {1}",
                        underlyingArray.Length,
                        Length));
            }

            return new ArraySegment<byte>(underlyingArray, 0, (int)Length);
        }

        /// <summary>
        /// Writes "byte" to underlying stream.
        /// </summary>
        /// <param name="value">Value to write to stream.</param>
        public void Write(byte value)
        {
            m_writer.Write(value);
        }

        /// <summary>
        /// Writes "short" to underlying stream.
        /// </summary>
        /// <param name="value">Value to write to stream.</param>
        public void Write(short value)
        {
            // Multi-byte values are written big-endian, in network order, whatever the host byte
            // order is.
            m_writer.Write(IPAddress.HostToNetworkOrder(value));
        }

        /// <summary>
        /// Writes "int" to underlying stream.
        /// </summary>
        /// <param name="value">Value to write to stream.</param>
        public void Write(int value)
        {
            m_writer.Write(IPAddress.HostToNetworkOrder(value));
        }

        /// <summary>
        /// Writes "uint" to underlying stream.
        /// </summary>
        /// <param name="value">Value to write to stream.</param>
        public void Write(uint value)
        {
            // The value is reinterpreted as int only to swap its bytes; values above int.MaxValue
            // keep their bit pattern.
            m_writer.Write((uint)IPAddress.HostToNetworkOrder((int)value));
        }

        /// <summary>
        /// Write a byte blob to stream. It is prepended with four bytes value of it's lenth.
        /// </summary>
        /// <param name="value">Byte array to write into the stream</param>
        public void WriteBlob(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // The length prefix is a big-endian 4-byte int. For example, a 3-byte blob is written
            // as 00 00 00 03 followed by the 3 bytes.
            m_writer.Write(IPAddress.HostToNetworkOrder(value.Length));
            m_writer.Write(value);
        }

        /// <summary>
        /// Writes array of bytes to underlying stream.
        /// </summary>
        /// <param name="value">Array to write to stream.</param>
        /// <param name="offset">Offset, where to start writing.</param>
        /// <param name="count">Number of bytes to write.</param>        
        public void Write(byte[] value, int offset, int count)
        {
            m_writer.Write(value, offset, count);
        }

        /// <summary>Dispose managed and unmanaged resources.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // free managed resources
                m_reader.Dispose();
                m_writer.Dispose();
            }
        }
    }
}
