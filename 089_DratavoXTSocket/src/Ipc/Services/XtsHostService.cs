/*
 * Hosts the server side for the application's socket. RunAsync sets the server up under the
 * socket's program id and then holds until cancelled, while Stop, Dispose or the finalizer tear
 * the server down.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Error;
using Dratavo.XTSocket.Ipc.Services.Interfaces;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces;
using Dratavo.XTSocket.Transform.Controllers;

namespace Dratavo.XTSocket.Ipc.Services
{
    internal sealed class XtsHostService : IXtsHostService, IDisposable
    {
        private readonly ILogger<XtsHostService> logger;

        private IServer server;

        private XtsApplication xtsApplication;

        private bool isDisposed;

        public XtsHostService(IServer server, XtsApplication xtsApplication, ILogger<XtsHostService> logger = null)
        {
            this.server = server;
            this.xtsApplication = xtsApplication;
            this.logger = logger ?? NullLogger<XtsHostService>.Instance;
        }

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            // Without socket info there is no program id to set up under, so it fails with
            // MetadataNotFoundException.
            if (xtsApplication.SocketInfo == null)
            {
                throw new MetadataNotFoundException();
            }
            await server.SetupAsync(xtsApplication.SocketInfo.progId, cancellationToken).ConfigureAwait(false);
            // Waits indefinitely; cancelling the token ends the wait by throwing a cancellation
            // exception rather than returning.
            await Task.Delay(Timeout.Infinite, cancellationToken).ConfigureAwait(false);
        }

        public void Stop()
        {
            logger.LogDebug("Stopping!");
            server.TearDown();
        }

        ~XtsHostService()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Repeat Dispose calls return here, so Dispose stops the server only once.
            if (isDisposed)
            {
                return;
            }
            logger.LogDebug("Disposing!");
            GC.SuppressFinalize(this);
            Stop();
            isDisposed = true;
        }
    }
}
