using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.DeviceFirmware;

/// <summary>
/// Read-only, forward-only stream over a source stream that also writes the bytes it reads into
/// a copy stream, up to maxCopyBytes in total; reading goes on past that limit without copying.
/// Disposing it disposes the source, not the copy.
/// </summary>
public sealed class CopierStream : Stream
{
    private readonly Stream source;
    private readonly Stream copy;
    private readonly long maxCopyBytes;
    private long copiedBytes;
    private long position;

    public CopierStream(Stream source, Stream copy, long maxCopyBytes)
    {
        this.source = source ?? throw new ArgumentNullException(nameof(source));
        this.copy = copy ?? throw new ArgumentNullException(nameof(copy));
        // A negative limit is clamped to 0, so nothing is copied but reads still pass through.
        this.maxCopyBytes = Math.Max(0, maxCopyBytes);
    }

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => source.Length;

    public override long Position
    {
        get => position;
        set => throw new NotSupportedException();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        var read = source.Read(buffer, offset, count);
        // A zero-byte read at end of source copies nothing and leaves Position unchanged.
        Copy(buffer.AsSpan(offset, read));
        return read;
    }

    public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        var read = await source.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
        Copy(buffer.AsSpan(offset, read));
        return read;
    }

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
    {
        var read = await source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
        // The copy is written synchronously, even from the async reads.
        Copy(buffer.Span.Slice(0, read));
        return read;
    }

    /// <summary>
    /// Writes at most what is left of the copy budget and counts every byte read in Position.
    /// Example: with maxCopyBytes 10, reads of 6 and 6 bytes copy 6 and then 4, and Position ends
    /// at 12.
    /// </summary>
    private void Copy(ReadOnlySpan<byte> read)
    {
        // Fits in int because it never exceeds read.Length. It never goes negative because
        // copiedBytes stops at maxCopyBytes; past that, toCopy is 0.
        var toCopy = (int)Math.Min(read.Length, maxCopyBytes - copiedBytes);
        if (toCopy > 0)
        {
            copy.Write(read.Slice(0, toCopy));
            copiedBytes += toCopy;
        }
        position += read.Length;
    }

    /// <summary>
    /// Does nothing; the copy stream is neither flushed nor disposed here.
    /// </summary>
    public override void Flush()
    {
    }

    /// <summary>
    /// Position and Length are readable, but seeking and setting Position always throw, so
    /// consumers must read front to back.
    /// </summary>
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            source.Dispose();
        base.Dispose(disposing);
    }
}
