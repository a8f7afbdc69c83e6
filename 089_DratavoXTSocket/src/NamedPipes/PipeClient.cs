/*
 * Wraps a Windows named-pipe client stream that connects to a pipe on the local machine and
 * exchanges messages through a PipeIOHandler. StartOrConnect waits up to two seconds for a server,
 * switches the stream to message mode, starts the handler's receive loop on a background task and
 * raises MessengerConnected with true. The handler calls back through the IPipeListener methods to
 * pass on received messages and report disconnection. Stop cancels the token shared with the
 * handler, and Dispose closes the stream.
 */
using System.Runtime.Versioning;

namespace Dratavo.XTSocket.NamedPipes
{
    using Arguments;
    using System;
    using System.IO.Pipes;
    using System.Security.Principal;
    using System.Threading.Tasks;

    [SupportedOSPlatform("windows")]
    public sealed class PipeClient : IMessengerIpc, IDisposable, IPipeListener
    {
        private bool disposed = false;
        private NamedPipeClientStream clientStream { get; set; }
        private readonly PipeIOHandler ioHandler;
        private readonly System.Threading.CancellationTokenSource tokenSource = new System.Threading.CancellationTokenSource();

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<bool> MessengerConnected;


        public PipeClient(string pipeName)
        {
            // The server name "." means the local machine, and the handler below is given this
            // stream before any connection is made.
            clientStream = new NamedPipeClientStream(".",
                                               pipeName,
                                               PipeDirection.InOut,
                                               PipeOptions.Asynchronous);

            ioHandler = new PipeIOHandler(clientStream, this, tokenSource.Token);
        }

        public async void StartOrConnect()
        {
            try
            {
                if (disposed)
                {
                    throw new ObjectDisposedException("PipeClient");
                }

                // A timeout returns false, so the method exits without raising any event; other
                // connection errors go to the catch block.
                if (!await ConnectAsync(2000))
                {
                    return;
                }

                // Set only after connecting, because the stream must be connected before its read
                // mode can be changed.
                clientStream.ReadMode = PipeTransmissionMode.Message;

                _ = Task.Run(ioHandler.StartReceiver, tokenSource.Token);
                MessengerConnected?.Invoke(this, true);
            }
            catch (Exception)
            {
                // An error here cannot reach the caller of an async void method, so the call
                // returns quietly and MessengerConnected is not raised.
                return;
            }
        }

        private async Task<Boolean> ConnectAsync(int timeout)
        {
            try
            {
                await clientStream.ConnectAsync(timeout);
            }
            catch (TimeoutException)
            {
                return false;
            }
            return true;
        }

        public async Task Send(string message)
        {
            if (disposed)
            {
                throw new ObjectDisposedException("PipeClient");
            }
            await ioHandler.Send(message);
        }

        public void Stop()
        {
            // Cancels the token that the handler and its receive task were given, but the stream
            // stays open until Dispose.
            tokenSource.Cancel();
        }

        public void OnMessageReceived(MessageReceivedEventArgs msg)
        {
            MessageReceived?.Invoke(this, msg);
        }

        public void NotifyDisconnection()
        {
            MessengerConnected?.Invoke(this, false);
        }

        public void OnClose()
        {
            MessengerConnected?.Invoke(this, false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes a second call do nothing, and the finalizer passes false so the
        /// stream is not touched from finalization.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    clientStream.Dispose();
                }

                disposed = true;
            }
        }

        ~PipeClient()
        {
            this.Dispose(false);
        }
    }
}
