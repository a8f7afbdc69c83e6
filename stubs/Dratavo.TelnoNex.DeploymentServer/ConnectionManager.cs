// Stand-in for Dratavo.TelnoNex.DeploymentServer.ConnectionManager (pool of comm connections to other servers),
// declared nowhere in this tree.
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DeploymentServer
{
    /// <summary>
    /// Keeps idle connections per host and port; <see cref="TakeAsync"/> hands one out or connects a new one.
    /// </summary>
    public class ConnectionManager
    {
        private readonly Server server;
        private readonly ConcurrentDictionary<string, ConcurrentQueue<ICommConnection>> idle = new ConcurrentDictionary<string, ConcurrentQueue<ICommConnection>>();
        private readonly ConcurrentDictionary<string, int> reserved = new ConcurrentDictionary<string, int>();

        public ConnectionManager(Server server)
        {
            this.server = server ?? throw new ArgumentNullException(nameof(server));
        }

        public X509Certificate ClientCertificate { get; set; }

        /// <summary>Idle connections kept per host.</summary>
        public int MaxSize { get; set; } = 5;

        /// <summary>Connect timeout in milliseconds.</summary>
        public int Timeout { get; set; } = -1;

        /// <summary>Reconnect interval of new connections; -1 for none.</summary>
        public int ConnectInterval { get; set; } = -1;

        /// <summary>Raises the idle limit of one host to at least <paramref name="count"/>.</summary>
        public void Reserve(string host, int port, int count)
        {
            reserved.AddOrUpdate(Key(host, port), count, (_, current) => Math.Max(current, count));
        }

        public async Task<ICommConnection> TakeAsync(string host, int port)
        {
            if (idle.TryGetValue(Key(host, port), out var queue))
            {
                while (queue.TryDequeue(out var pooled))
                {
                    if (pooled.DataLink?.IsConnected == true)
                    {
                        return pooled;
                    }
                }
            }
            return await server.Environment.ConnectAsync(host, port, ClientCertificate, false, Timeout, ConnectInterval).ConfigureAwait(false);
        }

        public void Return(ICommConnection connection)
        {
            if (connection?.DataLink?.IsConnected != true)
            {
                return;
            }
            var key = connection.DataLink.RemoteEndPointAsString;
            var queue = idle.GetOrAdd(key, _ => new ConcurrentQueue<ICommConnection>());
            if (queue.Count < Math.Max(MaxSize, reserved.TryGetValue(key, out var count) ? count : 0))
            {
                queue.Enqueue(connection);
            }
            else
            {
                connection.Disconnect();
            }
        }

        private static string Key(string host, int port) => $"{host}:{port}";
    }
}
