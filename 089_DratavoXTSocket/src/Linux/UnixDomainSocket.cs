using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.Models;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;

namespace Dratavo.XTSocket.Linux;

/// <summary>
/// Base for both ends of a Unix domain socket connection; the peer's identity comes from the
/// kernel's peer credentials, not from what the peer sends.
/// </summary>
internal abstract class UnixDomainSocket : ISocket
{
    private const int SolSocket = 1;
    private const int SoPeerCred = 17;
    private const int SolLocal = 0;
    private const int LocalPeerPid = 2;

    private readonly ICallerInfo callerInfo;
    private readonly ILogger logger;
    private readonly string id = Guid.NewGuid().ToString();
    private readonly object lockObj = new();
    private ProcessData connectedProcessData;
    private Socket connection;
    private NetworkStream stream;
    private volatile bool isDisposed;

    public event EventHandler<bool> ConnectionEvent;

    protected UnixDomainSocket(ICallerInfo callerInfo, ILogger logger)
    {
        this.callerInfo = callerInfo;
        this.logger = logger ?? NullLogger.Instance;
    }

    public string GetId() => id;

    /// <summary>
    /// Same rules as the named-pipe socket: the identity is captured at connect time and computed
    /// again only when the cached one has no sign; a mismatch with the peer's claim is logged.
    /// </summary>
    public ConnectionData GetConnectionData(ProcessData receivedData = null)
    {
        ThrowIfDisposed();

        var processData = connectedProcessData;
        if (processData == null || (processData.sign == null && receivedData?.sign != null))
        {
            processData = GetConnectingProcessData(receivedData?.sign);
        }

        if (receivedData is not null && processData != receivedData)
        {
            logger.LogWarning("Process sent wrong identification {ReceivedData}, actual id is {ProcessData}.",
                receivedData, processData);
        }

        connectedProcessData = processData;

        return new ConnectionData(id, processData, IsConnected());
    }

    /// <summary>
    /// -1 when there is no stream, 0 on a failure other than cancellation.
    /// </summary>
    public async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
    {
        var currentStream = stream;
        if (currentStream == null)
        {
            return -1;
        }

        try
        {
            return await currentStream.ReadAsync(buffer.AsMemory(offset, count), cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Cannot read socket");
            return 0;
        }
    }

    public async Task<bool> WriteAsync(byte[] msg, int offset, int count, CancellationToken cancellationToken = default)
    {
        var currentStream = stream;
        if (currentStream == null)
        {
            return false;
        }

        try
        {
            await currentStream.WriteAsync(msg.AsMemory(offset, count), cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Cannot write to socket");
            return false;
        }
    }

    /// <summary>
    /// Takes over a connected socket; the identity of the peer is read while it surely still runs.
    /// </summary>
    protected void SetConnection(Socket connectedSocket)
    {
        lock (lockObj)
        {
            connection = connectedSocket;
            stream = new NetworkStream(connectedSocket, ownsSocket: true);
        }

        connectedProcessData = GetConnectingProcessData();
        ConnectionEvent?.Invoke(this, true);
    }

    private ProcessData GetConnectingProcessData(string receivedSign = null)
    {
        var processId = GetPeerProcessId();
        return new ProcessData(processId, callerInfo.Name(processId), callerInfo.Fingerprint(processId, receivedSign));
    }

    private int GetPeerProcessId()
    {
        var socket = connection;
        if (socket == null)
        {
            return -1;
        }

        try
        {
            // struct ucred { pid; uid; gid } on Linux; macOS answers LOCAL_PEERPID with the pid alone.
            var buffer = new byte[12];
            if (OperatingSystem.IsMacOS())
            {
                socket.GetRawSocketOption(SolLocal, LocalPeerPid, buffer.AsSpan(0, 4));
            }
            else
            {
                socket.GetRawSocketOption(SolSocket, SoPeerCred, buffer);
            }

            return BitConverter.ToInt32(buffer, 0);
        }
        catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
        {
            logger.LogDebug(ex, "Could not read the peer credentials");
            return -1;
        }
    }

    /// <summary>
    /// Readable with nothing to read means the peer has closed its end.
    /// </summary>
    private bool IsConnected()
    {
        var socket = connection;
        try
        {
            return socket != null && !(socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0);
        }
        catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
        {
            return false;
        }
    }

    protected void DisposeConnection()
    {
        lock (lockObj)
        {
            stream?.Dispose();
            connection?.Dispose();
            stream = null;
            connection = null;
        }
    }

    public void Dispose()
    {
        if (isDisposed)
        {
            return;
        }

        DisposeConnection();
        isDisposed = true;
    }

    private void ThrowIfDisposed()
    {
        if (isDisposed)
        {
            throw new ObjectDisposedException(GetType().Name);
        }
    }
}
