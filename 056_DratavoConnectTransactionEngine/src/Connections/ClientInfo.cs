namespace Dratavo.Connect.TransactionEngine.Connections;

/// <summary>
/// Contains information about a client.
/// </summary>
public class ClientInfo
{
    /// <summary>
    /// The client identification token.
    /// </summary>
    public string ClientId { get; set; }

    /// <summary>
    /// The client, represented as the combination of its IP address and port.
    /// </summary>
    public string IpPort { get; set; }
}
