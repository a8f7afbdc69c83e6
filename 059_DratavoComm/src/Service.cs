using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Comm
{
    /// <summary>
    /// Listens on an end point and opens a <see cref="DataLink"/> for every accepted client, with
    /// the TLS settings and protocol handler of <see cref="Configuration"/>.
    /// </summary>
    public class Service : IDisposable
    {
        /// <summary>
        /// A client that has not finished connecting, including TLS, within 30 s is dropped.
        /// </summary>
        private const int HandshakeTimeoutMilliseconds = 30000;

        private readonly ConnectionIdManager idManager = new ConnectionIdManager();
        /// <summary>
        /// Used as a concurrent set of links; the value is ignored.
        /// </summary>
        private readonly ConcurrentDictionary<DataLink, bool> links = new ConcurrentDictionary<DataLink, bool>();
        private TcpListener listener;

        public Service()
        {
        }

        public ConnectionConfiguration Configuration { get; } = new ConnectionConfiguration();

        /// <summary>
        /// Starts listening; an IPv6 "any" end point also accepts IPv4 clients.
        /// </summary>
        public void Start(IPEndPoint endPoint)
        {
            if (listener != null)
            {
                throw new InvalidOperationException("Service already started");
            }
            var newListener = new TcpListener(endPoint);
            if (endPoint.AddressFamily == AddressFamily.InterNetworkV6 && endPoint.Address.Equals(IPAddress.IPv6Any))
            {
                // Dual mode is switched on only for the IPv6 wildcard address; any other IPv6
                // address accepts only IPv6 clients.
                newListener.Server.DualMode = true;
            }
            newListener.Start();
            // The listener is stored only after Start succeeds, so a failed Start can be retried.
            listener = newListener;
            Log.Event($"Service: listening on {newListener.LocalEndpoint}");
            _ = AcceptLoopAsync(newListener);
        }

        /// <summary>
        /// Stops listening and closes the connections of this service.
        /// </summary>
        public void Stop()
        {
            // The exchange lets only one of several concurrent Stop calls do the work.
            var current = Interlocked.Exchange(ref listener, null);
            if (current == null)
            {
                return;
            }
            current.Stop();
            foreach (var link in links.Keys)
            {
                link.Close();
            }
            links.Clear();
            Log.Event("Service: stopped");
        }

        public void Dispose()
        {
            Stop();
            GC.SuppressFinalize(this);
        }

        private async Task AcceptLoopAsync(TcpListener current)
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = await current.AcceptSocketAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // After Stop, listener is no longer this one, so the failure Stop causes is
                    // not logged.
                    if (listener == current)
                    {
                        Log.Error($"Service: accept failed: {ex.Message}");
                    }
                    return;
                }
                foreach (var closedLink in links.Keys)
                {
                    if (!closedLink.IsConnected)
                    {
                        links.TryRemove(closedLink, out _);
                    }
                }
                // Not awaited, so a slow handshake does not delay further accepts.
                _ = OpenLinkAsync(socket);
            }
        }

        private async Task OpenLinkAsync(Socket socket)
        {
            var link = new DataLink(Configuration, idManager, SohBufferManager.Instance);
            // Registered before the handshake, so Stop can close a link that is still connecting.
            links[link] = true;
            try
            {
                using var timeout = new CancellationTokenSource(HandshakeTimeoutMilliseconds);
                await link.OpenAsync(socket, true, null, null, timeout.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error($"Service: connection from {link.RemoteEndPointAsString} refused: {ex.Message}");
                links.TryRemove(link, out _);
                // The socket is disposed here as well, because OpenAsync may have failed before
                // the link took it over.
                socket.Dispose();
                link.Close();
            }
        }
    }
}
