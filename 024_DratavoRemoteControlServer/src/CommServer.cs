using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl.Proxy;
using Dratavo.Comm.Protocol.RemoteControl.Web;
using Dratavo.Comm.Protocol.RemoteControl.Web.Messages;
using Dratavo.TelnoNex.DeploymentServer;
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.RemoteControl.Channel.DeploymentServer;
using IConnection = Dratavo.Comm.IConnection;
using Log = log4net.LogManager;
using ILog = log4net.ILog;
using System.Text;

namespace Dratavo.RemoteControl.Server;

/// <summary>
/// Server side end points
/// </summary>
internal sealed class CommServer : IProtocolHandler, IDisposable
{
    /// <summary>
    /// Each proxy host address gets at most this many reserved pooled connections.
    /// </summary>
    private const int MaxConnectionsPerProxyHost = 2;
    private readonly Dratavo.TelnoNex.DeploymentServer.Server localServer;
    private static readonly ILog _logger = Log.GetLogger(typeof(Session));

    public CommServer(X509Certificate certificate, Dratavo.TelnoNex.DeploymentServer.Server localServer)
    {
        this.localServer = localServer;
        // The same ConnectionManager is passed to DeploymentServerChannelFactory in MessageRouter,
        // so these pool settings apply to both users.
        ConnectionManager = new ConnectionManager(this.localServer) { ClientCertificate = certificate, MaxSize = 5,
             Timeout = 5000, ConnectInterval = -1 };
    }

    public ConnectionManager ConnectionManager { get; }

    public void Start(string proxyServiceUrl, int proxyServicePort)
    {
        // The processor is assigned before the web socket service starts, so requests that arrive
        // right after startup already have a handler.
        WebRemoteControlHandler.WebRemoteControlRequestProcessor =
            (connection, request) => TryLinkAsync(connection, request);

        // With a blank URL no web socket service is started, but the processor above stays
        // registered.
        if (!string.IsNullOrWhiteSpace(proxyServiceUrl))
        {
            localServer.StartWebSocketService(proxyServiceUrl, proxyServicePort, true);
        }
    }

    public void Stop()
    {
        localServer.StopWebSocketService();
    }

    public void Dispose()
    {
        Stop();
    }

    #region IProtocolHandler

    public void OnConnected(IConnection connection)
    {
    }

    public void OnClosed(IConnection connection)
    {
        // One ProxyContext is attached to both linked connections. Only the closing connection's
        // reference is cleared here.
        ProxyContext context = connection.CustomProtocol as ProxyContext;
        if (context != null)
        {
            context.Dispose();
            connection.CustomProtocol = null;
        }
    }

    public bool Process(IConnection connection, Stream stream)
    {
        int messageSize, messageFlags;
        if (connection.ConnectionType == ConnectionType.Tcp)
        {
            var messageType = PocketMessage.GetMessageInfo(stream, out messageSize, out messageFlags);
            // Packets of this type are reported as handled. If the full payload has not arrived
            // yet, the stream position stays where it is.
            if (messageType == 216)
            {
                if (stream.Length - stream.Position >= messageSize) /* Just skip the packet */
                {
                    stream.Position += messageSize;
                }

                return true;
            }
        }

        return false;
    }

    #endregion

    /// <summary>
    /// Tries every listed host at once. The first one to connect becomes the proxy target, and if
    /// none connects the client is closed.
    /// </summary>
    private async Task TryLinkAsync(IConnection clientConnection, WebRemoteControlRequest request)
    {
        DratavoKeyString keys = new DratavoKeyString(request.Keys);
        string unsplitHosts = keys.GetString("Hosts");
        // StringSplitOptions.None keeps empty entries. For example, "a,,b" yields an empty host,
        // which fails inside LinkToServerAsync and is only logged. A missing Hosts key ends in the
        // exception below.
        string[] hosts = unsplitHosts?.Split(',', StringSplitOptions.None);
        if (hosts == null || hosts.Length == 0)
        {
            throw new InvalidDataException("Hosts value unavailable");
        }

        // The host list is removed before forwarding, so the server receives the request without
        // it.
        keys.Remove("Hosts");
        request.Keys = keys.ToString();

        ICommConnection serverConnection = null;

        async Task LinkToServerAsync(string server)
        {
            try
            {
                var serverAddress = new UriBuilder(Uri.UriSchemeNetTcp + "://" + server).Uri;

                ConnectionManager.Reserve(serverAddress.Host, serverAddress.Port, MaxConnectionsPerProxyHost);

                ICommConnection connection = await ConnectionManager.TakeAsync(serverAddress.Host, serverAddress.Port);
                if (connection?.DataLink?.IsConnected == true)
                {
                    // CompareExchange lets exactly one connection win the link. Every losing
                    // connection goes back to the pool.
                    if (Interlocked.CompareExchange(ref serverConnection, connection, null) == null)
                    {
                        var context = new ProxyContext(clientConnection, serverConnection.DataLink);
                        clientConnection.CustomProtocol = context;
                        serverConnection.DataLink.CustomProtocol = context;

                        ProxyHandler.Link(serverConnection.DataLink, clientConnection,
                            keepServerConnection: false, context.Subscription);

                        _logger.Info($"{clientConnection}: Linked to {serverConnection} as proxy");

                        using MemoryStream messageBytes = request.Serialize();
                        // GetBuffer can return an array longer than the written data, so the
                        // length is passed explicitly.
                        serverConnection.DataLink.Send(messageBytes.GetBuffer(), 0, (int)messageBytes.Length);

                        request.Dispose();
                    }
                    else
                    {
                        ConnectionManager.Return(connection);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures for one host are swallowed, so WhenAll never faults. Only a complete
                // failure reaches the close path below.
                _logger.Error($"TryLinkAsync: Error connecting {server}: {ex}");
            }
        }

        await Task.WhenAll(hosts.Select(LinkToServerAsync));

        if (serverConnection == null)
        {
            _logger.Error($"TryLinkAsync: Error connecting to hosts {unsplitHosts}, disconnecting {clientConnection}");
            clientConnection.Close();
            request.Dispose();
        }
    }
}
