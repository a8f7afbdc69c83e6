/*
 * Adapts a NetCoreServer plain TCP session to BaseDeviceSession. Socket callbacks are forwarded to
 * it, its Received event is raised again on this class, and outbound text is queued through it.
 */
using System.Net.Sockets;
using NetCoreServer;
using Dratavo.Connect.Simulators.Common;

namespace Dratavo.Connect.Simulators.Tcp.TcpServer
{
    public class DevicePlainTcpSession : TcpSession, ISession, IConcreteSession
    {
        private readonly BaseDeviceSession _baseDeviceSession;

        public event Action<byte[], long, long> Received;

        public DevicePlainTcpSession(NetCoreServer.TcpServer server, TimeSpan idleTimeout, TcpDevicesTeleHub teleHub, TcpSimulatorMetricsState metricsState)
            : base(server)
        {
            // Passing this lets the shared logic send data, query the connection state and
            // disconnect. Creating it also starts the send loop.
            _baseDeviceSession = new BaseDeviceSession(this, idleTimeout, teleHub, metricsState);
            // Re-raises the shared session's Received event so subscribers see it on this class.
            _baseDeviceSession.Received += (buffer, offset, size) => Received?.Invoke(buffer, offset, size);
        }

        protected override void OnConnected()
        {
            // For plain TCP, the idle timer and connection counters start as soon as the socket
            // connects.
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
        /// The explicit implementation exposes the library's connection state to BaseDeviceSession,
        /// which reads it to stop retrying sends and to decide whether to disconnect an idle
        /// session.
        /// </summary>
        bool IConcreteSession.IsConnected => base.IsConnected;
    }
}
