/*
 * Sends and receives whole text messages over a pipe stream, encoded as UTF-16. Initialize must be
 * called with the stream before ReadString or WriteString, because both use the stored stream.
 * ReadString gathers chunks until the pipe reports the message complete; WriteString encodes the
 * text, writes and flushes it, then waits for the other end to read.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Pipe;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Pipe
{
    /// <see cref="IPipeStreamString" />
    internal sealed class PipeStreamString : IPipeStreamString
    {
        private PipeStream _pipeStream;

        /// <see cref="IPipeStreamString" />
        public void Initialize(PipeStream pipeStream)
        {
            _pipeStream = pipeStream ?? throw new ArgumentNullException(nameof(pipeStream));
        }

        /// <summary>
        ///     Read message from the stream and returns it.
        /// </summary>
        public async Task<string> ReadString()
        {
            // A message longer than the 256-byte buffer takes several reads; a 600-byte message
            // arrives as 256, 256 and 88 bytes.
            var cbBytes = 256;
            var echoBytes = new byte[cbBytes];
            var message = new StringBuilder();

            // When the stream cannot be read, an empty string is returned without reading.
            if (_pipeStream.CanRead)
            {
                do
                {
                    var bytesRead = await _pipeStream.ReadAsync(echoBytes, 0, cbBytes);
                    // A read of zero bytes means the other end has closed the pipe, so reading
                    // stops with an exception instead of looping.
                    if (bytesRead > 0)
                    {
                        message.Append(Encoding.Unicode.GetString(echoBytes, 0, bytesRead));
                        Array.Clear(echoBytes, 0, echoBytes.Length);
                    }
                    else
                    {
                        throw new InvalidOperationException("disconnected.");
                    }
                } while (!_pipeStream.IsMessageComplete);
            }

            return message.ToString();
        }

        /// <summary>
        ///     Write message on the pipe stream.
        /// </summary>
        public async Task WriteString(string message)
        {
            var bytes = Encoding.Unicode.GetBytes(message);
            // When the stream cannot be written, the method returns without sending anything.
            if (_pipeStream.CanWrite)
            {
                await _pipeStream.WriteAsync(bytes, 0, bytes.Length);
                await _pipeStream.FlushAsync();
                // Blocks until the other end has read every byte written; this call is supported
                // only on Windows.
                _pipeStream.WaitForPipeDrain();
            }
        }
    }
}
