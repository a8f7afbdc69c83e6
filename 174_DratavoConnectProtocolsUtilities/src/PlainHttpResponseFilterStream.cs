using System.Buffers;
using System.Text;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Utilities.RemoteControl;

/// <summary>
/// HTTP Response Filter Stream that buffers the headers of every HTTP response read from the underlying stream
/// and removes invalid header lines before they are handed to the HTTP client.
/// </summary>
public class PlainHttpResponseFilterStream : Stream
{
    /// <summary>
    /// Alternates per response: headers are buffered and filtered, then the body passes through
    /// until its expected length is used up.
    /// </summary>
    private enum HttpResponseProcessingState
    {
        ExpectingHeaders,
        ExpectingContent
    }

    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    ///  Needed to detect whether HTTP headers are finished
    /// </summary>
    private static readonly byte[] DoubleCrLf =
    [
        13, 10, 13, 10
    ];

    /// <summary>
    /// Needed to split fastly HTTP Headers into Header Lines
    /// </summary>
    private static readonly char[] HeaderDelimiters =
    [
        '\r', '\n'
    ];

    private readonly Stream originalStream;

    /// <summary>
    /// All read data from different reads are buffered here.
    /// At the beginning of every request, we need to validate the headers and if there is an error we are correcting here.
    /// </summary>
    private IMemoryOwner<byte> InternalMemoryBuffer { get; set; }

    /// <summary>
    /// The read offset within the InternalMemoryBuffer
    /// </summary>
    private int BufferOffset { get; set; }

    /// <summary>
    /// The length of the buffered HTTP Headers + HTTP Content with the possibly removed wrapping entries are stored
    /// as UsedBufferLength
    /// </summary>
    private int UsedBufferLength { get; set; }

    /// <summary>
    /// InternalMemoryBuffer can contain potentially multiple sets of HTTPResponse. With this information we are keeping
    /// track of what we have read, and how many bytes remained unread from the actual content
    /// </summary>
    private int ExpectedUnreadContentLength { get; set; }

    private int HeaderLength { get; set; }

    private HttpResponseProcessingState ProcessingState { get; set; }

