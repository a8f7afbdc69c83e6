/*
 * Shared base for both pipe ends: it reads and writes through the PipeStream supplied by the
 * subclass, turns I/O errors into return values instead of exceptions, and identifies the peer
 * process. Subclasses supply the stream and the Win32 call that returns the peer process ID, then
 * call InvokeConnectionEvent(true) once connected, which caches the peer's ID, name and
 * fingerprint via callerInfo. GetConnectionData later combines that cache with the identification
 * the peer sends, and lockObj keeps stream disposal and handle use from overlapping.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32.SafeHandles;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.Models;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;
using Dratavo.XTSocket.Windows.Interop;
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.XTSocket.Windows.NamedPipe;

internal abstract class NamedPipeSocket : ISocket
{
    private ICallerInfo callerInfo;
    private readonly ILogger<NamedPipeSocket> logger;
    /// <summary>
    /// A new GUID per instance; GetConnectionData reports it as this connection's ID.
    /// </summary>
    private readonly string id;
    private volatile bool isDisposed;
    /// <summary>
    /// Peer identity cached at connect time and refreshed by GetConnectionData.
    /// </summary>
    private ProcessData? connectedProcessData;
    private readonly object lockObj;

    protected abstract PipeStream? PipeStream { get; set; }

    public event EventHandler<bool>? ConnectionEvent;

    protected NamedPipeSocket(ICallerInfo callerInfo, ILogger<NamedPipeSocket>? logger = null)
    {
        this.callerInfo = callerInfo;
        this.logger = logger ?? NullLogger<NamedPipeSocket>.Instance;
        id = Guid.NewGuid().ToString();
        lockObj = new();
    }

    public string GetId()
    {
        return id;
    }

    public ConnectionData GetConnectionData(ProcessData? receivedData = null)
    {
        logger.LogDebug(
            "GetConnectionData receivedData: {ReceivedData}, cachedProcessData: {ProcessData}", 
            receivedData,
            connectedProcessData
            );

        ThrowIfDisposed();

        // Three cases: with no cache the identity is looked up now using the received sign; a
        // cache whose sign is null is recomputed only if the peer sent a sign; a cache that has a
        // sign is kept as is.
        var processData = connectedProcessData;
        if (processData == null)
        {
            processData = GetConnectingProcessData(receivedData?.sign);
        }
        // After pipe first connected, a fingerprint is calculated from the process file.
        // Then this data is cached because process can exit after its messages handled.
        // Since cached data's Sign is null, cached process data is wrong.
        else if (processData.sign == null)
        {
            if (receivedData?.sign != null)
            {
                processData = GetConnectingProcessData(receivedData.sign);
            }
        }

        // ReSharper disable once HeapView.PossibleBoxingAllocation
        if(receivedData is not null && processData != receivedData)
        {
            // A mismatch with the peer's claim only logs a warning; the locally derived identity
            // is still cached and returned.
            logger.LogWarning("Process sent wrong identification {ReceivedData}, actual id is {ProcessData}.", 
                receivedData, processData);
        }

        connectedProcessData = processData;

        // The connected flag is checked live through IsPipeConnected rather than taken from the
        // cache.
        return new (GetId(), processData, IsPipeConnected());
    }

    protected void InvokeConnectionEvent(bool isConnected)
    {
        logger.LogDebug("InvokeConnectionEvent {IsConnected}", isConnected);

        if (isConnected)
        {
            // The identity is looked up right away, while the peer is still connected, with no
            // sign passed to the fingerprint.
            connectedProcessData = GetConnectingProcessData();
            logger.LogDebug("Connected Process Data: {ProcessData}", connectedProcessData);
        }

        ConnectionEvent?.Invoke(this, isConnected);
    }

    private ProcessData GetConnectingProcessData(string? receivedSign = null)
    {
        logger.LogDebug("GetConnectingProcessData receivedSign: {Sign}", receivedSign);
        int connectingProcessId = GetConnectingProcessId();

        return new ProcessData(connectingProcessId, 
            callerInfo.Name(connectingProcessId),
            callerInfo.Fingerprint(connectingProcessId, receivedSign));
    }

    private int GetConnectingProcessId()
    {
        logger.LogDebug(nameof(GetConnectingProcessId));

        // The lock keeps DisposePipeStream from disposing or clearing the stream between reading
        // it and using its handle.
        lock (lockObj)
        {
            var pipeStream = PipeStream;
            if (pipeStream == null)
            {
                // -1 marks an unknown peer: either no stream is set yet or the Win32 lookup
                // failed.
                return -1;
            }

            return GetNamedPipeConnectingProcessId(pipeStream.SafePipeHandle, out int processId) ? processId : -1;
        }
    }

    protected abstract bool GetNamedPipeConnectingProcessId(SafePipeHandle pipe, out int processId);

    public async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
    {
        try
        {
            var pipeStream = PipeStream;
            if (pipeStream == null)
            {
                logger.LogDebug("Read operation could not be started because PipeStream is null");
                // -1 means no stream was set, distinct from 0, which is returned after a failed
                // read and is also what a stream yields at end of stream.
                return -1;
            }

            return await pipeStream.ReadAsync(buffer, offset, count, cancellationToken);
        }
        catch (OperationCanceledException ex)
        {
            logger.LogDebug(ex, "Read operation was canceled");
            throw;
        }
        catch (InvalidOperationException ex)
        {
            // Logged apart from other errors, but both fall through to a return of 0.
            logger.LogWarning(ex,"Disconnection happens just before read");
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Cannot read pipe");
        }

        return 0;
    }

    public async Task<bool> WriteAsync(byte[] msg, int offset, int count, CancellationToken cancellationToken = default)
    {
        try
        {
            var pipeStream = PipeStream;
            if (pipeStream == null)
            {
                logger.LogDebug("Write operation could not be started because PipeStream is null");
                // false covers both a missing stream and any write error other than cancellation,
                // which is rethrown.
                return false;
            }

            await pipeStream.WriteAsync(msg, offset, count, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (OperationCanceledException ex)
        {
            logger.LogDebug(ex, "Write operation was cancelled");
            throw;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Cannot write to socket");
        }

        return false;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        lock (lockObj)
        {
            if (isDisposed)
            {
                return;
            }

            // With disposing false nothing is released and the object is not marked disposed.
            if (!disposing)
            {
                return;
            }

            DisposePipeStream();

            isDisposed = true;
        }
    }

    // ReSharper disable once MemberCanBePrivate.Global
    protected void DisposePipeStream()
    {
        lock (lockObj)
        {
            logger.LogDebug("DisposePipeStream {Id}", id);

            // Taking the lock here also serializes with GetConnectingProcessId; subclasses call
            // this directly when replacing a connection.
            PipeStream?.Dispose();
            PipeStream = null;
        }
    }

    private void ThrowIfDisposed()
    {
        lock (lockObj)
        {
            if (!isDisposed)
            {
                return;
            }

            throw new ObjectDisposedException(nameof(NamedPipeSocket));
        }
    }

    private bool IsPipeConnected()
    {
        var pipeStream = PipeStream;
        if(pipeStream == null)
        {
            return false;
        }
        try
        {
            // Peeking zero bytes removes nothing from the pipe; the call fails once the pipe is
            // broken or closed, so its result serves as the connected flag.
            return Kernel32.PeekNamedPipe(
                pipeStream.SafePipeHandle,
                Array.Empty<byte>(),
                0,
                out _,
                out _,
                out _);
        }
        catch(Exception ex)
        {
            logger.LogDebug(ex, "Error while checking if pipe is connected");
            return false;
        }            
    }
}
