// Stands in for NetCoreServer.TcpServer / TcpSession (package NetCoreServer, not served): a real TCP
// listener that accepts clients on an address and port and gives each one a session.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NetCoreServer
{
    public class TcpServer
    {
        private TcpListener listener;
        private CancellationTokenSource stopping;

        public TcpServer(IPAddress address, int port)
        {
            Address = address;
            Port = port;
        }

        public IPAddress Address { get; }
        public int Port { get; }
        public bool IsStarted { get; private set; }

        protected virtual TcpSession CreateSession() => new TcpSession(this);

        public virtual bool Start()
        {
            if (IsStarted) return false;
            listener = new TcpListener(Address, Port);
            listener.Start();
            stopping = new CancellationTokenSource();
            IsStarted = true;
            _ = AcceptLoopAsync(stopping.Token);
            return true;
        }

        public virtual bool Stop()
        {
            if (!IsStarted) return false;
            IsStarted = false;
            stopping.Cancel();
            listener.Stop();
            return true;
        }

        private async Task AcceptLoopAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                Socket socket;
                // Any accept failure ends the loop silently here; NetCoreServer reports accept
                // errors through OnError.
                try { socket = await listener.AcceptSocketAsync(token).ConfigureAwait(false); }
                catch (Exception) { return; }
                var session = CreateSession();
                _ = session.RunAsync(socket, token);
            }
        }

        protected internal virtual void OnConnected(TcpSession session) { }
        protected internal virtual void OnDisconnected(TcpSession session) { }
        protected virtual void OnError(SocketError error) { }
    }

    public class TcpSession
    {
        private readonly object writeLock = new();
        private Socket socket;
        private Stream stream;
        private int connected;

        public TcpSession(TcpServer server) => Server = server;

        public TcpServer Server { get; }
        public Guid Id { get; } = Guid.NewGuid();
        public bool IsConnected => Volatile.Read(ref connected) == 1;

        /// <summary>The stream the session reads and writes; TLS sessions wrap it and handshake here.</summary>
        protected virtual Task<Stream> OpenStreamAsync(NetworkStream network, CancellationToken token) => Task.FromResult<Stream>(network);

        internal async Task RunAsync(Socket accepted, CancellationToken token)
        {
            socket = accepted;
            try
            {
                stream = await OpenStreamAsync(new NetworkStream(socket, ownsSocket: true), token).ConfigureAwait(false);
            }
            catch (Exception)
            {
                OnError(SocketError.ConnectionAborted);
                socket.Dispose();
                return;
            }
            Volatile.Write(ref connected, 1);
            OnConnected();
            Server.OnConnected(this);
            var buffer = new byte[8192];
            try
            {
                int read;
                while ((read = await stream.ReadAsync(buffer, token).ConfigureAwait(false)) > 0)
                {
                    OnReceived(buffer, 0, read);
                }
            }
            catch (Exception ex) when (ex is IOException or SocketException or OperationCanceledException or ObjectDisposedException)
            {
                if (ex.InnerException is SocketException se) OnError(se.SocketErrorCode);
            }
            Disconnect();
        }

        /// <summary>Queues the text to the client; false when the session is not connected.</summary>
        public virtual bool SendAsync(string text)
        {
            if (!IsConnected) return false;
            var data = Encoding.UTF8.GetBytes(text);
            try
            {
                // Writes synchronously under a lock here, unlike NetCoreServer, which buffers the
                // data and sends it in the background.
                lock (writeLock) stream.Write(data, 0, data.Length);
                return true;
            }
            catch (Exception ex) when (ex is IOException or ObjectDisposedException)
            {
                Disconnect();
                return false;
            }
        }

        public virtual bool Disconnect()
        {
            if (Interlocked.Exchange(ref connected, 0) == 0) return false;
            stream?.Dispose();
            OnDisconnected();
            Server.OnDisconnected(this);
            return true;
        }

        protected virtual void OnConnected() { }
        protected virtual void OnDisconnected() { }
        protected virtual void OnReceived(byte[] buffer, long offset, long size) { }
        protected virtual void OnError(SocketError error) { }
    }
}
