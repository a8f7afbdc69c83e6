/*
 * Client side of the named-pipe socket: ConnectAsync opens a pipe named from the program ID on the
 * local machine, and on success stores it both in its own field and as the base class PipeStream,
 * which the inherited read, write and identification code uses. It then raises the connection
 * event, which makes the base class record the server process's identity.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32.SafeHandles;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;
using Dratavo.XTSocket.Windows.Interop;
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.XTSocket.Windows.NamedPipe;

internal class NamedPipeClientSocket : NamedPipeSocket, IClientSocket
{
    private readonly ILogger<NamedPipeClientSocket> logger;
    private NamedPipeClientStream? namedPipeClientStream;
    private bool isDisposed;
    private readonly object lockObj;

    public NamedPipeClientSocket(ICallerInfo callerInfo, ILogger<NamedPipeClientSocket>? logger = null)
        : base(callerInfo, logger)
    {
        this.logger = logger ?? NullLogger<NamedPipeClientSocket>.Instance;
        lockObj = new();
    }

    protected override PipeStream? PipeStream 
    { 
        get; 
        set; 
    }

    /// <summary>
    /// A client identifies its peer as the server process that owns the pipe.
    /// </summary>
    protected override bool GetNamedPipeConnectingProcessId(SafePipeHandle pipe, out int processId)
    {
        return Kernel32.GetNamedPipeServerProcessId(pipe, out processId);
    }

    public async Task<bool> ConnectAsync(string progId, CancellationToken cancellationToken = default)
    {
        logger.LogDebug(nameof(ConnectAsync));

        // Reconnecting an already connected socket first releases the previous stream, so only one
        // connection is held.
        if (namedPipeClientStream != null)
        {
            DisposeClientStream();
            DisposePipeStream();
        }

        // The "." server name targets the local machine; the Asynchronous option is needed for the
        // awaited connect and for the later async reads and writes.
        var clientStream = new NamedPipeClientStream(".", PathUtil.GetSocketPath(progId), PipeDirection.InOut, PipeOptions.Asynchronous);

        // Cancellation propagates as an exception; any other connect failure yields false.
        bool connected = await TryConnectAsync(clientStream, cancellationToken).ConfigureAwait(false);
        if (!connected)
        {
            DisposeClientStream();
            DisposePipeStream();

            return false;
        }

        namedPipeClientStream = clientStream;
        PipeStream = clientStream;

        InvokeConnectionEvent(true);

        return true;
    }

    protected override void Dispose(bool disposing)
    {
        lock (lockObj)
        {
            if (isDisposed)
            {
                return;
            }

            // Only an explicit Dispose call releases the streams; a call with disposing false
            // leaves isDisposed unset.
            if (!disposing)
            {
                return;
            }

            logger.LogDebug(nameof(Dispose));

            DisposeClientStream();

            base.Dispose(disposing);

            isDisposed = true;
        }
    }

    private async Task<bool> TryConnectAsync(NamedPipeClientStream clientStream, CancellationToken cancellationToken)
    {
        try
        {
            await clientStream.ConnectAsync(cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (OperationCanceledException ex)
        {
            logger.LogDebug(ex, "Connect operation was canceled");
            // Cancellation is rethrown so the caller sees it, unlike other errors, which are
            // logged and turned into false.
            throw;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Error while connecting to pipe");
            return false;
        }
    }

    private void DisposeClientStream()
    {
        logger.LogDebug(nameof(DisposeClientStream));

        namedPipeClientStream?.Dispose();
        namedPipeClientStream = null;
    }
}
