using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.SurfBrowser.WindowsModern.Pipe
{
    /// <summary>
    /// Common part of a pipe connection: writes strings, and reads them until the other end
    /// disconnects, raising MessageReceived for each one and Disconnected at the end.
    /// </summary>
    public abstract class NamedPipeBase : IPcConnection
    {
        private IPipeStreamString pipeStreamString;

        public event EventHandler Disconnected;

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Binds the connection to the reader/writer of the current pipe stream.
        /// </summary>
        protected void Initialize(IPipeStreamString streamString)
        {
            pipeStreamString = streamString ?? throw new ArgumentNullException(nameof(streamString));
        }

        protected Task Send(string message)
        {
            if (pipeStreamString == null)
            {
                throw new InvalidOperationException("The pipe connection is not initialized.");
            }

            return pipeStreamString.WriteString(message);
        }

        /// <summary>
        /// Reads messages until the pipe is closed, broken or the token is cancelled.
        /// </summary>
        protected async Task StartReading(CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var message = await pipeStreamString.ReadString();
                    if (!string.IsNullOrEmpty(message))
                    {
                        MessageReceived?.Invoke(this, new MessageReceivedEventArgs(message));
                    }
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is IOException || ex is ObjectDisposedException)
            {
                // The other end closed or broke the pipe.
            }

            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        public abstract void Dispose();
    }
}
