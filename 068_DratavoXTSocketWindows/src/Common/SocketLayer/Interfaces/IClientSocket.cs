namespace Dratavo.XTSocket.Common.SocketLayer.Interfaces;

/// <summary>
/// Consumer end of a connection to the producer that owns a program id.
/// </summary>
public interface IClientSocket : ISocket
{
    Task<bool> ConnectAsync(string progId, CancellationToken cancellationToken = default);
}
