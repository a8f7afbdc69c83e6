using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Error;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces;
using Dratavo.XTSocket.Transform.Controllers;

namespace Dratavo.XTSocket.Ipc.Services
{
    /// <summary>
    /// This class is responsible for setting up and tearing down the channel layer through the
    /// RPC server upon the Extension accepting a connection and disconnecting.
    /// Contains the a reference to the <see cref="IServer"/> interface which wraps all the lower layers's functionality.
    /// </summary>
    internal class RpcServerService : BackgroundService
    {
        private IServer server;
        private XtsApplication xtsApplication;

        private bool disposed;
        private readonly ILogger<RpcServerService> logger;

        public RpcServerService(
            IServer server,
            XtsApplication xtsApplication,
            ILogger<RpcServerService> logger = null
        )
        {
            this.server = server;
            this.xtsApplication = xtsApplication;
            this.logger = logger ?? NullLogger<RpcServerService>.Instance;
        }

        /// <summary>
        /// This method is called when the Extension interface accepts a connection
        /// and blocks until the server has stood up the lower layers.
        /// 
        /// <inheritdoc cref="BackgroundService.StartAsync"/>
        /// </summary>
        public override async Task StartAsync(CancellationToken cancellationToken)
        {
            // StartAsync needs SocketInfo for its program id. Without it this throws before any
            // setup, so the server is never brought up without a program id.
            if (xtsApplication.SocketInfo == null)
                throw new MetadataNotFoundException();

            // The setup is awaited, so host start does not finish until the lower layers are stood
            // up or the token cancels.
            await server.SetupAsync(xtsApplication.SocketInfo.progId, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// This method is called when the Extension interface accepts a connection
        /// and provides unencumbered execution while handling incoming connections.
        /// 
        /// Because RPC communication is asynchronous, this method lovingly enters
        /// an eternal free-wheeling Task.
        /// 
        /// <inheritdoc cref="BackgroundService.ExecuteAsync"/>
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // A delay of -1 waits with no timeout until stoppingToken is cancelled. The resulting
            // cancellation is how this method ends.
            await Task.Delay(-1, stoppingToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            logger.LogDebug("Dispose!");

            GC.SuppressFinalize(this);
            // The disposed flag makes repeat calls, including the one from the finalizer, return
            // before TearDown runs again.
            if (disposed)
                return;

            // The server is torn down before base.Dispose, so the lower layers are released first.
            server.TearDown();

            disposed = true;
            base.Dispose();
        }

        ~RpcServerService() => Dispose();
    }
}
