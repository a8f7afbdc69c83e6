using System;
using System.Buffers;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Rest.Configurations;

namespace Dratavo.Connect.Protocols.Stacks.Rest.TcpConnection
{
    public partial class TcpConnection : IConnection
    {
        /// <summary>
        /// TCP connection class constructor.
        /// </summary>
        public TcpConnection() { }

        /// <summary>
        /// Test-only constructor: build a TcpConnection from explicit transport settings without reading TcpConnectionSettings.json.
        /// </summary>
        internal TcpConnection(
            int maxRetries,
            TimeSpan connectTimeout,
            TimeSpan sendTimeout,
            TimeSpan responseTimeout,
            int maxResponseSizeBytes,
            int maxConcurrentConnections,
            int maxConcurrentHandshakes,
            int fileTransferTimeoutMs = DefaultFileTransferTimeoutMs)
        {
            this.MaxRetries = maxRetries;
            this.ConnectTimeout = connectTimeout;
            this.SendTimeout = sendTimeout;
            this.ResponseTimeout = responseTimeout;
            this.MaxResponseSizeBytes = maxResponseSizeBytes;
            this.MaxConcurrentConnections = maxConcurrentConnections;
            this.MaxConcurrentHandshakes = maxConcurrentHandshakes;
            // A non-positive file-transfer value falls back to 600000 ms (10 minutes), the same
            // rule Init applies.
            this.FileTransferTimeout = TimeSpan.FromMilliseconds(fileTransferTimeoutMs > 0 ? fileTransferTimeoutMs : DefaultFileTransferTimeoutMs);

            // A connection limit of zero or less becomes 1000 slots.
            if(MaxConcurrentConnections <= 0)
            {
                MaxConcurrentConnections = 1000;
            }

            _concurrencySemaphore = new SemaphoreSlim(MaxConcurrentConnections, MaxConcurrentConnections);
            _connectionHandshakeSemaphore = new SemaphoreSlim(MaxConcurrentHandshakes, MaxConcurrentHandshakes);
        }

        /// <inheritdoc/>
        public void AddListener(IMessageHandler listener, string eventName = null, System.Func<IListenerManager, EventArgs, System.Threading.Tasks.Task> callback = null, int listenerPriorityForEvent = 0){}

        /// <inheritdoc/>
        public void RemoveListener(IMessageHandler listener, string eventName = null){}

        /// <inheritdoc/>
        public void Init()
        {
            TcpConnectionSettings settings = RestStateObject.Instance.TcpConnectionSettings;
            this.MaxRetries = settings.TcpMaxRetries;
            this.ConnectTimeout = TimeSpan.FromMilliseconds(settings.TcpConnectTimeoutMs);
            this.SendTimeout = TimeSpan.FromMilliseconds(settings.TcpSendTimeoutMs);
            this.ResponseTimeout = TimeSpan.FromMilliseconds(settings.TcpResponseTimeoutMs);
            this.MaxResponseSizeBytes = settings.TcpMaxResponseSizeBytes;
            this.MaxConcurrentConnections = settings.TcpMaxConcurrentConnections;
            this.MaxConcurrentHandshakes = settings.TcpMaxConcurrentHandshakes;
            this.FileTransferTimeout = TimeSpan.FromMilliseconds(settings.TcpFileTransferTimeoutMs > 0 ? settings.TcpFileTransferTimeoutMs : DefaultFileTransferTimeoutMs);

            if (MaxConcurrentConnections <= 0)
            {
                MaxConcurrentConnections = 1000;
            }

            // Init may run again. The old semaphores are disposed and replaced, so their slot
            // counts do not carry over.
            _concurrencySemaphore?.Dispose();
            _concurrencySemaphore = new SemaphoreSlim(MaxConcurrentConnections, MaxConcurrentConnections);

            _connectionHandshakeSemaphore?.Dispose();
            _connectionHandshakeSemaphore = new SemaphoreSlim(MaxConcurrentHandshakes, MaxConcurrentHandshakes);

            Log.Debug($"TcpConnection.Init: MaxRetries={MaxRetries}, ConnectTimeoutMs={ConnectTimeout.TotalMilliseconds}, "
                      + $"SendTimeoutMs={SendTimeout.TotalMilliseconds}, ResponseTimeoutMs={ResponseTimeout.TotalMilliseconds}, "
                      + $"MaxResponseSizeBytes={MaxResponseSizeBytes}, MaxConcurrent={MaxConcurrentConnections}, "
                      + $"FileTransferTimeoutMs={FileTransferTimeout.TotalMilliseconds}");
        }

