/*
 * Reads and writes UTF-8 text on a message-mode pipe stream on behalf of an IPipeListener.
 * StartReceiver loops over reads and decodes bytes into a builder until the stream marks the
 * message complete, then hands the whole text to the listener. A zero-length read reports a
 * disconnection. When the stream drops without cancellation, the loop ends with OnClose.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.XTSocket.NamedPipes
{
    internal class PipeIOHandler
    {
        const int BUFFER_SIZE = 8125;
        /// <summary>
        /// Each read asks for at most 255 bytes, so a longer message arrives over several reads
        /// that are appended until IsMessageComplete is true.
        /// </summary>
        const int MAX_READ_SIZE = 255;
        readonly IPipeListener pipeListener;
        readonly PipeStream stream;
        readonly CancellationToken token;

        public PipeIOHandler(PipeStream stream, IPipeListener pipeListener, CancellationToken token)
        {
            this.stream = stream;
            this.pipeListener = pipeListener;
            this.token = token;
        }

        public async Task StartReceiver()
        {
            byte[] buffer = new byte[BUFFER_SIZE];
            StringBuilder message = new();
            Decoder decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(BUFFER_SIZE)];
            while (!token.IsCancellationRequested)
            {
                var size = 0;
                size = await ReadAsync(buffer);
                if (size <= 0)
                {
                    pipeListener.NotifyDisconnection();
                    break;
                }

                // The Decoder keeps partial multi-byte sequences between reads, so a character
                // split across two reads still decodes; it flushes only at the end of a message.
                var charCount = decoder.GetChars(buffer, 0, size, chars, 0, stream.IsMessageComplete);
                message.Append(chars, 0, charCount);
                if (stream.IsMessageComplete)
                {
                    pipeListener.OnMessageReceived(new MessageReceivedEventArgs(message.ToString()));
                    message.Clear();
                }

                if (!stream.IsConnected)
                {
                    break;
                }
            }

            if (!stream.IsConnected && !token.IsCancellationRequested)
            {
                pipeListener.OnClose();
            }
        }

        private async Task<int> ReadAsync(byte[] buffer)
        {
            try
            {
                return await stream.ReadAsync(buffer.AsMemory(0, MAX_READ_SIZE), token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (InvalidOperationException)
            {
            }

            // Cancellation or an invalid stream state is reported as 0 bytes, which the receive
            // loop treats as a disconnection.
            return 0;
        }

        public async Task Send(string msg)
        {
            var b = Encoding.UTF8.GetBytes(msg);
            // When the stream is not connected, the message is dropped without an error.
            if (stream.IsConnected)
            {
                await WriteAsync(b, 0, b.Length);
            }
        }

        private async Task WriteAsync(byte[] msg, int offset, int count)
        {
            try
            {
                await stream.WriteAsync(msg.AsMemory(offset, count), token);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
