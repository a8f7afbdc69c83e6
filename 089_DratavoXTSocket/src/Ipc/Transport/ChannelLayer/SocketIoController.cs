/*
 * Frames text messages over a connected socket as a 4-byte big-endian length prefix followed by
 * the UTF-8 bytes. WriteMessageAsync builds the whole frame in one buffer and writes it with a
 * single call; for example "hi" becomes 00 00 00 02 68 69, six bytes in total. StartReceiverAsync
 * loops reading a prefix and then exactly that many payload bytes, raising MessageReceivedEvent
 * for each non-blank message. ReceiverStatusEvent reports true when the loop starts and false
 * whenever it ends.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.ChannelLayer.Interfaces;

namespace Dratavo.XTSocket.Ipc.Transport.ChannelLayer
{
    internal class SocketIoController : ISocketIo
    {
        public event EventHandler<string> MessageReceivedEvent;
        public event EventHandler<bool> ReceiverStatusEvent;

        private ISocket connectedSocket;
        private readonly ILogger<SocketIoController> logger;

        private const int PAYLOAD_SIZE_PREFIX_LENGTH = 4;
        private const int CHUNK_SIZE = 512;

        public SocketIoController(ISocket connectedSocket, ILogger<SocketIoController> logger = null)
        {
            this.connectedSocket = connectedSocket;
            this.logger = logger ?? NullLogger<SocketIoController>.Instance;
        }

        public ISocket GetSocket()
        {
            return connectedSocket;
        }

        public async Task WriteMessageAsync(string message, CancellationToken cancellationToken = default)
        {
            logger.LogDebug("Write Message: {message}", message);

            var messageUTF8Array = Encoding.UTF8.GetBytes(message);
            var buffSize = PAYLOAD_SIZE_PREFIX_LENGTH + messageUTF8Array.Length;

            var buffer = new byte[buffSize];
            var span = buffer.AsSpan();

            // The prefix counts encoded bytes, not characters, so multi-byte characters are
            // measured correctly.
            BinaryPrimitives.WriteInt32BigEndian(span.Slice(0, PAYLOAD_SIZE_PREFIX_LENGTH), messageUTF8Array.Length);

            messageUTF8Array.AsSpan().CopyTo(buffer.AsSpan().Slice(PAYLOAD_SIZE_PREFIX_LENGTH));

            logger.LogDebug("Write Message of total bytes: {Bytes}", buffSize);

            await connectedSocket.WriteAsync(buffer, 0, buffSize, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task StartReceiverAsync(CancellationToken cancellationToken = default)
        {
            logger.LogDebug("Receiver started");

            try
            {
                ReceiverStatusEvent?.Invoke(this, true);
                while (!cancellationToken.IsCancellationRequested)
                {
                    var messageLength = await ReadLengthOfMessagePrefixAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    // A non-positive value covers both the -1 returned on a closed socket and a
                    // prefix whose top bit is set, since the prefix is read as a signed integer.
                    if (messageLength <= 0)
                    {
                        logger.LogDebug("Received <= 0, connection closed");
                        return;
                    }

                    logger.LogDebug("Buff alloc: {messageLength} byte(s)", messageLength);

                    var message = await ReadMessageOfLength(messageLength, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    // An empty string also comes back when the socket closes mid-message, so such
                    // partial frames are skipped rather than raised.
                    if (!string.IsNullOrWhiteSpace(message))
                        MessageReceivedEvent?.Invoke(this, message);
                }
            }
            catch (Exception exception)
            {
                logger.LogDebug(exception, "Receiver error: {Message}", exception.Message);
            }
            finally
            {
                // Runs on every exit path, including cancellation, a closed socket and a caught
                // exception, so subscribers always learn that receiving stopped.
                ReceiverStatusEvent?.Invoke(this, false);
            }
        }

        private async Task<int> ReadLengthOfMessagePrefixAsync(CancellationToken cancellationToken)
        {
            var size = new byte[PAYLOAD_SIZE_PREFIX_LENGTH];

            var totalRead = 0;
            // A single read may return fewer bytes than asked for, so reading repeats until all
            // four prefix bytes have arrived.
            while (totalRead < PAYLOAD_SIZE_PREFIX_LENGTH)
            {
                var readSize = await connectedSocket.ReadAsync(size, totalRead, PAYLOAD_SIZE_PREFIX_LENGTH - totalRead, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                if (readSize <= 0)
                    return -1;
                totalRead += readSize;
            }
            return BinaryPrimitives.ReadInt32BigEndian(size);
        }

        private async Task<string> ReadMessageOfLength(int messageLengthInBytes, CancellationToken cancellationToken)
        {
            logger.LogDebug("ReadMessageOfLength: size: {MessageLength}", messageLengthInBytes);

            // The chunk is at most 512 bytes; a 1300-byte message is read as 512, 512 and then 276
            // bytes.
            byte[] chunk = new byte[Math.Min(CHUNK_SIZE, messageLengthInBytes)];
            using var received = new MemoryStream(chunk.Length);

            int totalBytesRead = 0;

            while (totalBytesRead < messageLengthInBytes)
            {
                var currentChunk = Math.Min(chunk.Length, messageLengthInBytes - totalBytesRead);
                var bytesRead = await connectedSocket.ReadAsync(chunk, 0, currentChunk, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                if (bytesRead <= 0)
                {
                    logger.LogDebug("Socket closed before full message was read. Expected: {Expected}, Actual: {Actual}", messageLengthInBytes, totalBytesRead);
                    return string.Empty;
                }

                received.Write(chunk, 0, bytesRead);
                totalBytesRead += bytesRead;
            }
            // GetBuffer can be longer than the written data, so only the first Length bytes are
            // decoded.
            return Encoding.UTF8.GetString(received.GetBuffer(), 0, (int)received.Length);
        }
    }
}