        /// <inheritdoc/>
        public void Start()
        {
            Log.Debug("TcpConnection.Start");
        }

        /// <inheritdoc/>
        public void Close()
        {
            Log.Debug("TcpConnection.Close: disposing concurrency semaphore.");
            // Nulling the field makes later ExecuteRequestAsync calls return a not-initialized
            // failure instead of touching a disposed semaphore.
            _concurrencySemaphore?.Dispose();
            _concurrencySemaphore = null;
        }

        /// <summary>
        /// Opens a TCP socket to <paramref name="ipEndpoint"/> (with configured retries), writes
        /// <paramref name="payload"/>, and optionally reads one complete response. The socket is
        /// closed in the <c>finally</c> block before this method returns.
        /// </summary>
        /// <remarks>
        /// When <paramref name="options"/> classifies the command as a direct/peer file transfer,
        /// the send and the receive use the file-transfer timeout and the send side is shut down
        /// after the payload is written, so a peer reading until EOF sees end-of-request. After a
        /// TLS upgrade the secure stream is the one written and read on.
        /// </remarks>
        public async Task<RestMessageHandler.TResult> ExecuteRequestAsync(IPEndPoint ipEndpoint, RestSettings settings, byte[] payload, bool readResponse, CancellationToken ct, Action onConnectedCallback = null, TcpRequestOptions options = null)
        {
            // Later steps read options without null checks, so it must be non-null from here on.
            options ??= TcpRequestOptions.Default;

            var ctx = $"Endpoint={ipEndpoint}, Read={readResponse}, PayloadBytes={payload?.Length ?? 0}";
            Log.Debug($"ExecuteRequestAsync: start. {ctx}");

            // A zero-length payload, such as the empty array ConvertPayloadToByteArray returns for
            // blank text, is rejected before any socket is opened.
            if (ipEndpoint == null || payload == null || payload.Length == 0)
            {
                Log.Error($"ExecuteRequestAsync: invalid input. {ctx}");
                return Failure("Printer address or payload is invalid", true, false);
            }

            // Can happen during shutdown (Close()) or if Init() was never called
            if (_concurrencySemaphore == null)
            {
                Log.Error("ExecuteRequestAsync: concurrency semaphore is not initialized.");
                return Failure("TCP connection is not initialized", true, false);
            }

            TcpClient client = null;
            Stream stream = null;
            bool acquired = false;

            try
            {
                // acquired is set only after WaitAsync returns. A cancellation while queued
                // therefore releases no slot, and it is reported as a timeout below.
                await _concurrencySemaphore.WaitAsync(ct);
                acquired = true;

                var connection = await ConnectWithRetriesAsync(ipEndpoint, settings, ct);
                // Both a null tuple and a tuple with a null part count as a connect failure.
                if (connection is not {Item1: not null, Item2: not null})
                {
                    Log.Error($"ExecuteRequestAsync: failed to open TCP/TLS connection after {MaxRetries} attempts. {ctx}");
                    return Failure("Failed to open TCP connection", true, false);
                }

                (client, stream) = connection.Value;

                // This runs once the socket, and TLS if enabled, is ready, and before any byte is
                // sent.
                onConnectedCallback?.Invoke();

                var sw = Stopwatch.StartNew();
                var result = await SendCommandOnOpenSocketAsync(stream, client.Client, ipEndpoint, payload, readResponse, options, ct);
                sw.Stop();

                Log.Debug($"ExecuteRequestAsync: send/receive completed. ElapsedMs={sw.ElapsedMilliseconds}, "
                          + $"IsError={result.IsError}, TransportTimeout={result.IsTransportTimeout}, ServerError={result.IsServerError}. {ctx}");

                return result;
            }
            catch (OperationCanceledException ex)
            {
                // Caller cancellation, a send timeout and a cancelled backoff or handshake wait
                // all land here. They are reported as a transport timeout, not a server error.
                Log.Warn($"ExecuteRequestAsync: operation timeout/canceled while communicating with {ipEndpoint}. {ctx}", ex);
                return Failure("Operation timeout", false, true);
            }
            catch (Exception ex)
            {
                Log.Error($"ExecuteRequestAsync: TCP exception while communicating with {ipEndpoint}. {ctx}", ex);
                return Failure(ex.Message, true, false);
            }
            finally
            {
                // The stream is disposed before the client, which for TLS also closes the inner
                // NetworkStream. The slot is released last, once the socket is gone.
                stream?.Dispose();
                client?.Close();
                client?.Dispose();

                if (acquired)
                {
                    _concurrencySemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Establishes a new TCP connection to the configured printer endpoint.
        /// </summary>
        /// <param name="ipEndpoint">The printer's IP address and port to connect to.</param>
        /// <param name="settings">Connection settings including TLS enablement.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>
        /// A tuple containing:
        /// <list type="bullet">
        /// <item><description><c>TcpClient</c> – the open TCP connection.</description></item>
        /// <item><description><c>Stream</c> – either the raw <c>NetworkStream</c> or a secure <c>SslStream</c> (if TLS enabled).</description></item>
        /// </list>
        /// Returns <c>null</c> if a valid TCP connection could not be established within the retry limits.
        /// </returns>
        private async Task<(TcpClient client, Stream stream)?> ConnectWithRetriesAsync(IPEndPoint ipEndpoint, RestSettings settings, CancellationToken ct = default)
        {
            // MaxRetries counts total attempts, not extra ones. With MaxRetries=3 there are three
            // connects, with 5 s before the second and 10 s before the third. A value of 0 or less
            // skips the loop and returns null.
            for (int attempt = 1; attempt <= MaxRetries; attempt++)
            {
                if (attempt > 1)
                {
                    TimeSpan delay = ComputeExponentialBackoff(attempt);
                    Log.Debug($"TCP connect attempt {attempt}/{MaxRetries} to {ipEndpoint}, " + $"delaying {delay.TotalMilliseconds} ms before retry");
                    await Task.Delay(delay, ct);
                }

                // The handshake slot is taken after the backoff and held through the TCP connect
                // and any TLS handshake. The finally releases it on every path, including each
                // continue, so no slot carries into the next attempt. A cancellation during this
                // wait or the delay escapes to the caller, which reports a timeout.
                await _connectionHandshakeSemaphore.WaitAsync(ct);

                var client = new TcpClient { NoDelay = true };
                Stopwatch sw = Stopwatch.StartNew();

                try
                {
                    using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                    timeoutCts.CancelAfter(ConnectTimeout);

                    await client.ConnectAsync(ipEndpoint, timeoutCts.Token);

                    Log.Debug($"TCP connect success to {ipEndpoint} on attempt " + $"{attempt}/{MaxRetries}, ElapsedMs={sw.ElapsedMilliseconds}");

                    var networkStream = client.GetStream();
                    Stream applicationStream = networkStream;

                    if (settings?.UseTls == true)
                    {
                        // The caller's token is passed, not timeoutCts, so the handshake gets its
                        // own ConnectTimeout window. A TLS attempt can therefore take up to twice
                        // ConnectTimeout. On failure TryUpgradeToTlsAsync has already disposed the
                        // client.
                        applicationStream = await TryUpgradeToTlsAsync(client, networkStream, ipEndpoint, ct);

                        if (applicationStream is null)
                        {
                            // A failed handshake is retried like a failed connect, unless the
                            // caller cancelled or this was the last attempt.
                            if (ct.IsCancellationRequested || attempt == MaxRetries)
                            {
                                client?.Dispose();
                                return null;
                            }

                            continue;
                        }
                    }
                    
                    return (client, applicationStream);
                }
                catch (OperationCanceledException oex)
                {
                    client.Dispose();

                    Log.Warn($"TCP timeout/interrupt on connect attempt {attempt}/" + $"{MaxRetries} to {ipEndpoint}, " + $"ElapsedMs={sw.ElapsedMilliseconds}", oex);
                    
                    // If ConnectTimeout fired but the caller's token did not, the loop retries.
                    // Only caller cancellation or the last attempt ends it here.
                    if (ct.IsCancellationRequested || attempt == MaxRetries) {
                        return null;
                    }

                    continue;
                }
                catch (Exception ex)
                {
                    // Any other connect error is logged and retried. After the last attempt the
                    // loop ends and null is returned below.
                    Log.Error($"TCP exception while trying to connect to {ipEndpoint} (attempt {attempt}/{MaxRetries}), " + $"ElapsedMs={sw.ElapsedMilliseconds}", ex);
                    client.Dispose();

                    continue;
                }
                finally
                {
                    _connectionHandshakeSemaphore.Release();
                    sw.Stop();
                }
            }

            // Did our best - failed to connect
            return null;
        }
        
        /// <summary>
        /// Attempts to upgrade an established TCP connection to TLS (encrypted communication).
        /// </summary>
        /// <param name="client">An already connected <c>TcpClient</c> instance.</param>
        /// <param name="networkStream">The underlying <c>NetworkStream</c> obtained from <paramref name="client"/>.</param>
        /// <param name="ipEndpoint">The IP endpoint being connected to (used for logging and TLS validation).</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>
        /// A secure <c>SslStream</c> if the TLS handshake succeeds; otherwise <c>null</c>.
        /// </returns>
        private async Task<Stream> TryUpgradeToTlsAsync(TcpClient client, NetworkStream networkStream, IPEndPoint ipEndpoint, CancellationToken ct)
        {
            Log.Debug($"ConnectWithRetriesAsync: starting TLS handshake to {ipEndpoint}");
            
            // Because leaveInnerStreamOpen is false, disposing the SslStream also closes the
            // NetworkStream.
            var sslStream = new SslStream(networkStream, leaveInnerStreamOpen: false, userCertificateValidationCallback: CertificateHandler.AllowAnyCertificate);
            
            using var tlsCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            tlsCts.CancelAfter(ConnectTimeout);

            try
            {
                // The literal IP address is the TargetHost. Certificate acceptance rests with the
                // validation callback given to the SslStream.
                var options = new SslClientAuthenticationOptions { TargetHost = ipEndpoint.Address.ToString() };
                
                await sslStream.AuthenticateAsClientAsync(options, tlsCts.Token);
                
                Log.Debug($"ConnectWithRetriesAsync: TLS handshake completed. Endpoint={ipEndpoint}");
                return sslStream;
            }
            catch (OperationCanceledException tlsEx)
            {
                Log.Warn($"ConnectWithRetriesAsync: TLS handshake timed out/was canceled. Endpoint={ipEndpoint}", tlsEx);
            }
            catch (Exception tlsEx)
            {
                Log.Error($"ConnectWithRetriesAsync: TLS handshake failed. Endpoint={ipEndpoint}", tlsEx);
            }
            
            // Failure path
            await sslStream.DisposeAsync();
            // Both cancellation and error reach here. The client is disposed as well, so the
            // caller must not use it again.
            client.Dispose();
            return null;
        }

        /// <summary>
        /// Sends <paramref name="payload"/> on an already-open socket and, when requested, reads one
        /// complete response back. The transfer-vs-command divergence is:
        /// send uses <c>FileTransferTimeout</c> vs <c>SendTimeout</c>, the receive uses
        /// <c>FileTransferTimeout</c> vs <c>ResponseTimeout</c>, and for a file transfer the send
        /// side is shut down once the payload is flushed (signalling end-of-request to a peer reading
        /// until EOF). A file transfer that yields no response is success when the device ended the
        /// connection; a non-transfer command with no response is a failure.
        /// </summary>
        private async Task<RestMessageHandler.TResult> SendCommandOnOpenSocketAsync(Stream stream, Socket socket, IPEndPoint ipEndpoint, byte[] payload, bool readResponse, TcpRequestOptions options, CancellationToken ct)
        {
            var ctx = $"Endpoint={ipEndpoint}, Read={readResponse}, PayloadBytes={payload?.Length ?? 0}";

            if (stream == null || !stream.CanWrite || !stream.CanRead)
            {
                Log.Error($"SendCommandOnOpenSocketAsync: stream is null or not usable. {ctx}");
                return Failure("Failed to send TCP request", true, false);
            }

            Log.Debug($"SendCommandOnOpenSocketAsync: writing payload. {ctx}");

            // File transfers take the long file-transfer timeout; ordinary commands keep the tight send cap.
            TimeSpan sendTimeout = options.IsFileTransfer ? FileTransferTimeout : SendTimeout;

            var swSend = Stopwatch.StartNew();

            using (var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // One timer covers write and flush together. Its cancellation escapes to
                // ExecuteRequestAsync, which reports a timeout.
                timeoutCts.CancelAfter(sendTimeout);
                await stream.WriteAsync(payload, timeoutCts.Token);
                await stream.FlushAsync(timeoutCts.Token);
            }

            swSend.Stop();
            Log.Debug($"SendCommandOnOpenSocketAsync: write+flush done. ElapsedMs={swSend.ElapsedMilliseconds}. {ctx}");

            // Signal end-of-request to a peer that reads the request until EOF. Without this, such a
            // peer would sit waiting for the rest of the request and never start writing the response.
            if (options.IsFileTransfer)
                ShutdownSendSide(socket, ctx);

            // Without a read, success only means the bytes reached the transport within the send
            // timeout.
            if (!readResponse)
            {
                Log.Debug($"SendCommandOnOpenSocketAsync: no response expected. {ctx}");
                return Success();
            }

            Log.Debug($"SendCommandOnOpenSocketAsync: reading response. {ctx}");

            var swRecv = Stopwatch.StartNew();
            TimeSpan receiveTimeout = options.IsFileTransfer ? FileTransferTimeout : ResponseTimeout;
            var (replyBytes, peerEndedConnection) = await TryReceiveAsync(stream, receiveTimeout, ct);
            swRecv.Stop();
            
            var replyLength = replyBytes != null ? replyBytes.Length : 0;
            Log.Debug($"SendCommandOnOpenSocketAsync: receive done. ElapsedMs={swRecv.ElapsedMilliseconds}, Bytes={replyLength}, PeerEndedConnection={peerEndedConnection}. {ctx}");

            // An idle cutoff, an overrun on the first read, or a receive error all arrive here
            // with peerEndedConnection false, so they fail even for a file transfer.
            if (replyBytes == null || replyBytes.Length == 0)
            {
                // For a file transfer, a FIN/RST with no response means the device received the
                // bytes and is processing the file - treat it as success.
                if (options.IsFileTransfer && peerEndedConnection)
                {
                    Log.Info($"SendCommandOnOpenSocketAsync: device ended the connection after the transfer, " +
                             $"indicating it received the file and is processing it. {ctx}");
                    return Success();
                }

                Log.Error($"SendCommandOnOpenSocketAsync: empty response. {ctx}");
                return Failure("Failed to receive TCP response", true, false);
            }

            return Success(replyBytes);
        }

        /// <summary>
        /// Half-closes the sending side of the connection (<c>shutdown SD_SEND</c>) so the peer's
        /// read-until-EOF sees the end of the request, while leaving the receive side open for the
        /// response. Failure is logged and tolerated.
        /// </summary>
        private static void ShutdownSendSide(Socket socket, string ctx)
        {
            if (socket == null)
                return;

            try
            {
                // Only the send direction closes. The socket stays readable, and the later stream
                // dispose closes the rest.
                socket.Shutdown(SocketShutdown.Send);
                Log.Debug($"SendCommandOnOpenSocketAsync: send side shut down to signal end of transfer. {ctx}");
            }
            catch (Exception ex)
            {
                Log.Warn($"SendCommandOnOpenSocketAsync: failed to shut down the send side. {ctx}", ex);
            }
        }

        /// <summary>
        /// Reads until the peer FINs, the connection is reset, the idle gap exceeds
        /// <paramref name="readTimeout"/>, the size cap is hit, or the caller cancels.
        /// <para>
        /// Timeout semantics: <paramref name="readTimeout"/> is a per-read idle gap - the read timer
        /// is re-armed before every ReadAsync call of the loop, so a transfer that keeps delivering
        /// bytes continues, while a silent one times out (returning the bytes received so far).
        /// When the response exceeds the size cap, the bytes received before the overrun are returned.
        /// </para>
        /// </summary>
        private async Task<(byte[] payload, bool peerEndedConnection)> TryReceiveAsync(Stream stream, TimeSpan readTimeout, CancellationToken ct)
        {
            if (stream == null || !stream.CanRead)
            {
                Log.Error("TryReceiveAsync: stream is null or not readable.");
                
                return (null, false);
            }

            // Rent may return an array larger than 4096, and reads use the full buffer.Length.
            var buffer = BufferPool.Rent(4096);
            await using var ms = new MemoryStream(capacity: 4096);
            
            try
            {
                using var readCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                
                while (!ct.IsCancellationRequested)
                {
                    // CancelAfter on the same source re-arms the timer on each pass, so the limit
                    // is an idle gap, not a total. Once it fires the catch below returns, so a
                    // cancelled source is never reused.
                    readCts.CancelAfter(readTimeout);

                    int bytesRead;
                    
                    try
                    {
                        bytesRead = await stream.ReadAsync(buffer.AsMemory(0, buffer.Length), readCts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        // An idle cutoff is not a FIN. The bytes go back with peerEndedConnection
                        // false, so an empty result counts as a failed response upstream.
                        var partial = ms.Length == 0 ? Array.Empty<byte>() : ms.ToArray();
                        
                        if (ct.IsCancellationRequested)
                        {
                            Log.Warn($"TryReceiveAsync: canceled by caller after {partial.Length} bytes.");
                        }
                        else
                        {
                            Log.Debug($"TryReceiveAsync: idle cutoff after {partial.Length} bytes, " + $"TimeoutMs={readTimeout.TotalMilliseconds}.");
                        }

                        return (partial, false);
                    }
                    catch (Exception ex) when (IsConnectionReset(ex))
                    {
                        // The peer aborted the connection (RST) while we were waiting for its
                        // response. Treat the reset like a FIN (end of response) and return any
                        // buffered bytes (possibly none) instead of failing the whole command.
                        Log.Debug($"TryReceiveAsync: connection reset by the device after {ms.Length} bytes. {ex.Message}");
                        return (ms.Length == 0 ? Array.Empty<byte>() : ms.ToArray(), true);
                    }

                    // A read of 0 bytes is the transport signal for a graceful remote shutdown (FIN).
                    if (bytesRead <= 0)
                    {
                        Log.Debug($"TryReceiveAsync: FIN detected after {ms.Length} bytes.");
                        return (ms.Length == 0 ? Array.Empty<byte>() : ms.ToArray(), true);
                    }

                    // Avoid runaway memory growth if printer behaves incorrectly.
                    if (ms.Length + bytesRead > MaxResponseSizeBytes)
                    {
                        Log.Warn($"TCP response exceeded limit ({MaxResponseSizeBytes} bytes). " + $"Returning partial buffer ({ms.Length} bytes).");

                        return (ms.ToArray(), false);
                    }

                    ms.Write(buffer, 0, bytesRead);
                }

                // Overall cancellation came in: return what we have.
                return (ms.Length == 0 ? Array.Empty<byte>() : ms.ToArray(), false);
            }
            catch (OperationCanceledException)
            {
                var partial = ms is {Length: 0} ? Array.Empty<byte>() : ms.ToArray();
                Log.Warn($"TryReceiveAsync: canceled after {partial.Length} bytes.");
                
                return (partial, false);
            }
            catch (Exception ex)
            {
                Log.Error($"TCP receive exception after {ms?.Length} bytes", ex);
                // A null payload marks a receive error, unlike an empty array. Both are treated as
                // no response upstream.
                return (null, false);
            }
            finally
            {
                // Return on all exit paths. The buffer is not cleared.
                BufferPool.Return(buffer);
            }
        }

        /// <summary>
        /// Detects a peer-initiated hard close: a <see cref="SocketException"/> with
        /// <see cref="SocketError.NetworkReset"/> (10052), <see cref="SocketError.ConnectionAborted"/>
        /// (10053) or <see cref="SocketError.ConnectionReset"/> (10054).
        /// The exception may be raised directly or wrapped inside another exception (for example an
        /// <see cref="IOException"/>), so the inner exception is also unwrapped.
        /// </summary>
        private static bool IsConnectionReset(Exception ex)
        {
            // Only one level of wrapping is unwrapped. A SocketException nested deeper is not
            // recognised and falls to the general catch.
            var socketException = ex as SocketException ?? ex.InnerException as SocketException;

            return socketException?.SocketErrorCode is SocketError.NetworkReset or SocketError.ConnectionReset or SocketError.ConnectionAborted;
        }
        
        /// <summary>
        /// Computes an exponential backoff delay for a given retry attempt.
        /// The backoff grows exponentially with each attempt (e.g., 5s, 10s, 20s, etc.).
        /// </summary>
        /// <param name="attempt">The current retry attempt number (1-based).</param>
        /// <returns>
        /// A <see cref="TimeSpan"/> representing the delay before the next retry attempt.
        /// </returns>
        private TimeSpan ComputeExponentialBackoff(int attempt)
        {
            if (attempt <= 1)
            {
                // Not required for the first attempt.
                return TimeSpan.Zero;
            }

            // Exponential growth: pow(2, attempt-2)
            double exponent = Math.Pow(2, attempt - 2);

            // Example: attempt 2 waits 5 s, attempt 3 waits 10 s, attempt 4 waits 20 s and attempt
            // 6 waits 80 s. There is no upper bound.
            TimeSpan backoff = TimeSpan.FromSeconds(5 * exponent);

            return backoff;
        }

        /// <summary>
        /// Decodes <paramref name="replyBytes"/> using the configured TCP receive encoding and wraps
        /// the result in a successful <see cref="RestMessageHandler.TResult"/>. An empty/null buffer
        /// yields an empty result string.
        /// </summary>
        private static RestMessageHandler.TResult Success(byte[] replyBytes = null)
        {
            string result;
            
            if (replyBytes == null || replyBytes.Length == 0)
            {
                result = string.Empty;
            }
            else
            {
                // This setting decodes replies and also encodes outgoing text, so both directions
                // share one encoding. ASCII is used when settings are absent.
                var encoding = RestStateObject.Instance?.TcpConnectionSettings?.TcpReceiveEncoding ?? Encoding.ASCII;
                

                try
                {
                    result = encoding.GetString(replyBytes);
                }
                catch (Exception ex)
                {
                    // A decode failure still returns success with an empty result. IsError stays
                    // false.
                    Log.Error("Encoding exception", ex);
                    result = string.Empty;
                }
            }
            
            return new RestMessageHandler.TResult
            {
                Result = result,
                IsError = false,
                IsServerError = false,
                IsTransportTimeout = false
            };
        }

        /// <summary>
        /// Builds a failed <see cref="RestMessageHandler.TResult"/> carrying <paramref name="message"/>
        /// and the caller-supplied <paramref name="serverError"/>/<paramref name="transportTimeout"/>
        /// classification flags.
        /// </summary>
        private static RestMessageHandler.TResult Failure(string message, bool serverError, bool transportTimeout)
        {
            return new RestMessageHandler.TResult
            {
                Result = message,
                IsError = true,
                IsServerError = serverError,
                IsTransportTimeout = transportTimeout
            };
        }
        
        /// <summary>
        /// Converts a payload string into a byte array for transmission over a TCP connection.
        /// The <c>isBase64</c> flag specifies whether the payload is Base64-encoded or plain text.
        /// If the payload is not Base64-encoded, it will be converted to bytes using the configured
        /// TCP receive encoding (ASCII by default).
        /// </summary>
        public static byte[] ConvertPayloadToByteArray(string payload, bool isBase64)
        {
            // Null, empty or whitespace-only text returns an empty array instead of throwing.
            if (string.IsNullOrWhiteSpace(payload))
            {
                // PL-6248 this is not a problem - some printer endpoints might have some extra settings registered via TCP
                // these settings we do not need, but just handle broken connection and do not fail
                Log.Debug("ConvertPayloadToByteArray: empty payload.");
                return Array.Empty<byte>();
            }

            // Trim applies to both branches: whitespace around Base64 is dropped, and text loses
            // trailing CR/LF before the terminator is added.
            var clean = payload.Trim();

            if (isBase64)
            {
                try
                {
                    var decoded = Convert.FromBase64String(clean);
                    Log.Debug($"ConvertPayloadToByteArray: base64 decoded. Bytes={decoded.Length}.");
                    return decoded;
                }
                catch (Exception ex)
                {
                    Log.Error("ConvertPayloadToByteArray: invalid base64 payload.", ex);
                    // Invalid Base64 is rethrown as thrown by Convert.FromBase64String. Only blank
                    // text is absorbed without an exception.
                    throw;
                }
            }

            var encoding = RestStateObject.Instance?.TcpConnectionSettings?.TcpReceiveEncoding ?? Encoding.ASCII;
            
            // PL-7024 Some commands expect to receive '\r\n' at the end
            // so even if you think you don't need it to add it, printer endpoints disagree 
            var hadTerminator = clean.EndsWith(TcpCommandTerminator, StringComparison.Ordinal);

            // Trim has already removed any trailing CR/LF, so after this step the text always ends
            // with exactly one CR LF.
            if (!hadTerminator)
            {
                clean += TcpCommandTerminator;
            }

            // With the ASCII default, characters outside ASCII are replaced by the encoder's
            // fallback, not sent as-is.
            var bytes = encoding.GetBytes(clean);
            
            Log.Debug($"ConvertPayloadToByteArray: text encoded. " + $"Encoding={encoding.WebName}, Bytes={bytes.Length}, HadTerminator={hadTerminator}.");

            return bytes;
        }
    }
}
