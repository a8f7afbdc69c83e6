/*
 * Wraps one certificate-authenticated client connection to a server at a fixed address and port,
 * plus two extension helpers that format connection details for logs. Init clears the stop flag
 * and builds a ConnectClient whose certificate check is set up with the given root certificate and
 * the server address, wires its connect and disconnect callbacks, then starts it. Those callbacks
 * are relayed as this class's events, each carrying the remote endpoint. Close sets the stop flag,
 * unhooks the callbacks, then stops and disposes the client. Init must run before
 * SendMessageToServer or Close, because both use the client it creates.
 */
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using CommCommon;
using Dratavo.Comm.Protocol;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

public class ConnectionInfo : IConnectionInfo
{
    /// <summary>
    /// Same address:port shape as NetworkConnection.ConnectionId, with placeholders for the unknown
    /// address and port.
    /// </summary>
    public const string DefaultConnectionId = "?:-1";

    /// <summary>
    /// Shared placeholder instance whose values stay at their defaults, since the setters are
    /// private and nothing here calls them.
    /// </summary>
    public static ConnectionInfo Default { get; } = new();
    public ConnectionType OriginConnectionType { get; }
    public string ConnectionId { get; private set; } = DefaultConnectionId;
    public string ServerAddr { get; private set; } = "?";
    public int ServerPort { get; private set; } = -1;
}

public static class ConnectionInfoToStringHelper
{
    public static string ToStringSafe(this IConnectionInfo? info)
    {
        // ConnectionId is left out. Example: origin type X, address host and port 443 give
        // "[X]host:443"; a null info gives "undefined".
        return info is null ? "undefined" : $"[{info.OriginConnectionType}]{info.ServerAddr}:{info.ServerPort}";
    }
}

public static class ManagementServerInfoToStringHelper
{
    public static string ToStringSafe(this ServerInfo? info)
    {
        // A null info gives the text null instead of throwing.
        return $"{info?.ToString() ?? "null"}";
    }
}

class NetworkConnection(
    string componentId,
    string addr,
    int port,
    ConnectionType connectionType,
    X509Certificate2 rootCert,
    X509Certificate2 clientCert) : IConnectionInfo
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);

    public delegate void OnConnectedToServer(NetworkConnection thisConn, string remoteEndpoint);

    public delegate void OnDisconnectedFromServer(NetworkConnection thisConn, string remoteEndpoint);

    /// <summary>
    /// Volatile so that the writes in Init and Close are seen by other threads.
    /// </summary>
    private volatile bool shouldStop;
    private CommCommon.ConnectClient? commClient;

    public event OnConnectedToServer? ConnectedToServer;
    public event OnDisconnectedFromServer? DisconnectedFromServer;

    public ConnectionType OriginConnectionType { get; } = connectionType;

    /// <summary>
    /// Built from the constructor arguments: host and 8443 give "host:8443".
    /// </summary>
    public string ConnectionId { get; } = $"{addr}:{port}";

    public string ServerAddr { get; } = addr;
    public int ServerPort { get; } = port;

    public void Init()
    {
        shouldStop = false;
        OpenConnection();
    }

    public void Close()
    {
        shouldStop = true;
        try
        {
            // Handlers are removed before Stop, so any disconnect raised while stopping is not
            // relayed to subscribers. Any exception here is logged and swallowed, so Close never
            // throws.
            commClient!.OnConnectedToServer -= CommClient_OnConnectedToServer;
            commClient.OnDisconnectedFromServer -= CommClient_OnDisconnectedFromServer;
            commClient.Stop();
            commClient.Dispose();
        }
        catch (Exception ex)
        {
            Log.Error("Error during Disconnect", ex);
        }
    }

    public void SendMessageToServer(Message message)
    {
        commClient!.Send(message);
    }

    private void OpenConnection()
    {
        Log.Debug($"Trying to connect to {ServerAddr} at {ServerPort}, by {ConnectionId}");
        // The label names both ends for the verifier. rootCert is added as a CA before the
        // callback is created, and the callback is given ServerAddr.
        var certVerifier = new CertificateHandler($"[Server {ServerAddr}:{ServerPort}] <- [Client {componentId}]");
        certVerifier.AddCACertificate(rootCert);
        commClient = new CommCommon.ConnectClient(
            clientCert,
            ServerAddr,
            ServerPort,
            componentId,
            certVerifier.VerifyCertificateSpecifyRemoteAddressCallback(ServerAddr));

        // Handlers are attached before Start, so a connection made right away is still reported.
        commClient.OnConnectedToServer += CommClient_OnConnectedToServer;
        commClient.OnDisconnectedFromServer += CommClient_OnDisconnectedFromServer;

        commClient.Start();
    }

    private void CommClient_OnConnectedToServer(string hostport, ICommConnection connection)
    {
        Log.Info($"Connection to {ServerAddr} at {ServerPort} is open! by {ConnectionId})");
        // Reports the endpoint taken from the connection's data link rather than the hostport
        // argument.
        ConnectedToServer!(this, connection.DataLink.RemoteEndPointAsString);
    }

    private void CommClient_OnDisconnectedFromServer(string hostport, string remoteEndPoint)
    {
        Log.Info($"Connection to {ServerAddr} at {ServerPort} is closed, by {ConnectionId} ({remoteEndPoint})");
        DisconnectedFromServer!(this, remoteEndPoint);
    }
}
