using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.FileStoreService.Services;

namespace Dratavo.Connect.FileStoreService.Helpers;

/// <summary>
/// Wraps an upload or download stream so that it moves at most MaxBytesPerSecond.
/// </summary>
public class ThrottledStream : Stream
{
    /// <summary>
    /// Set at startup from FileStoreOptions.ThrottleBytesPerSecond; 0 turns throttling off.
    /// </summary>
    public static long MaxBytesPerSecond { get; set; }

    public static IFileStoreApiTeleHub TeleHub { get; set; } = new FileStoreApiTeleHubDummy();

    private readonly Stream inner;
    private readonly long bytesPerSecond;
    /// <summary>
    /// The clock starts at construction, so the rate is averaged over the stream's life. After 3 s
    /// idle at 512 KB/s, 1.5 MB passes with no wait.
    /// </summary>
    private readonly Stopwatch clock = Stopwatch.StartNew();
    private long transferred;
    private bool disposed;

    private ThrottledStream(Stream inner, long bytesPerSecond)
    {
        this.inner = inner;
        this.bytesPerSecond = bytesPerSecond;
        TeleHub.ThrottledIOstreamCreated();
    }

    public static Stream WrapStreamIfRequired(Stream stream)
    {
        // Read once, so each stream keeps the limit it was created with.
        long limit = MaxBytesPerSecond;
        return limit > 0 ? new ThrottledStream(stream, limit) : stream;
    }

    public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        int read = await inner.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
        // The wait comes after the data moved, which paces the next call.
        await ThrottleAsync(read, cancellationToken).ConfigureAwait(false);
        return read;
    }

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
    {
        int read = await inner.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
        await ThrottleAsync(read, cancellationToken).ConfigureAwait(false);
        return read;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        int read = inner.Read(buffer, offset, count);
        ThrottleAsync(read, CancellationToken.None).GetAwaiter().GetResult();
        return read;
    }

    public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        await inner.WriteAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
        // Counts the requested count, since a write returns no byte count.
        await ThrottleAsync(count, cancellationToken).ConfigureAwait(false);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        inner.Write(buffer, offset, count);
        ThrottleAsync(count, CancellationToken.None).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Waits until the bytes moved so far fit the rate, e.g. 1 MB at 512 KB/s is due at 2 s.
    /// </summary>
    private async Task ThrottleAsync(int bytes, CancellationToken cancellationToken)
    {
        // Zero-byte reads such as end of stream neither count nor wait.
        if (bytes <= 0)
        {
            return;
        }

        transferred += bytes;
        TeleHub.AddThrottledBytesTransfered(bytes);
        // E.g. 3 MB moved at 1 MB/s is due at 3 s; at 1.2 s elapsed the wait is 1.8 s.
        var due = TimeSpan.FromSeconds((double)transferred / bytesPerSecond);
        var wait = due - clock.Elapsed;
        if (wait > TimeSpan.Zero)
        {
            await Task.Delay(wait, cancellationToken).ConfigureAwait(false);
        }
    }

    public override bool CanRead => inner.CanRead;
    public override bool CanSeek => inner.CanSeek;
    public override bool CanWrite => inner.CanWrite;
    public override long Length => inner.Length;
    public override long Position { get => inner.Position; set => inner.Position = value; }
    public override void Flush() => inner.Flush();
    public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);
    public override void SetLength(long value) => inner.SetLength(value);

    protected override void Dispose(bool disposing)
    {
        // The flag keeps the telemetry stream count from dropping twice on a repeated Dispose.
        if (!disposed)
        {
            disposed = true;
            TeleHub.ThrottledIOstreamDisposed();
            // The inner stream is closed only on an explicit Dispose, not from a finalizer.
            if (disposing)
            {
                inner.Dispose();
            }
        }

        base.Dispose(disposing);
    }
}
