/*
 * Read-only view of one connection: origin type, id, server address and port.
 */
namespace Dratavo.Connect.Protocols.Utilities.PACommon.Connections
{
    public interface IConnectionInfo
    {
        ConnectionType OriginConnectionType { get; }
        string ConnectionId { get; }
        string ServerAddr { get; }
        int ServerPort { get; }
    }
}
