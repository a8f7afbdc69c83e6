namespace Dratavo.XTSocket.Common.SocketLayer.Interfaces;

/// <summary>
/// Claims a program id for this producer and hands out one server socket per awaited consumer.
/// </summary>
public interface ISocketBinding : IDisposable
{
    void Bind(string programId);

    IServerSocket CreateServerSocket();

    void Unbind();
}
