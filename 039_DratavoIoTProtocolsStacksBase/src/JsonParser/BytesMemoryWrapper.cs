namespace Dratavo.IoT.Protocols.Stacks.Base.JsonParser;

using System;
using System.Buffers;

/// <summary>
/// Wrapper for an array of bytes, typically taken from the <see cref="ByteArrayPool"/>.
/// The first length bytes in this memory structure contain a UTF8 encoded string.
/// Note that the array typically has more memory than needed to hold the data.
/// </summary>
/// <remarks>Make sure dispose gets called every time to release the byte array back to the array pool.</remarks>
public class BytesMemoryWrapper : IDisposable
{
    private static readonly ArrayPool<byte> ByteArrayPool = ArrayPool<byte>.Shared;
    private bool disposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="BytesMemoryWrapper"/> class
    /// based on the given utf8 chars.
    /// Rents a byte array from <see cref="ByteArrayPool"/>.
    /// </summary>
    /// <param name="dataChars">The chars to be stored as UTF8 encoded data.</param>
    public BytesMemoryWrapper(ReadOnlySpan<char> dataChars)
    {
        Length = System.Text.Encoding.UTF8.GetByteCount(dataChars);
        // ArrayPool.Rent may return a larger array than Length, so the valid bytes are only the
        // first Length entries; DataSegment marks that range.
        Memory = ByteArrayPool.Rent(Length);

        System.Text.Encoding.UTF8.GetBytes(dataChars, Memory);

        // Consumers must read through DataSegment, never the whole array, because bytes past
        // Length are leftovers from earlier renters.
        DataSegment = new ArraySegment<byte>(Memory, 0, Length);
    }

    /// <summary>
    /// Gets the segment of the byte array that actually contains the data.
    /// The byte array may be larger, see <see cref="Memory"/>.
    /// </summary>
    public ArraySegment<byte> DataSegment { get; }

    /// <summary>
    /// Gets the length of the string in bytes.
    /// </summary>
    public int Length { get; }

    private byte[] Memory { get; }

    /// <inheritdoc/>
    public void Dispose()
    {
        // The flag makes a second Dispose a no-op, so the array is never returned to the shared
        // pool twice.
        if (!disposed)
        {
            disposed = true;
            // Returning without clearing leaves this data in the pooled array for the next renter;
            // the wrapper must not be used after this point.
            ByteArrayPool.Return(Memory, clearArray: false);
            GC.SuppressFinalize(this);
        }
    }
}
