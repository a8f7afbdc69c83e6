namespace Dratavo.XTSocket.Common.SocketLayer.Interfaces;

/// <summary>
/// Producer end of one connection; it serves a single consumer.
/// </summary>
public interface IServerSocket : ISocket
{
    Task ListenForConnectionAsync(CancellationToken cancellationToken = default);
}