    public PlainHttpResponseFilterStream(Stream originalStream)
    {
        this.originalStream = originalStream;
    }

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default)
    {
        if (ProcessingState is HttpResponseProcessingState.ExpectingHeaders)
        {
            // The caller's buffer size is also used as the chunk size for each header read.
            await ReadHeadersToInternalBufferAsync(buffer.Length, ct).ConfigureAwait(false);
        }

        // Cancellation during header reading returns 0, which callers treat as end of stream.
        if (ct.IsCancellationRequested)
        {
            return 0;
        }

        // Buffered bytes (filtered headers plus any body bytes read with them) are served before
        // the underlying stream is read again.
        if (BufferOffset < UsedBufferLength)
        {
            var length = buffer.Length;
            if (BufferOffset + buffer.Length > UsedBufferLength)
            {
                length = UsedBufferLength - BufferOffset;
            }

            var sourceBuffer = InternalMemoryBuffer.Memory.Slice(BufferOffset, length);
            sourceBuffer.CopyTo(buffer);
            BufferOffset += length;

            // Reset only once the buffer is drained and the body is complete; otherwise the rest
            // of the body comes straight from the underlying stream.
            if (BufferOffset >= UsedBufferLength && ExpectedUnreadContentLength is 0)
            {
                PrepareInternalBufferForNextRequest();
            }

            return length;
        }

        var actuallyRead = await originalStream.ReadAsync(buffer, ct).ConfigureAwait(false);
        // int.MaxValue marks a body read until the connection ends, so it is never decremented.
        if (ExpectedUnreadContentLength != int.MaxValue)
        {
            ExpectedUnreadContentLength -= actuallyRead;
        }

        // A count at or below zero means the body is done, and the next read parses headers again.
        if (ExpectedUnreadContentLength <= 0)
        {
            PrepareInternalBufferForNextRequest();
        }

        return actuallyRead;
    }

    /// <summary>
    /// Keeps the first header line (the status line) and removes every following header line
    /// that doesn't contain a colon ":".
    /// </summary>
    /// <param name="headers">Array of Header values</param>
    /// <returns></returns>
    private static string[] StripInvalidHeaders(string[] headers)
    {
        // The status line is kept even without a colon. Blank lines never reach here because of
        // the RemoveEmptyEntries split.
        var musthave = headers.Take(1);
        var optional = headers.Skip(1).Where(x => x.Contains(':'));
        var concated = musthave.Concat(optional);
        return [.. concated];
    }

    private static int GetContentLength(string[] headers)
    {
        // Splits on every colon, so a value containing a colon gives more than two parts and
        // counts as 0. int.TryParse accepts the space after the colon.
        var foundcontentLength = headers.FirstOrDefault(x => x.StartsWith("Content-Length", StringComparison.OrdinalIgnoreCase))?.Split(':');
        if (foundcontentLength is not null &&
            foundcontentLength.Length is 2 &&
            int.TryParse(foundcontentLength[1], out var length))
        {
            return length;
        }
        else
        {
            // A missing or unparsable length means no body bytes are expected.
            return 0;
        }
    }

    private async Task ReadHeadersToInternalBufferAsync(int length, CancellationToken ct = default)
    {
        // Runs until a full header block is buffered, the stream ends, the token is cancelled or
        // the 20000-byte limit is hit.
        while (!ct.IsCancellationRequested && ProcessingState is HttpResponseProcessingState.ExpectingHeaders)
        {
            EnsureBuffer(length);
            var usedBuffer = InternalMemoryBuffer.Memory;
            // New data is appended after what is already buffered, so headers split across reads
            // are joined.
            var bytesForHeaderData = usedBuffer.Slice(UsedBufferLength, length);
            var actuallyRead = await originalStream.ReadAsync(bytesForHeaderData, ct).ConfigureAwait(false);
            // On end of stream the state stays ExpectingHeaders and whatever is buffered is handed
            // out as is.
            if (actuallyRead <= 0)
            {
                break;
            }

            //We read some data so moving the UsedBuffer offset
            UsedBufferLength += actuallyRead;
            usedBuffer = InternalMemoryBuffer.Memory;
            var pureReadData = usedBuffer.Slice(0, UsedBufferLength);
            // Searched from the start on every pass, because the terminator may straddle two
            // reads.
            var headerEndIndex = pureReadData.Span.IndexOf(DoubleCrLf);

            //If we don't have full headers, we can continue waiting till the stream gives us more data.
            if (headerEndIndex == -1)
            {
                // After 20000 bytes without a header end, the state stays ExpectingHeaders and the
                // buffered bytes are handed out unfiltered.
                if(UsedBufferLength > 20000)
                {
                    Log.Warn($"Internal buffer is exceeding 20Kb, not detecting any double CRLF");
                    break;
                }               
                continue;
            }

            // TrimEntries with RemoveEmptyEntries drops the empty piece between each CR and LF, so
            // the count equals the number of header lines.
            var headers = Encoding.ASCII.GetString(usedBuffer.Span.Slice(0, headerEndIndex)).Split(HeaderDelimiters, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToArray();
            var originalHeaderLength = headers.Length;
            HeaderLength = headerEndIndex;

            // Body bytes already read past the terminator, e.g. 300 bytes buffered with a 200-byte
            // header block leave 300 - 200 - 4 = 96.
            var remainingBufferLength = pureReadData.Span.Length - HeaderLength - DoubleCrLf.Length;
            headers = StripInvalidHeaders(headers);

            //We need some special treatment because we removed something actually changing the original length of the headers.
            if (originalHeaderLength != headers.Length)
            {
                // The slice starts at the terminator itself, so the rebuilt buffer keeps the
                // CRLFCRLF before the body bytes. The length below subtracts those 4 bytes again.
                var remainingBuffer = pureReadData.Slice(headerEndIndex, pureReadData.Length - headerEndIndex);
                remainingBufferLength = remainingBuffer.Length - DoubleCrLf.Length;
                var strippedHeaders = string.Join("\r\n", headers);
                // HeaderLength becomes the byte length of the joined lines, without the
                // terminator.
                HeaderLength = ReplaceHeadersInInternalBuffer(strippedHeaders.AsSpan(), remainingBuffer.Span);
                Log.Debug($"Invalid HTTP header detected and removed.");
            }

            // 1xx, 204 and 304 responses have no body; any other response without Content-Length
            // is read to the end of the connection.
            var statusCode = headers.FirstOrDefault()?.Split(' ').ElementAtOrDefault(1) ?? string.Empty;
            var hasContentLength = statusCode.StartsWith('1') || statusCode is "204" or "304" || headers.Any(x => x.StartsWith("Content-Length", StringComparison.OrdinalIgnoreCase));
            // Body bytes already buffered count against Content-Length, e.g. 500 with 96 buffered
            // leaves 404 to read from the stream.
            ExpectedUnreadContentLength = hasContentLength ? GetContentLength(headers) - remainingBufferLength : int.MaxValue;
            ProcessingState = HttpResponseProcessingState.ExpectingContent;
            return;
        }
    }

    private void PrepareInternalBufferForNextRequest()
    {
        // The rented buffer is kept for reuse; only the counters reset.
        ProcessingState = HttpResponseProcessingState.ExpectingHeaders;
        BufferOffset = 0;
        UsedBufferLength = 0;
        HeaderLength = 0;
    }

    private void EnsureBuffer(int additionalBytes)
    {
        if (InternalMemoryBuffer is null)
        {
            // The first rental is sized by the requested chunk; the pool may return a larger
            // block.
            InternalMemoryBuffer = MemoryPool<byte>.Shared.Rent(additionalBytes);
            return;
        }

        var usedBuffer = InternalMemoryBuffer.Memory;
        if ((usedBuffer.Length - UsedBufferLength) < additionalBytes)
        {
            // Grows by renting a larger block and copying the used prefix. ExchangeBuffer returns
            // the old block to the pool.
            var exchangeMemoryOwner = MemoryPool<byte>.Shared.Rent(UsedBufferLength + additionalBytes);
            usedBuffer = InternalMemoryBuffer.Memory;

            usedBuffer.Slice(0, UsedBufferLength).CopyTo(exchangeMemoryOwner.Memory);
            ExchangeBuffer(exchangeMemoryOwner, UsedBufferLength);
        }
    }

    private int ReplaceHeadersInInternalBuffer(ReadOnlySpan<char> sourceHeader, ReadOnlySpan<byte> sourceRemainingBuffer)
    {
        // ASCII encodes one byte per char, so the char count equals the header byte count.
        var replacedBufferLength = sourceHeader.Length + sourceRemainingBuffer.Length;
        var replacedInternalBuffer = MemoryPool<byte>.Shared.Rent(replacedBufferLength);
        var replacedHeaderLength = Encoding.ASCII.GetBytes(sourceHeader, replacedInternalBuffer.Memory.Span);
        if (sourceRemainingBuffer.Length > 0)
        {
            var remainingBufferCopyDestinationBuffer = replacedInternalBuffer.Memory.Span.Slice(replacedHeaderLength,
                replacedInternalBuffer.Memory.Span.Length - replacedHeaderLength);
            sourceRemainingBuffer.CopyTo(remainingBufferCopyDestinationBuffer);
        }

        ExchangeBuffer(replacedInternalBuffer, replacedBufferLength);
        return replacedHeaderLength;
    }

    private void ExchangeBuffer(IMemoryOwner<byte> newBuffer, int usedLength)
    {
        // Disposing returns the previous block to the pool, so no slice of it may be used
        // afterwards.
        InternalMemoryBuffer?.Dispose();
        InternalMemoryBuffer = newBuffer;
        UsedBufferLength = usedLength;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        return Read(buffer.AsSpan(offset, count));
    }

    public override int Read(Span<byte> buffer)
    {
        return originalStream.Read(buffer);
    }

    public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
    {
        return originalStream.WriteAsync(buffer, cancellationToken);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        Write(buffer.AsSpan(offset, count));
    }

    public override void Write(ReadOnlySpan<byte> buffer)
    {
        originalStream.Write(buffer);
    }


    protected override void Dispose(bool disposing)
    {
        // Disposing this stream also disposes the wrapped connection stream.
        originalStream?.Dispose();
        base.Dispose(disposing);
    }

    public override bool CanRead => originalStream.CanRead;

    public override bool CanSeek => false;

    public override bool CanWrite => originalStream.CanWrite;

    public override long Length => originalStream.Length;

    public override long Position
    {
        get => originalStream.Position;
        set => throw new NotSupportedException();
    }

    public override void Flush()
    {
        originalStream.Flush();
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
        throw new NotSupportedException();
    }
}
