namespace Dratavo.XTSocket.Ipc.Models
{
    /// <summary>
    /// Represents the configuration required to create a socket.
    /// </summary>
    /// <param name="progId">The unique program identifier for this socket.</param>
    /// <param name="host">The host address to bind this socket to.</param>
    /// <param name="type">The transport type of this socket.</param>
    public record SocketConfig(string progId, string host, string type);
}
