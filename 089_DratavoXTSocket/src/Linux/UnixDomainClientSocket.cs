using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;

namespace Dratavo.XTSocket.Linux;

/// <summary>
/// Consumer end; the identity it reports is that of the producer process.
/// </summary>
internal sealed class UnixDomainClientSocket : UnixDomainSocket, IClientSocket
{
    private readonly ILogger<UnixDomainClientSocket> logger;

    public UnixDomainClientSocket(ICallerInfo callerInfo, ILogger<UnixDomainClientSocket> logger = null)
        : base(callerInfo, logger)
    {
        this.logger = logger ?? NullLogger<UnixDomainClientSocket>.Instance;
    }

    /// <summary>
    /// False when no producer serves the program id; cancellation propagates.
    /// </summary>
    public async Task<bool> ConnectAsync(string progId, CancellationToken cancellationToken = default)
    {
        DisposeConnection();

        var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        try
        {
            await socket.ConnectAsync(new UnixDomainSocketEndPoint(SocketPath.GetSocketPath(progId)), cancellationToken)
                .ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            socket.Dispose();
            throw;
        }
        catch (SocketException ex)
        {
            logger.LogWarning(ex, "Error while connecting to socket {ProgId}", progId);
            socket.Dispose();
            return false;
        }

        SetConnection(socket);
        return true;
    }
}
