/*
 * Server side of the named-pipe socket: the binding hands it a not-yet-connected pipe instance
 * through SetNamedPipeServerStream, and ListenForConnectionAsync then waits for a client on that
 * instance. Once a client connects, the instance becomes the base class PipeStream and the
 * connection event fires, recording the client process identity, so SetNamedPipeServerStream must
 * be called before listening.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32.SafeHandles;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Windows.Interop;
using Dratavo.XTSocket.Windows.NamedPipe.Interfaces;
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.XTSocket.Windows.NamedPipe;

internal class NamedPipeServerSocket : NamedPipeSocket, INamedPipeServerSocket
{
    private readonly ILogger<NamedPipeServerSocket> logger;
    private NamedPipeServerStream? namedPipeServerStream;
    private bool isDisposed;
    private readonly object lockObj;

    public NamedPipeServerSocket(ICallerInfo callerInfo, ILogger<NamedPipeServerSocket>? logger = null)
        : base(callerInfo, logger)
    {
        this.logger = logger ?? NullLogger<NamedPipeServerSocket>.Instance;
        lockObj = new();
    }

    protected override PipeStream? PipeStream { get; set; }

    protected override bool GetNamedPipeConnectingProcessId(SafePipeHandle pipe, out int processId)
    {
        // A server identifies its peer as the client process at the other end of the pipe.
        return Kernel32.GetNamedPipeClientProcessId(pipe, out processId);
    }

    public async Task ListenForConnectionAsync(CancellationToken cancellationToken = default)
    {
        logger.LogDebug(nameof(ListenForConnectionAsync));

        // Listening again releases the stream of the previous connection.
        if (PipeStream != null)
        {
            DisposePipeStream();
        }

        var serverStream = namedPipeServerStream;
        // Without a stream set by the binding, the call returns quietly and no connection event is
        // raised.
        if (serverStream == null)
        {
            logger.LogDebug(
                "NamedPipeServerStream is not set before Listening for connection"
                );
            return;
        }

        // Cancellation here propagates to the caller before PipeStream is set, so a cancelled
        // listen leaves the socket unconnected.
        await serverStream.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);

        PipeStream = serverStream;

        InvokeConnectionEvent(true);
    }

    protected override void Dispose(bool disposing)
    {
        lock (lockObj)
        {
            if (isDisposed)
            {
                return;
            }

            if (!disposing)
            {
                return;
            }

            logger.LogDebug(nameof(Dispose));

            DisposeServerStream();
            base.Dispose(disposing);

            isDisposed = true;
        }
    }

    private void DisposeServerStream()
    {
        logger.LogDebug(nameof(DisposeServerStream));
        namedPipeServerStream?.Dispose();
        namedPipeServerStream = null;
    }

    public void SetNamedPipeServerStream(NamedPipeServerStream serverStream)
    {
        namedPipeServerStream = serverStream;
    }
}
