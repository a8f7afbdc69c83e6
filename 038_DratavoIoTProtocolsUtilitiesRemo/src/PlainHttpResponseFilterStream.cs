/*
 * Wraps a connection's plaintext stream so that each HTTP response's header block is buffered,
 * cleared of lines that have no colon, and replayed to the reader before body bytes pass through.
 * ReadAsync runs a two-state cycle. In the header state it fills a pooled buffer until a blank
 * line ends the headers, then serves the buffered header and any body bytes read along with it.
 * After that it reads directly from the wrapped stream while counting down the expected body
 * length. When the count reaches zero, the state resets so the next response on the same
 * connection is parsed again. Writes and synchronous reads go straight to the wrapped stream.
 */
namespace Dratavo.IoT.Protocols.Utilities.RemoteControl
{
    using System;
    using System.Buffers;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    using Dratavo.IoT.Common.Logging;

    public class PlainHttpResponseFilterStream : Stream
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Stream originalStream;

        /// <summary>
        /// Pooled buffer that holds the current response's header bytes plus any body bytes read
        /// with them; it is kept across responses and replaced when it must grow.
        /// </summary>
        private IMemoryOwner<byte> InternalMemoryBuffer { get; set; }
        /// <summary>
        /// BufferOffset counts buffered bytes already handed to the caller, and UsedBufferLength
        /// counts the valid bytes in the buffer.
        /// </summary>
        private int BufferOffset { get; set; }
        private int UsedBufferLength { get; set; }
        private int HeaderLength { get; set; }
        /// <summary>
        /// Body bytes still expected from the wrapped stream after the buffered part; int.MaxValue
        /// means no length is known, so the body runs until the connection ends.
        /// </summary>
        private int ExpectedUnreadContentLength { get; set; }
        private HttpResponseProcessingState ProcessingState { get; set; }

