using System;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Comm
{
    /// <summary>
    /// Connection opened by this side to a <see cref="Service"/>.
    /// </summary>
    public class Client : DataLink
    {
        private readonly ConnectionConfiguration configuration;

        public Client(ConnectionConfiguration configuration, ConnectionIdManager idManager, IBufferManager bufferManager)
            : base(configuration, idManager, bufferManager)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Connects and, with TLS, authenticates the server and presents the client certificate
        /// (the configuration's local certificate when none is given). Returns false when the
        /// server cannot be reached or the handshake fails.
        /// </summary>
        /// <param name="reconnectInterval">Only -1 (no automatic reconnection) is supported; callers
        /// such as ServerConnectionManager reconnect themselves.</param>
        public async Task<bool> ConnectAsync(string host, int port, int reconnectInterval = -1, X509Certificate clientCertificate = null)
        {
            if (reconnectInterval > 0)
            {
                throw new ArgumentOutOfRangeException(nameof(reconnectInterval), "Automatic reconnection is not supported");
            }

            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            try
            {
                await socket.ConnectAsync(host, port).ConfigureAwait(false);
                await OpenAsync(socket, false, host, clientCertificate ?? configuration.LocalCertificate, CancellationToken.None).ConfigureAwait(false);
                return true;
            }
            catch (Exception ex) when (ex is SocketException || ex is System.IO.IOException || ex is System.Security.Authentication.AuthenticationException)
            {
                Log.Error($"{this}: cannot connect to {host}:{port}: {ex.Message}");
                socket.Dispose();
                Close();
                return false;
            }
        }
    }
}
