using Dratavo.XTSocket.Common.Models;

namespace Dratavo.XTSocket.Common.SocketLayer.Interfaces;

/// <summary>
/// One end of a byte-stream connection between a producer and a consumer.
/// </summary>
public interface ISocket : IDisposable
{
    /// <summary>
    /// Raised with true once the peer is attached and with false when it goes away.
    /// </summary>
    event EventHandler<bool> ConnectionEvent;

    string GetId();

    /// <summary>
    /// Identity of the peer; receivedData is what the peer says about itself.
    /// </summary>
    ConnectionData GetConnectionData(ProcessData receivedData = null);

    /// <summary>
    /// Returns the number of bytes read; 0 or less when the connection is gone.
    /// </summary>
    Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default);

    Task<bool> WriteAsync(byte[] msg, int offset, int count, CancellationToken cancellationToken = default);
}
