/*
 * Runs a loopback TCP proxy that accepts local connections, reads each client's first HTTP request
 * and picks a route from the host it names. Hosts found in the payload config's gateway routing
 * URLs go to the Erg handler along with the raw client socket. Every other host gets its own TCP
 * connection to the requested host and port. For CONNECT the proxy answers the client itself; for
 * other methods it replays the request bytes upstream, then the traffic handler relays data both
 * ways. Each accepted connection runs as a task kept in a shared bag, which Dispose waits on for
 * up to 30 seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Logging;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities
{
    internal sealed class ProxyServer : IProxyServer, IDisposable
    {
        private readonly ISurfPayloadService payloadService;
        private readonly ITraceLogger logger;
        private readonly IErgProxyHandler ergProxyHandler;
        /// <summary>
        /// Written by the accept loop and read by the cleanup sweep and by DisposeAsync, which can
        /// happen at the same time; ConcurrentBag allows that without a lock.
        /// </summary>
        private readonly ConcurrentBag<Task> _activeTasks = new ConcurrentBag<Task>();
        private readonly IHttpRequestReader httpRequestReader;
        private readonly IHttpHostParser httpHostParser;
        private readonly IProxyTrafficHandler proxyTrafficHandler;
        private readonly INavigationHelperService navigationHelperService;

        /// <summary>
        /// Both are created fresh by StartAsync and stay null if it never ran, which is why every
        /// disposal path uses null-conditional calls.
        /// </summary>
        private TcpListener listener;
        private CancellationTokenSource cts;
        /// <summary>
        /// Makes the cancel, dispose and stop sequence in Dispose(bool) run only once.
        /// </summary>
        private bool disposed;

        public ProxyServer(
            ISurfPayloadService payloadService,
            ITraceLogger logger,
            IHttpRequestReader httpRequestReader,
            IHttpHostParser httpHostParser,
            IProxyTrafficHandler proxyTrafficHandler,
            IErgProxyHandler ergProxyHandler,
            INavigationHelperService navigationHelperService)
        {
            // Every dependency is required, so a null argument fails at construction rather than
            // on the first connection.
            this.payloadService = payloadService ?? throw new ArgumentNullException(nameof(payloadService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.httpRequestReader = httpRequestReader ?? throw new ArgumentNullException(nameof(httpRequestReader));
            this.httpHostParser = httpHostParser ?? throw new ArgumentNullException(nameof(httpHostParser));
            this.proxyTrafficHandler = proxyTrafficHandler ?? throw new ArgumentNullException(nameof(proxyTrafficHandler));
            this.ergProxyHandler = ergProxyHandler ?? throw new ArgumentNullException(nameof(ergProxyHandler));
            this.navigationHelperService = navigationHelperService ?? throw new ArgumentNullException(nameof(navigationHelperService));

        }

        public async Task StartAsync()
        {
            cts = new CancellationTokenSource();
            var token = cts.Token;
            // Binding to the loopback address means only processes on the same machine can reach
            // this port.
            var localAddress = IPAddress.Loopback;
            listener = new TcpListener(localAddress, ErgSettingsProvider.LocalProxyPort);

            try
            {
                listener.Start();
                logger.Info($"Proxy server started on {localAddress}:{ErgSettingsProvider.LocalProxyPort}");

                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        var clientSocket = await listener.AcceptSocketAsync().ConfigureAwait(continueOnCapturedContext: false);
                        // The handler is not awaited, so the loop can go back to accepting while
                        // this connection is served.
                        var task = HandleClientAsync(clientSocket, token);
                        _activeTasks.Add(task);

                        // Runs after each accept, so faults from finished handlers are observed
                        // and logged as new connections arrive.
                        await CleanupCompletedTasksAsync().ConfigureAwait(continueOnCapturedContext: false);
                    }
                    catch (OperationCanceledException ex)
                    {
                        logger.Error($"operation cancelled error occured when running local proxy server: {ex}");
                        continue;
                    }
                    catch (Exception acceptEx)
                    {
                        logger.Error($"Error occured when running local proxy server: {acceptEx}");
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Error starting proxy server: {ex}");
                // Rethrowing means a failure to start listening, such as the port already being in
                // use, reaches the caller of StartAsync.
                throw;
            }
        }

        public void Dispose()
        {
            // Blocks until the connection tasks finish or the timeout passes. It runs before
            // Dispose(true), so cts is cancelled but not yet disposed while handlers may still
            // hold its token.
            DisposeAsync().GetAwaiter().GetResult();
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                cts?.Cancel();
                cts?.Dispose();
                listener?.Stop();
            }

            disposed = true;
        }

        private async Task DisposeAsync()
        {
            cts?.Cancel();
            listener?.Stop();

            // If one tunnel stays open, WhenAny returns after 30 seconds and disposal goes on
            // while that task is still running.
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            // ToArray takes a snapshot, so tasks added after this line are not waited for.
            var monitorTask = Task.WhenAll(_activeTasks.ToArray());
            await Task.WhenAny(monitorTask, timeoutTask).ConfigureAwait(false);
        }

        private async Task CleanupCompletedTasksAsync()
        {
            // The completed tasks are collected up front, so new tasks can be added to the bag
            // while the loop below runs.
            var completedTasks = _activeTasks.ToArray().Where(t => t.IsCompleted).ToList();
            foreach (var task in completedTasks)
            {
                if (!_activeTasks.TryTake(out _))
                {
                    continue;
                }

                try
                {
                    // Awaiting an already completed task rethrows its stored exception, which is
                    // how a handler's failure reaches the log here.
                    await task.ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    logger.Error($"Task completed with error: {ex}");
                }
            }
        }

        private async Task HandleClientAsync(Socket clientSocket, CancellationToken cancellationToken)
        {
            // The client socket is closed when the handler leaves by any path, including the early
            // returns and the Erg route.
            using (clientSocket)
            {
                Socket serverSocket = null;
                var disposeServerSocket = false;

                try
                {
                    // With ownsSocket false, disposing the stream leaves closing the socket to the
                    // outer using block.
                    using var clientStream = new NetworkStream(clientSocket, ownsSocket: false);

                    // Read initial request
                    var (initialRequestBytes, requestLine) = await httpRequestReader.ReadInitialRequestAsync(clientStream, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    // A missing request line means the client sent nothing usable, so the
                    // connection is dropped without a reply.
                    if (string.IsNullOrEmpty(requestLine))
                    {
                        logger.Error("Failed to read initial HTTP request from client. The request was null or empty.");
                        return;
                    }

                    // Extract host and port from request
                    if (!httpHostParser.TryParseHostAndPort(requestLine, out var hostname, out var port))
                    {
                        logger.Error("Invalid host information in request");
                        return;
                    }

                    // The set is rebuilt from the payload config for every connection, so a config
                    // change applies to the next one. A null anywhere in the chain gives an empty
                    // set, and then no host matches.
                    HashSet<string> _ergDomainUrlSet = new HashSet<string>(payloadService.GetPayloadConfig()?.CvPayloadList?.ProxySettings?.GatewaySettings?.GatewayRoutingUrls ?? Enumerable.Empty<string>());
                    logger.Info($"Domain Url list : ${_ergDomainUrlSet}");

                    if (navigationHelperService.IsUrlInTheList(_ergDomainUrlSet, hostname))
                    {
                        disposeServerSocket = true;
                        // The Erg handler receives the bytes already read, because they have been
                        // consumed from the stream and cannot be read again.
                        await this.ergProxyHandler.HandleErgRequestAsync(clientSocket, requestLine, initialRequestBytes, clientStream, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        return;
                    }

                    try
                    {
                        // Create server socket and connect
                        serverSocket = new Socket(
                            AddressFamily.InterNetwork,
                            SocketType.Stream,
                            ProtocolType.Tcp);

                        // The socket is IPv4 only. If the connection fails, the error is logged
                        // and the method returns, and the finally block then disposes the
                        // unconnected socket.
                        await serverSocket.ConnectAsync(hostname, port).ConfigureAwait(continueOnCapturedContext: false);
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"Failed to connect to {hostname}:{port}: {ex}");
                        return;
                    }

                    using var serverStream = new NetworkStream(serverSocket, ownsSocket: false);

                    // Initial Proxy config.
                    bool isConnectMethod = requestLine.StartsWith("CONNECT", StringComparison.OrdinalIgnoreCase);

                    // A CONNECT request is consumed by the proxy and never forwarded. The client
                    // gets a 200 reply, and the bytes that follow, typically TLS, pass through as
                    // they are.
                    if (isConnectMethod)
                    {
                        await HandleConnectTunnelAsync(clientStream, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    }
                    else
                    {
                        // For plain HTTP the request head has already been read from the client,
                        // so it must be sent upstream first or the server would never see it.
                        await serverStream.WriteAsync(initialRequestBytes, 0, initialRequestBytes.Length, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        await serverStream.FlushAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    }

                    // Data transfer
                    await proxyTrafficHandler.ProcessBidirectionalCommunicationAsync(
                        clientStream,
                        serverStream,
                        isErgTarget: disposeServerSocket,
                        isConnectMethod: isConnectMethod,
                        cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (OperationCanceledException ex)
                {
                    logger.Error($"Operation Cancelled when handling client request : {ex}");
                }
                catch (Exception ex)
                {
                    logger.Error($"Error handling client: {ex}");
                }
                finally
                {
                    // Ensure server socket is closed.
                    if (serverSocket != null)
                    {
                        try
                        {
                            // Shutdown can throw, for example on a socket that never connected;
                            // catching it here ensures Dispose still runs.
                            serverSocket?.Shutdown(SocketShutdown.Both);
                        }
                        catch (Exception ex)
                        {
                            logger.Error($"Error occured when disposing server." + ex);
                        }
                        serverSocket?.Dispose();
                    }
                }
            }
        }

        private async Task HandleConnectTunnelAsync(NetworkStream stream, CancellationToken cancellationToken)
        {
            try
            {
                // The blank line after the status line ends the HTTP response head, so everything
                // after it on the stream is tunnel payload.
                var connectResponse = Encoding.UTF8.GetBytes($"HTTP/1.1 200 Connection Established\r\n\r\n");
                await stream.WriteAsync(connectResponse, 0, connectResponse.Length, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                await stream.FlushAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so HandleClientAsync still goes on to the
                // traffic relay after a failed write.
                logger.Error($"Failed to write connection established response: " + ex);
            }
        }
    }
}
