/*
 * Discovers the sockets that active producers expose by connecting to each one, reading its
 * metadata and schema through a request client, and building a Socket from the replies.
 * GetAllSocketsAsync takes producer ids from the discover controller and starts one GetSocket per
 * id concurrently. It then drops the null results and applies the host and type filters. Each
 * GetSocket takes its own connection from the factory and disconnects it in finally, so one
 * failing producer yields null instead of failing the whole listing.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.Models;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces.IRequest;

namespace Dratavo.XTSocket.Ipc.Controller;

internal class SocketController : ISocketController
{
    readonly ILogger<SocketController> logger;

    IDiscoverController discoverController;
    /// <summary>
    /// Factory called once per GetSocket, so concurrent lookups never share a connection.
    /// </summary>
    Func<IConnection> createConnection;
    ICallerInfo callerInfo;
    IDeserializer deserializer;

    public SocketController(IDiscoverController discoverController, Func<IConnection> createConnection, ICallerInfo callerInfo, IDeserializer deserializer, ILogger<SocketController> logger = null)
    {
        this.discoverController = discoverController;
        this.createConnection = createConnection;
        this.callerInfo = callerInfo;
        this.deserializer = deserializer;
        this.logger = logger ?? NullLogger<SocketController>.Instance;
    }

    /// <summary>
    /// Filters run only after every producer has been queried, so host and type narrow the result
    /// but not the number of connections made. Both are compared with ordinal equality, and leaving
    /// both null returns every socket found.
    /// </summary>
    public async Task<List<Socket>> GetAllSocketsAsync(string? host = null, string? type = null, CancellationToken cancellationToken = default)
    {
        logger.LogDebug("GetAllSocketsAsync");
        var sockets = await GetSockets(discoverController.ActiveProducers(), cancellationToken).ConfigureAwait(false);

        if (host != null)
            sockets.RemoveAll(it => it.Host != host);
        if (type != null)
            sockets.RemoveAll(it => it.Type != type);

        return sockets;
    }

    private async Task<List<Socket>> GetSockets(IEnumerable<string> progIds, CancellationToken cancellationToken)
    {
        var tasks = new List<Task<Socket>>();
        foreach (var progId in progIds)
        {
            tasks.Add(GetSocket(progId, cancellationToken));
        }

        // OfType<Socket> removes the nulls that GetSocket returns for producers that fail to
        // connect, lack a request client or metadata, or throw.
        return (await Task.WhenAll(tasks).ConfigureAwait(false))
            .OfType<Socket>()
            .ToList();
    }

    private async Task<Socket> GetSocket(string progId, CancellationToken cancellationToken = default)
    {
        logger.LogDebug("Getting socket details: {progId}", progId);

        var connection = createConnection();

        try
        {
            // Returning null here still runs the finally block below.
            if (!await connection.ConnectServiceAsync(progId, cancellationToken).ConfigureAwait(false))
                return null;

            var processData = connection.GetProducerProcessData();

            var iRequest = connection.GetIRequest();
            if (iRequest == null)
                return null;

            var metadata = await GetMetadata(iRequest, cancellationToken).ConfigureAwait(false);
            if (metadata == null)
                return null;

            // A missing or undeserializable schema becomes an empty list, whereas missing metadata
            // discards the socket entirely.
            var schema = await GetSchema(iRequest, cancellationToken).ConfigureAwait(false);

            var socket = CreateSocket(
                metadata.socketConfig,
                processData
            );

            socket.SetSchema(schema);

            return socket;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to get socket details for {progId}", progId);
            return null;
        }
        finally
        {
            TryDisconnection(connection);
        }
    }

    private async Task<Metadata> GetMetadata(IRequestClient iRequest, CancellationToken cancellationToken)
    {
        var resp = await iRequest.GetMetadata(cancellationToken).ConfigureAwait(false);
        var metadata = deserializer.Try<Metadata>(resp?.value);
        logger.LogDebug("Received metadata: {metadata}", metadata);
        return metadata;
    }

    private async Task<List<Transform.Models.Schema>> GetSchema(IRequestClient iRequest, CancellationToken cancellationToken)
    {
        var receivedSchema = (await iRequest.GetSchema(cancellationToken).ConfigureAwait(false))?.value;
        logger.LogDebug("Received schema: {receivedSchema}", receivedSchema);
        return deserializer.Try<List<Transform.Models.Schema>>(receivedSchema) ?? new();
    }

    /// <summary>
    /// Missing process data leaves Sig, AppName and AppVersion as empty strings rather than null;
    /// the version is looked up through callerInfo by process id.
    /// </summary>
    private Socket CreateSocket(SocketConfig socketConfig, ProcessData processData)
        => new Socket(socketConfig)
        {
            Sig = processData?.sign ?? "",
            AppName = processData?.name ?? "",
            AppVersion = processData != null ? callerInfo.Version(processData.processId) ?? "" : ""
        };

    private void TryDisconnection(IConnection connection)
    {
        // A connection with no request client is left untouched. Disconnect errors are logged, not
        // rethrown, so they cannot replace GetSocket's result from inside finally.
        if (connection.GetIRequest() == null)
            return;

        try { connection.DisconnectService(); }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Error while disconnecting");
        }
    }
}
