using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;

namespace Dratavo.XTSocket.Linux;

/// <summary>
/// Producer end for one consumer: accepts the next connection on the binding's listener.
/// </summary>
internal sealed class UnixDomainServerSocket : UnixDomainSocket, IServerSocket
{
    private readonly Socket listener;

    public UnixDomainServerSocket(Socket listener, ICallerInfo callerInfo, ILogger<UnixDomainServerSocket> logger = null)
        : base(callerInfo, logger)
    {
        this.listener = listener;
    }

    public async Task ListenForConnectionAsync(CancellationToken cancellationToken = default)
    {
        var accepted = await listener.AcceptAsync(cancellationToken).ConfigureAwait(false);
        SetConnection(accepted);
    }
}
