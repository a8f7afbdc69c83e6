using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Dratavo.XTSocket.Ipc.Controller;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;

namespace Dratavo.XTSocket
{
    /// <summary>
    /// Provides a factory for creating instances of <see cref="IXtSocket"/>.
    /// </summary>
    public static class XtSocketFactory
    {
        private static IServiceProvider serviceProvider;

        /// <summary>
        /// Creates a new instance of <see cref="IXtSocket"/>.
        /// </summary>
        /// <returns>An instance of <see cref="IXtSocket"/>.</returns>
        public static IXtSocket Create()
        {
            // The first call builds and caches one provider, and every later call resolves from
            // it.
            if (serviceProvider != null)
            {
                return serviceProvider.GetRequiredService<IXtSocket>();
            }

            // Initialize the service collection and build the service provider
            ServiceCollection services = new ServiceCollection();
            services.AddLogging(logging =>
            {
                logging.AddConsole();
                logging.SetMinimumLevel(LogLevel.Debug);
            });
            // Consumer services, not producer services, are registered here, so this provider is
            // separate from the one XtsHostBuilder builds.
            services.UseXtsConsumerServices();
            serviceProvider = services.BuildServiceProvider();
            return serviceProvider.GetRequiredService<IXtSocket>();
        }
    }

    /// <summary>
    /// Provides functionality for using sockets.
    /// </summary>
    internal class XtSocket : IXtSocket
    {
        private readonly Func<IpcConnection> createIpcConnection;
        private readonly ISocketController socketController;
        private readonly ILogger<XtSocket> logger;
        
        /// <summary>
        /// When no logger is given, a no-op logger stands in, so logging calls in this class never
        /// need a null check.
        /// </summary>
        public XtSocket(Func<IpcConnection> createIpcConnection, ISocketController socketController, ILogger<XtSocket>? logger = null)
        {

            this.createIpcConnection = createIpcConnection;
            this.socketController = socketController;
            this.logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<XtSocket>.Instance;
        }

        /// <summary>
        /// Retrieves all available sockets, optionally filtered by host and socket type, with a default timeout of 5 seconds.
        /// </summary>
        /// <param name="host">The host to filter by. If null or whitespaces, no filtering by host is applied.</param>
        /// <param name="type">The socket type to filter by. If null or whitespaces, no filtering by socket type is applied.</param>
        /// <returns>A list of <see cref="Socket"/>.</returns>
        public List<Socket> Discover(string host = null, string type = null)
        {
            try
            {
                // The five-second limit covers the whole discovery, and the source is disposed
                // once the blocking wait returns or throws.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                // This blocks the calling thread until the task ends; the ConfigureAwait(false)
                // calls below keep the continuations off the caller's context.
                return DiscoverAsync(host, type, cts.Token).GetAwaiter().GetResult();
            }
            catch (OperationCanceledException ex)
            {
                logger.LogWarning(ex, "Discover timed out");
                return new List<Socket>();
            }
        }

        /// <summary>
        /// Retrieves all available sockets, optionally filtered by host and socket type.
        /// </summary>
        /// <param name="host">The host to filter by. If null or whitespaces, no filtering by host is applied.</param>
        /// <param name="type">The socket type to filter by. If null or whitespaces, no filtering by socket type is applied.</param>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>A task that represents the asynchronous retrieval operation. The list of available sockets.</returns>
        public async Task<List<Socket>> DiscoverAsync(string? host = null, string? type = null, CancellationToken cancellationToken = default)
        {
            logger.LogInformation("DiscoverAsync host: {host}, type: {type}", host, type);
            // The host and type are passed on unchanged, and any filtering of null or blank values
            // is left to the controller.
            return await socketController.GetAllSocketsAsync(host, type, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Connects to a program using the specified program ID and optional authorization value, with a default timeout of 5 seconds.
        /// </summary>
        /// <param name="programId">The ID of the program to connect to.</param>
        /// <param name="fingerprint">The optional authorization value, if authorization of the program is required.</param>
        /// <returns>An <see cref="Ipc.Interfaces.Ipc"/> instance that represents the connection.</returns>
        public Ipc.Interfaces.Ipc? Connect(string programId, string? fingerprint = null)
        {
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                // Each call makes a new connection through the factory delegate, so two calls
                // never share an IpcConnection.
                return ConnectAsync(programId, fingerprint, cts.Token).GetAwaiter().GetResult();
            }
            catch (OperationCanceledException ex)
            {
                // A timeout gives null instead of an exception, so callers of the blocking form
                // must check the result for null.
                logger.LogWarning(ex, "Connect timed out");
                return null;
            }
        }

        /// <summary>
        /// Connects to a program using the specified program ID and optional authorization value.
        /// </summary>
        /// <param name="programId">The ID of the program to connect to.</param>
        /// <param name="fingerprint">The optional authorization value, if authorization of the program is required.</param>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>A task that represents the asynchronous connection operation. The result is an <see cref="Ipc.Interfaces.Ipc"/> instance that represents the connection.</returns>
        public async Task<Ipc.Interfaces.Ipc> ConnectAsync(string programId, string? fingerprint = null, CancellationToken cancellationToken = default)
        {
            logger.LogInformation("Connect");
            // The delegate is called on every connect, so how long the connection lives depends on
            // what the registered factory returns.
            return await createIpcConnection().ConnectAsync(programId, fingerprint, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the version of the XtSocket.
        /// </summary>
        /// <returns>A string representing the version of the XtSocket.</returns>
        public string GetSocketVersion()
        {
            // This reads the assembly version, so it changes only when the assembly is rebuilt
            // with a new version.
            return typeof(XtSocket).Assembly.GetName().Version.ToString();
        }
    }
}
