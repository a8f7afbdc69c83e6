/*
 * Immutable settings for opening a server connection: the server list, type and component
 * identity, the component types on both ends, the origin connection type, an optional state
 * object, and the certificates loaded from disk.
 */
using System.Security.Cryptography.X509Certificates;

using Dratavo.Connect.Common;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Base.Communication;

public record ServerConnectionOptions
{
    public ServerConnectionOptions(IServerInfoCollection serverInfo, string? paType, string clientCertPath, string rootCertPath, string? clientCertPassword, string? componentId, ComponentType componentConnectedTo, ComponentType componentConnectedFrom, ConnectionType originConnectionType, IStateObject? stateObject)
    {
        ServerInfo = serverInfo;
        StateObject = stateObject;
        PaType = paType;
        // Both certificates are read from file in the constructor, so a missing or unreadable path
        // makes construction throw instead of a later connect; the root certificate is loaded
        // without a password.
        RootCert = new X509Certificate2(rootCertPath);
        // clientCertPassword may be null for a certificate file that has no password.
        ClientCert = new X509Certificate2(clientCertPath, clientCertPassword);
        ComponentId = componentId;
        ComponentConnectedTo = componentConnectedTo;
        ComponentConnectedFrom = componentConnectedFrom;
        OriginConnectionType = originConnectionType;
    }

    public IServerInfoCollection ServerInfo { get; }

    public IStateObject? StateObject { get; }

    public string? PaType { get; }

    public X509Certificate2 RootCert { get; }

    public X509Certificate2 ClientCert { get; }

    public string? ComponentId { get; }

    public ComponentType ComponentConnectedTo { get; }

    public ComponentType ComponentConnectedFrom { get; }

    public ConnectionType OriginConnectionType { get; }
}
