/*
 * Single-client named-pipe server in message mode. Init creates the stream, its cancellation
 * source and a PipeIOHandler. Start queues WaitForConnectionAsync, which on connect raises
 * MessengerConnected(true) and starts the receive loop. When the loop sees the client leave, it
 * calls NotifyDisconnection and OnClose, which raise MessengerConnected(false) and wait for the
 * next client. IO errors while waiting or sending rebuild the stream through ReCreateServer.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.XTSocket.NamedPipes
{
    [SupportedOSPlatform("windows")]
    internal sealed class PipeServer : IMessengerIpc, IDisposable, IPipeListener
    {
        readonly string pipeName;

        CancellationTokenSource? cancellationTokenSource;
        bool disposed;

        PipeIOHandler ioHandler;

        public PipeServer(string pipeName)
        {
            this.pipeName = pipeName;
            Init();
        }

        NamedPipeServerStream serverStream { get; set; }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            Stop();
            cancellationTokenSource.Dispose();
            serverStream.Dispose();
            disposed = true;
        }

        /// <summary>
        /// Disconnecting the server end frees the single instance, so a new WaitForConnectionAsync
        /// can accept another client.
        /// </summary>
        public void NotifyDisconnection()
        {
            if (serverStream.IsConnected)
            {
                serverStream.Disconnect();
            }
        }

        /// <summary>
        /// Runs after the receive loop ends with the stream disconnected and not cancelled.
        /// </summary>
        public void OnClose()
        {
            MessengerConnected?.Invoke(this, false);
            Task.Run(WaitForConnectionAsync, cancellationTokenSource.Token);
        }

        public event EventHandler<MessageReceivedEventArgs>? MessageReceived;

        public event EventHandler<bool>? MessengerConnected;

        public void OnMessageReceived(MessageReceivedEventArgs e)
        {
            MessageReceived?.Invoke(this, e);
        }

        public void StartOrConnect()
        {
            Start();
        }

        private void Init()
        {
            cancellationTokenSource = new CancellationTokenSource();
            PipeSecurity aclpipe = new PipeSecurity();
            // Only authenticated users get an access rule, and it allows reading and writing.
            aclpipe.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
            // Allows one instance, and message transmission mode lets the reader see message
            // boundaries through IsMessageComplete.
            serverStream = NamedPipeServerStreamAcl.Create(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 0, 0, aclpipe, HandleInheritability.None);
            ioHandler = new PipeIOHandler(serverStream, this, cancellationTokenSource.Token);
            disposed = false;
        }

        private void Start()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(PipeServer));
            }

            Task.Run(WaitForConnectionAsync, cancellationTokenSource.Token);
        }

        public void Stop()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(PipeServer));
            }

            // Cancelling stops both a pending connection wait and the receive loop, since they
            // share this token.
            cancellationTokenSource.Cancel();
        }

        public async Task Send(string message)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(PipeClient));
            }

            try
            {
                await ioHandler.Send(message);
            }
            catch (IOException)
            {
                // A broken pipe during a write tears down and rebuilds the stream; the message
                // being sent is not retried.
                ReCreateServer();
            }
        }

        private async Task ReCreateServer()
        {
            // Dispose cancels the old token. Init then makes a new source, stream and handler and
            // resets disposed, so the server can wait for a client again.
            Dispose();
            Init();
            await Task.Run(WaitForConnectionAsync, cancellationTokenSource.Token);
        }

        private async void WaitForConnectionAsync()
        {
            try
            {
                await serverStream.WaitForConnectionAsync(cancellationTokenSource.Token);
                ConnectionCallback();
            }
            catch (OperationCanceledException)
            {
            }
            catch (IOException)
            {
                ReCreateServer();
            }
        }

        /// <summary>
        /// Skips the notification when the server was disposed while the wait was pending.
        /// </summary>
        private void ConnectionCallback()
        {
            if (disposed)
            {
                return;
            }

            MessengerConnected?.Invoke(this, true);
            Task.Run(ioHandler.StartReceiver, cancellationTokenSource.Token);
        }
    }
}
