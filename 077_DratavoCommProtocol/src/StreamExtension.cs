using System;
using System.IO;
using System.Net;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Stream helpers of the message framing: big-endian and 7-bit encoded integers, and access to
    /// stream bytes without copying where the stream allows it.
    /// </summary>
    public static class StreamExtension
    {
        /// <summary>
        /// Reads a big-endian 32-bit integer, as message lengths are framed.
        /// </summary>
        public static int ReadInt32(this Stream stream)
        {
            Span<byte> bytes = stackalloc byte[4];
            stream.ReadExactly(bytes);
            return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(bytes));
        }

        /// <summary>
        /// Reads an integer written 7 bits per byte, low bits first, as BinaryWriter.Write7BitEncodedInt
        /// writes it.
        /// </summary>
        public static int Read7BitEncodedInt(this Stream stream)
        {
            uint result = 0;
            for (int shift = 0; shift < 35; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                result |= (uint)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                {
                    return (int)result;
                }
            }
            throw new FormatException("Bad 7-bit encoded integer");
        }

        /// <summary>
        /// Reads <paramref name="count"/> bytes; the segment points into the stream's own buffer
        /// when it has one.
        /// </summary>
        public static ArraySegment<byte> ReadBytes(this Stream stream, int count)
        {
            if (TryGetBuffer(stream, count, out var segment))
            {
                return segment;
            }
            var bytes = new byte[count];
            stream.ReadExactly(bytes, 0, count);
            return new ArraySegment<byte>(bytes);
        }

        /// <summary>
        /// Gives the next <paramref name="count"/> bytes as a segment of the stream's own buffer
        /// and moves past them; false when the stream has no such buffer or too few bytes.
        /// </summary>
        public static bool TryGetBuffer(this Stream stream, int count, out ArraySegment<byte> buffer)
        {
            if (count >= 0 && stream.Length - stream.Position >= count)
            {
                if (stream is MemoryStream memoryStream && memoryStream.TryGetBuffer(out var whole))
                {
                    buffer = new ArraySegment<byte>(whole.Array, whole.Offset + (int)memoryStream.Position, count);
                    memoryStream.Position += count;
                    return true;
                }
                if (stream is PagedMemoryStream paged)
                {
                    return paged.TryGetBuffer(count, out buffer);
                }
            }
            buffer = default;
            return false;
        }

        /// <summary>
        /// Copies the rest of <paramref name="source"/> to this stream.
        /// </summary>
        public static void CopyFrom(this Stream destination, Stream source)
        {
            source.CopyTo(destination);
        }

        /// <summary>
        /// Copies up to <paramref name="count"/> bytes, as many as <paramref name="source"/> has, and
        /// returns how many were copied.
        /// </summary>
        /// <param name="bufferSize">Copy buffer size; 0 for the default.</param>
        public static int CopyFrom(this Stream destination, Stream source, int count, int bufferSize)
        {
            var buffer = new byte[bufferSize > 0 ? bufferSize : 81920];
            int total = 0;
            while (total < count)
            {
                int n = source.Read(buffer, 0, Math.Min(buffer.Length, count - total));
                if (n <= 0)
                {
                    break;
                }
                destination.Write(buffer, 0, n);
                total += n;
            }
            return total;
        }
    }
}