        public PlainHttpResponseFilterStream(Stream originalStream)
        {
            this.originalStream = originalStream;
        }

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default)
        {
            // Headers are parsed once per response, and each wrapped read is capped at the
            // caller's buffer length.
            if (ProcessingState == HttpResponseProcessingState.ExpectingHeaders)
            {
                await ReadHeadersToInternalBufferAsync(buffer.Length, ct).ConfigureAwait(false);
            }

            // Cancellation during header reading returns 0 without handing out any buffered bytes.
            if (ct.IsCancellationRequested)
            {
                return 0;
            }

            if (BufferOffset < UsedBufferLength)
            {
                // Copy as much as fits: with 150 bytes buffered, offset 100 and an 80-byte caller
                // buffer, 50 bytes are copied.
                var copyLength = buffer.Length;

                if (BufferOffset + buffer.Length > UsedBufferLength)
                {
                    copyLength = UsedBufferLength - BufferOffset;
                }

                var bufferToCopy = InternalMemoryBuffer.Memory.Slice(BufferOffset, copyLength);
                bufferToCopy.CopyTo(buffer);
                BufferOffset += copyLength;

                // Once the buffer is drained and no body bytes remain, the next read starts
                // parsing a new response.
                if (BufferOffset >= UsedBufferLength && ExpectedUnreadContentLength == 0)
                {
                    PrepareInternalBufferForNextRequest();
                }

                return copyLength;
            }

            // Past the buffered part, bytes come straight from the wrapped stream and are counted
            // against the remaining body length unless that length is unbounded.
            var value = await originalStream.ReadAsync(buffer, ct).ConfigureAwait(false);
            if (ExpectedUnreadContentLength != int.MaxValue)
            {
                ExpectedUnreadContentLength -= value;
            }

            if (ExpectedUnreadContentLength <= 0)
            {
                PrepareInternalBufferForNextRequest();
            }

            return value;
        }

        /// <summary>
        /// Appends chunks of the caller's length to the internal buffer until the header terminator
        /// appears, then records the header and remaining body lengths and switches to the content
        /// state. It stops early on cancellation, on end of stream, or once more than 20,000 bytes
        /// are buffered without a terminator; in those cases the state stays at headers and the
        /// buffered bytes are served unparsed.
        /// </summary>
        private async Task ReadHeadersToInternalBufferAsync(int length, CancellationToken ct = default)
        {
            while (!ct.IsCancellationRequested && ProcessingState == HttpResponseProcessingState.ExpectingHeaders)
            {
                EnsureBuffer(length);

                var bufferMemory = InternalMemoryBuffer.Memory;
                var bufferSlice = bufferMemory.Slice(UsedBufferLength, length);
                var bytesRead = await originalStream.ReadAsync(bufferSlice, ct).ConfigureAwait(false);
                if (bytesRead <= 0)
                {
                    break;
                }

                UsedBufferLength += bytesRead;
                bufferMemory = InternalMemoryBuffer.Memory;
                var workingSlice = bufferMemory.Slice(0, UsedBufferLength);
                // The whole buffer is searched on each pass, so a terminator split across two
                // reads is still found.
                var headerEnd = workingSlice.Span.IndexOf(DoubleCrLf);
                if (headerEnd == -1)
                {
                    if (UsedBufferLength > 20_000)
                    {
                        Log.Warn("Internal buffer is exceeding 20Kb, not detecting any double CRLF");
                        break;
                    }

                    continue;
                }

                var headerValue = System.Text.Encoding.ASCII.GetString(workingSlice.Span[..headerEnd]);
                // Splitting on CR and LF and dropping empty entries yields one entry per header
                // line, with the status line first.
                var headers = headerValue.Split(HeaderDelimiters, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToArray();
                var originalHeaderCount = headers.Length;
                HeaderLength = headerEnd;
                // Body bytes already buffered past the terminator: 150 bytes buffered with a
                // 100-byte header gives 150 - 100 - 4 = 46.
                var expectedBufferedContentLength = workingSlice.Span.Length - HeaderLength - DoubleCrLf.Length;
                headers = StripInvalidHeaders(headers);
                if (originalHeaderCount != headers.Length)
                {
                    // The rebuilt buffer holds the cleaned header, then the original terminator
                    // and any body bytes, so the buffered body count is taken from this remaining
                    // slice.
                    var remainingBuffer = workingSlice[headerEnd..];
                    expectedBufferedContentLength = remainingBuffer.Length - DoubleCrLf.Length;
                    var newHeaderValue = string.Join("\r\n", headers);
                    HeaderLength = ReplaceHeadersInInternalBuffer(newHeaderValue, remainingBuffer.Span);
                    Log.Debug("Invalid HTTP header detected and removed.");
                }

                // 1xx, 204 and 304 responses have no body; any other response without
                // Content-Length is read to the end of the connection.
                var statusCode = headers.FirstOrDefault()?.Split(' ').ElementAtOrDefault(1) ?? string.Empty;
                // 1xx, 204 and 304 responses count as having a known length; without a
                // Content-Length header, that length parses as 0.
                var hasContentLength = statusCode.StartsWith('1') || statusCode is "204" or "304" || headers.Any(x => x.StartsWith("Content-Length", StringComparison.OrdinalIgnoreCase));
                // For example, Content-Length 200 with 46 bytes already buffered leaves 154 bytes
                // to read directly.
                ExpectedUnreadContentLength = hasContentLength ? GetContentLength(headers) - expectedBufferedContentLength : int.MaxValue;

                ProcessingState = HttpResponseProcessingState.ExpectingContent;
            }
        }

        /// <summary>
        /// Keeps the rented buffer for reuse and clears only the counters and the state.
        /// </summary>
        private void PrepareInternalBufferForNextRequest()
        {
            ProcessingState = HttpResponseProcessingState.ExpectingHeaders;
            BufferOffset = 0;
            UsedBufferLength = 0;
            HeaderLength = 0;
        }

        /// <summary>
        /// Ensures there is room for additionalBytes after the used bytes. The first rent requests
        /// additionalBytes alone, since nothing is buffered yet. Because the pool may return a
        /// larger block, Memory.Length is compared rather than the size originally requested.
        /// </summary>
        private void EnsureBuffer(int additionalBytes)
        {
            if (InternalMemoryBuffer == null)
            {
                InternalMemoryBuffer = MemoryPool<byte>.Shared.Rent(additionalBytes);
                return;
            }

            var currentLength = InternalMemoryBuffer.Memory.Length;
            if (currentLength < UsedBufferLength + additionalBytes)
            {
                var newBuffer = MemoryPool<byte>.Shared.Rent(UsedBufferLength + additionalBytes);
                InternalMemoryBuffer.Memory.Slice(0, UsedBufferLength).CopyTo(newBuffer.Memory);
                ExchangeBuffer(newBuffer, UsedBufferLength);
            }
        }

        /// <summary>
        /// Writes the ASCII header bytes, then the remaining bytes, into a fresh pooled buffer and
        /// makes it current; returns the header's byte count, which becomes HeaderLength.
        /// </summary>
        private int ReplaceHeadersInInternalBuffer(ReadOnlySpan<char> sourceHeader, ReadOnlySpan<byte> sourceRemainingBuffer)
        {
            var newBufferLength = sourceHeader.Length + sourceRemainingBuffer.Length;
            var target = MemoryPool<byte>.Shared.Rent(newBufferLength);
            var headerLength = System.Text.Encoding.ASCII.GetBytes(sourceHeader, target.Memory.Span);
            if (sourceRemainingBuffer.Length > 0)
            {
                var targetSpan = target.Memory.Span;
                var unusedTargetBufferSpan = targetSpan[headerLength..];
                sourceRemainingBuffer.CopyTo(unusedTargetBufferSpan);
            }

            ExchangeBuffer(target, newBufferLength);
            return headerLength;
        }

        /// <summary>
        /// Returns the old buffer to its pool before adopting the new one and setting the valid
        /// length.
        /// </summary>
        private void ExchangeBuffer(IMemoryOwner<byte> newBuffer, int usedLength)
        {
            InternalMemoryBuffer?.Dispose();
            InternalMemoryBuffer = newBuffer;
            UsedBufferLength = usedLength;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return Read(buffer.AsSpan(offset, count));
        }

        /// <summary>
        /// Synchronous reads bypass header buffering and filtering entirely.
        /// </summary>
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

        /// <summary>
        /// Keeps the first line as the status line and drops any later line that has no colon.
        /// </summary>
        private static string[] StripInvalidHeaders(string[] headers)
        {
            var response = headers.Take(1);
            var headerPairs = headers.Skip(1).Where(x => x.Contains(':'));
            return response.Concat(headerPairs).ToArray();
        }

        /// <summary>
        /// Splits the first Content-Length line on ':' and expects exactly two parts; int.TryParse
        /// accepts the surrounding spaces. A missing or unparseable value gives 0.
        /// </summary>
        private static int GetContentLength(string[] headers)
        {
            var headerValue = headers.FirstOrDefault(x => x.StartsWith("Content-Length", StringComparison.OrdinalIgnoreCase))?.Split(':');
            if (headerValue != null && headerValue.Length == 2 && int.TryParse(headerValue[1], out var contentLength))
            {
                return contentLength;
            }

            return 0;
        }

        /// <summary>
        /// CR LF CR LF, the blank line that ends an HTTP header block.
        /// </summary>
        private static readonly byte[] DoubleCrLf = [13, 10, 13, 10];
        private static readonly char[] HeaderDelimiters = ['\r', '\n'];

        private enum HttpResponseProcessingState
        {
            ExpectingHeaders = 0,
            ExpectingContent = 1,
        }
    }
}
