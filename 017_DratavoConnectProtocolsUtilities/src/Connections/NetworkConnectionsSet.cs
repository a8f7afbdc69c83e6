/*
 * Keeps one NetworkConnection per server endpoint listed by an IServerInfoCollection, and tracks
 * which one is the active (boss) connection. The constructor builds connections from the
 * collection's current endpoints and picks the boss. Init then subscribes to the collection's list
 * and boss events and starts every connection, and Dispose undoes both. Connect events record each
 * connection's remote endpoint string, so incoming messages can be routed back to their connection
 * and raised through MessageReceived; each connect also sends a protocol adapter info message.
 * Changes to the connection map and the active connection happen under a reader-writer lock.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using CommCommon;
using Dratavo.Comm.Protocol;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.LocalSettings;

namespace Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

public class NetworkConnectionsSet
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Keyed by NetworkConnection.ConnectionId; AddConnection replaces any entry with the same id,
    /// so each id maps to one live connection.
    /// </summary>
    private readonly ConcurrentDictionary<string, NetworkConnection> connections = new();
    public readonly string paType;
    private IStateObject stateObject;
    private readonly IServerInfoCollection serverInfos;
    private readonly X509Certificate2 rootCert;
    private readonly X509Certificate2 clientCert;
    private readonly string componentId;

    public delegate void ActiveConnectionStatusChanged(IConnectionInfo a);
    public event ActiveConnectionStatusChanged OnActiveConnectionStatusChanged;

    public delegate void MR(IConnectionInfo a, MessageFromServer b);
    public event MR MessageReceived;

    /// <summary>
    /// Maps the remote endpoint string reported on connect to its connection. It is guarded by
    /// locking the dictionary itself, not connectionLocker, and Connection_MessageReceived reads it
    /// to route incoming messages.
    /// </summary>
    private Dictionary<string, NetworkConnection> endpointLookup = new();
    /// <summary>
    /// Volatile because GetActiveConnectionInfo and GetConnection read it, and it is written
    /// only under the write lock.
    /// </summary>
    private volatile NetworkConnection activeConnection;
    /// <summary>
    /// Taken for writing whenever connections or activeConnection change, and for reading when
    /// activeConnection is read.
    /// </summary>
    private readonly ReaderWriterLockSlim connectionLocker = new();

    public readonly ConnectionType OriginConnectionType;

    public NetworkConnectionsSet(string componentId, string paType,
        IServerInfoCollection serverInfos,
        X509Certificate2 rootCert, X509Certificate2 clientCert,
        IStateObject stateObject,
        ConnectionType originConnectionType)
    {
        this.componentId = componentId;
        this.paType = paType;
        this.serverInfos = serverInfos;
        this.rootCert = rootCert;
        this.clientCert = clientCert;
        this.stateObject = stateObject;
        OriginConnectionType = originConnectionType;

        // init connections already defined in the serverInfos
        var infos = serverInfos.Endpoints;
        foreach (var x in infos)
        {
            // Connections are only created here; they are not started until Init runs.
            AddConnection(x.Host, x.Port);
        }

        // find the active connection if one is defined
        var boss = infos.FirstOrDefault(x => x.IsBoss);
        // The boss is chosen after all endpoints are added, because SetActiveConnection only
        // matches connections already in the map.
        if (boss != null)
        {
            SetActiveConnection(boss.Host, boss.Port);
        }
    }

    public void Init()
    {
        // Subscriptions start here rather than in the constructor, so this set does not see
        // collection changes made before Init.
        serverInfos.BossChanged += OnBossChanged;
        serverInfos.ServersListUpdated += OnServersListUpdated;
        // The write lock keeps additions and removals from changing the set of connections while
        // each one is started.
        connectionLocker.EnterWriteLock();
        try
        {
            foreach (NetworkConnection networkConnection in connections.Values)
            {
                networkConnection.Init();
            }
        }
        finally
        {
            connectionLocker.ExitWriteLock();
        }
    }

    public void Dispose()
    {
        serverInfos.BossChanged -= OnBossChanged;
        serverInfos.ServersListUpdated -= OnServersListUpdated;

        connectionLocker.EnterWriteLock();
        try
        {
            foreach (NetworkConnection networkConnection in connections.Values)
            {
                networkConnection.Close();
            }
        }
        finally
        {
            connectionLocker.ExitWriteLock();
        }
    }

    public void SendMessageToServer(IConnectionInfo connectionInfo, Message message)
    {
        // A null info or the sentinel id resolves to the active connection, which may be null; in
        // that case the message is logged and dropped.
        var connection = GetConnection(connectionInfo);
        if (connection == null)
        {
            Log.Error($@"Connection for the message is not defined. Connection id = {connectionInfo?.ConnectionId ?? "?"}");
            return;
        }

        connection.SendMessageToServer(message);
    }

    public IConnectionInfo GetActiveConnectionInfo()
    {
        connectionLocker.EnterReadLock();
        try
        {
            return activeConnection;
        }
        finally
        {
            connectionLocker.ExitReadLock();
        }
    }

    public bool ContainsEndpoint(string endpoint)
    {
        lock (endpointLookup)
        {
            return endpointLookup.ContainsKey(endpoint);
        }
    }

    private NetworkConnection GetConnection(IConnectionInfo connectionInfo)
    {
        // A null info, or an id equal to this literal, is served by the current active connection
        // instead of an id lookup.
        if (connectionInfo == null || connectionInfo.ConnectionId == "?:-1")
        {
            connectionLocker.EnterReadLock();
            try
            {
                return activeConnection;
            }
            finally
            {
                connectionLocker.ExitReadLock();
            }
        }
        else
        {
            // The id lookup runs without connectionLocker because the map is a
            // ConcurrentDictionary.
            if (connections.TryGetValue(connectionInfo.ConnectionId, out var connection))
            {
                return connection;
            }

            Log.Error($"Can not find a connection with id = {connectionInfo.ConnectionId ?? "?"}");
            return null;
        }
    }

    private NetworkConnection AddConnection(string host, int port)
    {
        connectionLocker.EnterWriteLock();
        try
        {
            // The new connection is built first so that its ConnectionId can be compared with
            // existing entries.
            var networkConnection = new NetworkConnection(componentId, host, port, OriginConnectionType, rootCert, clientCert);
            var wasActive = false;
            if (connections.TryGetValue(networkConnection.ConnectionId, out var oldConnection))
            {
                // Records whether the replaced connection was active, because removing it below
                // clears activeConnection; the replacement takes over that role afterwards.
                wasActive = ReferenceEquals(activeConnection, oldConnection);
                // far to be optimal but we need this to be sure we have just one connection at a time and a proper id
                RemoveConnectionNotSynchronized(oldConnection.ServerAddr, oldConnection.ServerPort);
            }
            // Handlers are attached before the connection is stored. Callers still have to call
            // Init on it, either through Init on the set or directly, as OnServersListUpdated
            // does.
            networkConnection.ConnectedToServer += Connection_ServerConnected;
            networkConnection.DisconnectedFromServer += Connection_ServerDisconnected;
            connections[networkConnection.ConnectionId] = networkConnection;
            if (wasActive)
            {
                activeConnection = networkConnection;
            }

            return networkConnection;
        }
        finally
        {
            connectionLocker.ExitWriteLock();
        }
    }

    private void RemoveConnection(string host, int port)
    {
        connectionLocker.EnterWriteLock();
        try
        {
            RemoveConnectionNotSynchronized(host, port);
        }
        finally
        {
            connectionLocker.ExitWriteLock();
        }
    }

    /// <summary>
    /// Callers must already hold the write lock. AddConnection calls this while inside it, and
    /// ReaderWriterLockSlim does not allow re-entering the write lock by default.
    /// </summary>
    private void RemoveConnectionNotSynchronized(string host, int port)
    {
        // Matches by host and port, not by key. When nothing matches, FirstOrDefault returns a
        // default pair whose Value is null, and the next check skips it.
        var server = connections.FirstOrDefault(x => x.Value.ServerAddr == host && x.Value.ServerPort == port);
        if (server.Value != null && connections.TryRemove(server.Key, out var foundConnection))
        {
            // Handlers are detached before Close, so a disconnect raised while the connection
            // closes is not handled by this set.
            foundConnection.ConnectedToServer -= Connection_ServerConnected;
            foundConnection.DisconnectedFromServer -= Connection_ServerDisconnected;
            if (ReferenceEquals(activeConnection, foundConnection))
            {
                activeConnection = null;
            }
            foundConnection.Close();
        }
    }

    private NetworkConnection SetActiveConnection(string host, int port)
    {
        connectionLocker.EnterWriteLock();
        try
        {
            var server = connections.FirstOrDefault(x => x.Value.ServerAddr == host && x.Value.ServerPort == port);
            // The active connection is overwritten even when nothing matches, so an unknown host
            // and port leaves no active connection.
            activeConnection = server.Value;
            if (activeConnection != null)
            {
                Log.Info($"New boss " + OriginConnectionType + $" is updated: {activeConnection.ServerAddr}:{activeConnection.ServerPort}");
                return activeConnection;
            }
            Log.Info($"Boss " + OriginConnectionType + $" is not defined now, host ({host}) and port ({port}) is unknown");
            return null;
        }
        finally
        {
            connectionLocker.ExitWriteLock();
        }
    }

    private void Connection_ServerConnected(NetworkConnection e, string remoteEndPoint)
    {
        Log.Info($"connected to server " + OriginConnectionType + $" {remoteEndPoint} ({e.ServerAddr}:{e.ServerPort})");
        lock (endpointLookup)
        {
            // The last connect wins: a later connection reporting the same remote endpoint string
            // replaces the earlier mapping.
            endpointLookup[remoteEndPoint] = e;
        }
        // Each ConnectedToServer event sends the adapter info message to that connection.
        SendPaInfoMessage(e);
    }

    private void Connection_ServerDisconnected(NetworkConnection e, string remoteEndPoint)
    {
        // Disconnects of connections that are not currently active are ignored.
        if (ReferenceEquals(GetActiveConnectionInfo(), e))
        {
            OnActiveConnectionStatusChanged?.Invoke(e);
        }
    }

    public bool Connection_MessageReceived(MessageFromServer message)
    {
        // The data link's remote endpoint string is the same key that Connection_ServerConnected
        // recorded.
        var endpoint = message.Connection.DataLink.RemoteEndPointAsString;
        Log.Debug($"msg from datalink {endpoint} " + OriginConnectionType);
        NetworkConnection conn;
        bool found;
        lock (endpointLookup)
        {
            found = endpointLookup.TryGetValue(endpoint, out conn);
        }
        if (found)
        {
            if (MessageReceived != null)
            {
                MessageReceived(conn, message);
            }
        }
        else
        {
            Log.Error($"could not lookup connection for endpoint {endpoint} " + OriginConnectionType);
        }
        // Returns true whether or not a connection or a subscriber was found.
        return true;
    }

    private void SendPaInfoMessage(IConnectionInfo connection)
    {
        var message = GetPaInfoMessage();
        if (message != null)
        {
            // Stamps the component id; the message then goes out through GetConnection, using this
            // connection's id.
            message.Cid = componentId;
            Log.Info($"Sending protocol adapter info: {message} to " + OriginConnectionType);
            SendMessageToServer(connection, message);
        }
    }

    private ProtocolAdapterInfoMessage GetPaInfoMessage()
    {
        try
        {
            var message = new ProtocolAdapterInfoMessage
            {
                MessageId = "paInfo",
                PaType = paType,
                Version = GetVersion()
            };

            // The state object, if present, adds its initial connection parameters to the message.
            stateObject?.GetInitialConnectionParameters(message);
            return message;
        }
        catch (Exception)
        {
            // Any failure while building the message, from reading the version or from the state
            // object, yields null, and SendPaInfoMessage then sends nothing.
            return null;
        }
    }

    private static string GetVersion()
    {
        // The version is read from settings on every call, that is, on every connect.
        var productVersion = new ProductVersionStore(Paths.GetPathSettingsForConnectService(null));

        return productVersion.GetProductVersionForPA();
    }

    private void OnServersListUpdated(IEnumerable<ServerInfo> addedMSs, IEnumerable<ServerInfo> removedMSs)
    {
        // Removals are handled before additions, and each one takes the write lock separately.
        if (removedMSs != null && removedMSs.Any())
        {
            Log.Debug($"Some " + OriginConnectionType + $" instances are removed: {string.Join(", ", removedMSs.Select(x => x.ToStringSafe() ?? ""))}");
            foreach (var endpoint in removedMSs)
            {
                RemoveConnection(endpoint.Host, endpoint.Port);
            }
        }

        if (addedMSs != null && addedMSs.Any())
        {
            Log.Debug($"New " + OriginConnectionType + $" instances are discovered: {string.Join(", ", addedMSs.Select(x => x.ToStringSafe() ?? ""))}");
            foreach (var endpoint in addedMSs)
            {
                // Added connections are started right away, because this handler is only
                // subscribed once Init on the set has run.
                AddConnection(endpoint.Host, endpoint.Port).Init();
            }
        }
    }

    private void OnBossChanged(ServerInfo newBoss)
    {
        Log.Info(OriginConnectionType + $" Boss is updated, start to set a new one: {newBoss.ToStringSafe()}");
        // A null boss passes a null host and port 0, which matches no connection and clears the
        // active one. Only a found connection raises OnActiveConnectionStatusChanged.
        var newActiveConnection = SetActiveConnection(newBoss?.Host, newBoss?.Port ?? 0);
        if (newActiveConnection != null)
        {
            OnActiveConnectionStatusChanged?.Invoke(newActiveConnection);
        }
    }
}
