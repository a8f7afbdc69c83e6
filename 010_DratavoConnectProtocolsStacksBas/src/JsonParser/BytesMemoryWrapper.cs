/*
 * Encodes character data to UTF-8 in a byte array rented from the shared pool, and returns the
 * array to the pool on Dispose.
 */
using System;
using System.Buffers;
using System.Text;

namespace Dratavo.Connect.Protocols.Stacks.Base.JsonParser
{
    /// <summary>
    /// This class is used to build a pooled UTF-8 memory context from character data.
    /// </summary>
    public class BytesMemoryWrapper : IDisposable
    {
        private static readonly ArrayPool<byte> ByteArrayPool = ArrayPool<byte>.Shared;
        private bool disposed;

        public BytesMemoryWrapper(ReadOnlySpan<char> dataChars)
        {
            Length = Encoding.UTF8.GetByteCount(dataChars);
            // A rented array can be longer than requested, so DataSegment limits consumers to the
            // Length bytes actually written.
            Memory = ByteArrayPool.Rent(Length);
            Encoding.UTF8.GetBytes(dataChars, Memory);
            DataSegment = new ArraySegment<byte>(Memory, 0, Length);
        }

        public ArraySegment<byte> DataSegment { get; }

        public int Length { get; }

        private byte[] Memory { get; }

        public void Dispose()
        {
            // The flag keeps a second Dispose from returning the same array to the pool twice.
            if (!disposed)
            {
                disposed = true;

                ByteArrayPool.Return(Memory);
                GC.SuppressFinalize(this);
            }
        }
    }
}
