/*
 * Relays one proxied browser request to an upstream ERG server. It validates the input, opens a
 * TCP connection to the host and port held in ErgSettingsProvider, and sends the request bytes
 * through ICryptoService together with the ERG token. It then hands both streams to
 * IProxyTrafficHandler to carry traffic in both directions. Failures and cancellation are logged
 * and swallowed, so callers see the task complete normally.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.Service;
    using Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities;
    using Dratavo.SurfBrowser.WindowsModern.Logging;

    internal sealed class ErgProxyHandler : IErgProxyHandler
    {
        private readonly IProxyTrafficHandler proxyTrafficHandler;
        private readonly ITraceLogger logger;
        private readonly ICryptoService cryptoService;

        public ErgProxyHandler(
            IProxyTrafficHandler proxyTrafficHandler,
            ITraceLogger logger,
            ICryptoService cryptoService)
        {
            this.proxyTrafficHandler = proxyTrafficHandler ?? throw new ArgumentNullException(nameof(proxyTrafficHandler));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.cryptoService = cryptoService ?? throw new ArgumentNullException(nameof(cryptoService));
        }

        public async Task HandleErgRequestAsync(
        Socket client,
        string requestStr,
        byte[] requestBytes,
        NetworkStream clientStream,
        CancellationToken cancellationToken)
        {
            // This return happens before the using below takes the client socket, so on invalid
            // arguments the socket is left for the caller to close.
            if (requestBytes == null || clientStream == null || string.IsNullOrEmpty(requestStr))
            {
                this.logger.Error("Invalid arguments: requestBytes or clientStream or requestStr is null.");
                return;
            }

            // From here the client socket is disposed when the method ends, whether it succeeds,
            // fails to connect or logs an exception.
            using (client)
            {
                try
                {
                    using (var ergServer = new Socket(
                        AddressFamily.InterNetwork,
                        SocketType.Stream,
                        ProtocolType.Tcp))
                    {
                        try
                        {
                            // The connect call takes no cancellation token, so cancellation is
                            // only observed once writing starts.
                            await ergServer.ConnectAsync(
                                ErgSettingsProvider.ErgHostIp,
                                ErgSettingsProvider.ErgPort).ConfigureAwait(continueOnCapturedContext: false);
                        }
                        catch (Exception ex)
                        {
                            // Returning inside both usings disposes the unused upstream socket and
                            // the client socket.
                            this.logger.Error($"Failed to connect to ERG server: {ex}");
                            return;
                        }

                        // A NetworkStream built from a Socket this way does not own it, so the
                        // outer using is what closes the upstream socket.
                        using (var serverStream = new NetworkStream(ergServer))
                        {
                            var isHttps = requestStr.StartsWith("CONNECT", StringComparison.OrdinalIgnoreCase);
                            var encryptedData = this.cryptoService.ReadyForEncrypt(requestBytes, ErgSettingsProvider.Token, true);
                            // The request passed in as bytes is written and flushed before
                            // relaying starts, so the upstream receives it ahead of any further
                            // client data.
                            await serverStream.WriteAsync(encryptedData, 0, encryptedData.Length, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                            await serverStream.FlushAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                            await this.proxyTrafficHandler.ProcessBidirectionalCommunicationAsync(
                                clientStream,
                                serverStream,
                                true,
                                isHttps,
                                cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // Cancellation is caught separately only to log a distinct message; like other
                    // errors, it is not rethrown.
                    this.logger.Error($"Operation Cancelled Exception: {ex}");
                }
                catch (Exception ex)
                {
                    this.logger.Error($"Error handling ERG request: {ex}");
                }
            }
        }
    }
}
