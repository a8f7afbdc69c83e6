/*
 * Adapts a NetCoreServer TLS session to BaseDeviceSession. Callbacks are forwarded to it, its
 * Received event is raised again on this class, and outbound text is queued through it, mirroring
 * the plain session.
 */
using System.Net.Sockets;
using NetCoreServer;
using Dratavo.Connect.Simulators.Common;

namespace Dratavo.Connect.Simulators.Tcp.TcpServer
{
    internal sealed class DeviceSslTcpSession : SslSession, ISession, IConcreteSession
    {
         private readonly BaseDeviceSession _baseDeviceSession;

        public event Action<byte[], long, long> Received;

        public DeviceSslTcpSession(NetCoreServer.SslServer server, TimeSpan idleTimeout, TcpDevicesTeleHub teleHub, TcpSimulatorMetricsState metricsState) : base(server)
        {
            // Passing this lets the shared logic send data and check or close the connection.
            // Creating it also starts the send loop.
            _baseDeviceSession = new BaseDeviceSession(this, idleTimeout, teleHub, metricsState);
            _baseDeviceSession.Received += (buffer, offset, size) => Received?.Invoke(buffer, offset, size);
        }

        /// <summary>
        /// The idle timer and connection counters start only after the TLS handshake completes, not
        /// when the socket first connects.
        /// </summary>
        protected override void OnHandshaked()
        {
            _baseDeviceSession.OnConnected();
        }

        protected override void OnDisconnected()
        {
            _baseDeviceSession.OnDisconnected();
        }

        protected override void OnReceived(byte[] buffer, long offset, long size)
        {
            _baseDeviceSession.OnReceived(buffer, offset, size);
        }

        protected override void OnError(SocketError error)
        {
            _baseDeviceSession.OnError(error);
        }

        public void EnqueueForSend(string text)
        {
            _baseDeviceSession.EnqueueForSend(text);
        }

        /// <summary>
        /// The explicit implementation exposes the library's connection state, which
        /// BaseDeviceSession reads to stop retrying sends and to decide whether to disconnect an
        /// idle session.
        /// </summary>
        bool IConcreteSession.IsConnected => base.IsConnected;
    }
}
