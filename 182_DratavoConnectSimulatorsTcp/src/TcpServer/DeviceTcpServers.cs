using System.Collections.Concurrent;
using System.Net;
using NetCoreServer;
using Dratavo.Connect.Simulators.Common;

namespace Dratavo.Connect.Simulators.Tcp
{
    /// <summary>
    /// What a device's TCP server is built from: where it listens, how long an idle client may stay
    /// and where session telemetry goes.
    /// </summary>
    public record CreateTcpServerDto(IPAddress Address, int Port, TimeSpan IdleTimeout, TcpDevicesTeleHub TeleHub, TcpSimulatorMetricsState MetricsState);
}

namespace Dratavo.Connect.Simulators.Tcp.TcpServer
{
    /// <summary>
    /// Plain TCP server of one device: re-raises what any client sends and answers to every
    /// connected client.
    /// </summary>
    internal sealed class DevicePlainTcpServer(CreateTcpServerDto dto) : NetCoreServer.TcpServer(dto.Address, dto.Port), ITcpServer
    {
        /// <summary>
        /// Connected sessions keyed by session Id, so each one is added on connect and removed on
        /// disconnect.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ISession> sessions = new();

        public event Action<byte[], long, long> Received;
        public event Action Disconnected;

        protected override TcpSession CreateSession()
        {
            var session = new DevicePlainTcpSession(this, dto.IdleTimeout, dto.TeleHub, dto.MetricsState);
            // Data from every session is raised through one server event, with no session
            // identity.
            session.Received += (buffer, offset, size) => Received?.Invoke(buffer, offset, size);
            return session;
        }

        /// <summary>
        /// The cast throws InvalidCastException if a session does not implement ISession.
        /// </summary>
        protected override void OnConnected(TcpSession session) => sessions[session.Id] = (ISession)session;

        protected override void OnDisconnected(TcpSession session)
        {
            sessions.TryRemove(session.Id, out _);
            // Raised once for each session that disconnects, without saying which one.
            Disconnected?.Invoke();
        }

        public void Send(string text)
        {
            // Values returns a snapshot, so a session that connects during the loop misses this
            // text. With no sessions, nothing is sent.
            foreach (var session in sessions.Values) session.EnqueueForSend(text);
        }
    }

    /// <summary>
    /// TLS variant of <see cref="DevicePlainTcpServer"/>.
    /// </summary>
    internal sealed class DeviceSslTcpServer(SslContext context, CreateTcpServerDto dto) : SslServer(context, dto.Address, dto.Port), ITcpServer
    {
        private readonly ConcurrentDictionary<Guid, ISession> sessions = new();

        public event Action<byte[], long, long> Received;
        public event Action Disconnected;

        protected override TcpSession CreateSession()
        {
            var session = new DeviceSslTcpSession(this, dto.IdleTimeout, dto.TeleHub, dto.MetricsState);
            session.Received += (buffer, offset, size) => Received?.Invoke(buffer, offset, size);
            return session;
        }

        /// <summary>
        /// As in the plain server, the cast requires sessions that implement ISession.
        /// </summary>
        protected override void OnConnected(TcpSession session) => sessions[session.Id] = (ISession)session;

        protected override void OnDisconnected(TcpSession session)
        {
            sessions.TryRemove(session.Id, out _);
            Disconnected?.Invoke();
        }

        public void Send(string text)
        {
            // Enqueues the same text on every session in the snapshot; it does not wait for
            // delivery.
            foreach (var session in sessions.Values) session.EnqueueForSend(text);
        }
    }
}
