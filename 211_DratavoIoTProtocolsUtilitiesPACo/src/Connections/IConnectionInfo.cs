/*
 * Describes one connection endpoint: an identifier plus a server address and port.
 */
namespace Dratavo.IoT.Protocols.Utilities.PACommon.Connections
{
    public interface IConnectionInfo
    {
        string ConnectionId { get; }

        string ServerAddr { get; }

        int ServerPort { get; }
    }
}
