/*
 * Immutable host, port and boss flag for one server endpoint; ToString shows a missing host as
 * "?", e.g. "?:80 boss:False".
 */
namespace Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

public class ServerInfo
{
    public ServerInfo(string host, int port, bool isBoss = false)
    {
        Host = host;
        Port = port;
        IsBoss = isBoss;
    }

    public string Host { get; }

    public int Port { get; }

    public bool IsBoss { get; }

    public override string ToString()
    {
        return $"{Host ?? "?"}:{Port} boss:{IsBoss}";
    }
}
