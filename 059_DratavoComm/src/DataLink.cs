using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Comm
{
    /// <summary>
    /// A TCP connection, optionally protected by TLS. Received bytes are collected in a stream and
    /// offered to the connection's <see cref="CustomProtocol"/>, then to the configuration's
    /// protocol handler, until neither consumes more; bytes no handler accepts close the
    /// connection.
    /// </summary>
    public class DataLink : IConnection
    {
        /// <summary>
        /// Every member may be shared by the receive loop, any sender and Close, so the mutable
        /// state below is guarded by the lock, SyncRoot or interlocked updates.
        /// </summary>
        private readonly ConnectionConfiguration configuration;
        private readonly IBufferManager bufferManager;
        /// <summary>
        /// Serializes writes so that data from concurrent senders is never interleaved on the
        /// stream.
        /// </summary>
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        private Socket socket;
        private Stream stream;
        private PagedMemoryStream received;
        /// <summary>
        /// Bytes accepted by a Send call but not yet written; updated only with Interlocked.
        /// </summary>
        private int pendingBytes;
        /// <summary>
        /// 0 while open, 1 once Close has run; it is set only through Interlocked.Exchange and
        /// never reset.
        /// </summary>
        private int closed;
        /// <summary>
        /// Set only after OnConnected, so handlers never get OnClosed for a link they were not told
        /// about.
        /// </summary>
        private bool opened;

        public DataLink(ConnectionConfiguration configuration, ConnectionIdManager idManager, IBufferManager bufferManager)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.bufferManager = bufferManager ?? SohBufferManager.Instance;
            // Without an id manager every link is named "#0".
            Name = "#" + (idManager?.NewId() ?? 0);
        }

        public object UserContext { get; set; }
        public string Name { get; set; }
        public ConnectionType ConnectionType => ConnectionType.Tcp;
        public bool IsConnected { get; private set; }
        public bool IsEncrypted { get; private set; }
        public int PendingBytes => Volatile.Read(ref pendingBytes);
        public EndPoint LocalEndPoint { get; private set; }
        public EndPoint RemoteEndPoint { get; private set; }
        public string RemoteEndPointAsString => RemoteEndPoint?.ToString();
        public SslPolicyErrors SslError { get; private set; }
        public object SyncRoot { get; } = new object();
        public IProtocolHandler CustomProtocol { get; set; }
        public X509Certificate RemoteCertificate { get; private set; }
        public X509ChainStatusFlags RemoteCertificateStatus { get; private set; }

        /// <summary>
        /// Takes over a connected socket, runs the TLS handshake when the configuration asks for
        /// it, tells the protocol handler and starts receiving.
        /// </summary>
        protected internal async Task OpenAsync(Socket connectedSocket, bool isServer, string targetHost, X509Certificate clientCertificate, CancellationToken cancellationToken)
        {
            socket = connectedSocket;
            // Disables Nagle's algorithm so that small frames go out at once instead of waiting to
            // be coalesced.
            socket.NoDelay = true;
            LocalEndPoint = Unmapped(socket.LocalEndPoint);
            RemoteEndPoint = Unmapped(socket.RemoteEndPoint);
            // The stream owns the socket, so disposing the stream also closes the socket.
            Stream networkStream = new NetworkStream(socket, true);

            if (configuration.Ssl)
            {
                // The inner stream is not left open, so disposing the TLS stream releases the
                // network stream and the socket.
                var ssl = new SslStream(networkStream, false);
                networkStream = ssl;
                var revocation = configuration.CheckCertificateRevocation ? X509RevocationMode.Online : X509RevocationMode.NoCheck;
                if (isServer)
                {
                    await ssl.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
                    {
                        ServerCertificate = configuration.LocalCertificate,
                        ClientCertificateRequired = configuration.RequireClientCertificate,
                        CertificateRevocationCheckMode = revocation,
                        RemoteCertificateValidationCallback = ValidateRemoteCertificate
                    }, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    await ssl.AuthenticateAsClientAsync(new SslClientAuthenticationOptions
                    {
                        TargetHost = targetHost,
                        ClientCertificates = clientCertificate != null ? new X509CertificateCollection { clientCertificate } : null,
                        CertificateRevocationCheckMode = revocation,
                        RemoteCertificateValidationCallback = ValidateRemoteCertificate
                    }, cancellationToken).ConfigureAwait(false);
                }
                IsEncrypted = true;
                RemoteCertificate = ssl.RemoteCertificate;
            }

            // Close may run during the handshake, before stream is assigned, and could then not
            // dispose this stream, so it is disposed here.
            if (closed != 0)
            {
                networkStream.Dispose();
                throw new IOException($"{this}: closed while connecting");
            }
            stream = networkStream;
            received = new PagedMemoryStream(bufferManager);
            IsConnected = true;
            opened = true;
            Log.Debug($"{this}: connected to {RemoteEndPointAsString}, encrypted: {IsEncrypted}");
            // OnConnected runs before the receive loop starts, so a handler never gets data before
            // it is told of the connection.
            configuration.Protocol?.OnConnected(this);
            // Not awaited; the loop catches its own errors and always ends in Close.
            _ = ReceiveLoopAsync();
        }

        /// <summary>
        /// Dual-mode sockets report IPv4 peers as IPv4-mapped IPv6 addresses; they are shown as the
        /// IPv4 address they are.
        /// </summary>
        private static EndPoint Unmapped(EndPoint endPoint)
        {
            return endPoint is IPEndPoint ip && ip.Address.IsIPv4MappedToIPv6 ? new IPEndPoint(ip.Address.MapToIPv4(), ip.Port) : endPoint;
        }

        /// <summary>
        /// Remote certificate check: chains ending in a configured CA certificate are trusted; the
        /// configured callback, when set, has the last word, otherwise any policy error refuses the
        /// certificate. The accepted certificate's errors and chain status are kept on the link.
        /// </summary>
        private bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            X509Chain customChain = null;
            // Only chain errors are retried, and only when CA certificates are configured; name
            // mismatches and a missing certificate are left to the decision below.
            if (certificate != null && (errors & SslPolicyErrors.RemoteCertificateChainErrors) != 0 && configuration.CACertificates.Count > 0)
            {
                customChain = new X509Chain();
                customChain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                customChain.ChainPolicy.CustomTrustStore.AddRange(configuration.CACertificates);
                customChain.ChainPolicy.RevocationMode = configuration.CheckCertificateRevocation ? X509RevocationMode.Online : X509RevocationMode.NoCheck;
                if (chain != null)
                {
                    foreach (var element in chain.ChainElements)
                    {
                        // The intermediates the peer presented are offered so that the chain can
                        // reach a configured root.
                        customChain.ChainPolicy.ExtraStore.Add(element.Certificate);
                    }
                }
                if (customChain.Build(new X509Certificate2(certificate)))
                {
                    // Only the chain error is cleared; any other policy error still counts.
                    errors &= ~SslPolicyErrors.RemoteCertificateChainErrors;
                    // The callback and the stored status then see the chain built against the
                    // configured roots.
                    chain = customChain;
                }
            }

            try
            {
                var callback = configuration.UserCertificateValidationCallback;
                bool accepted;
                if (callback != null)
                {
                    accepted = callback(this, certificate, chain, errors);
                }
                else
                {
                    // a service that does not require client certificates accepts clients without one
                    accepted = errors == SslPolicyErrors.None
                        || (errors == SslPolicyErrors.RemoteCertificateNotAvailable && !configuration.RequireClientCertificate);
                }

                // The flags of every chain element are OR-ed into a single value.
                var status = X509ChainStatusFlags.NoError;
                if (chain != null)
                {
                    foreach (var chainStatus in chain.ChainStatus)
                    {
                        status |= chainStatus.Status;
                    }
                }
                // the application's callback decides: a certificate it approves counts as valid
                SslError = accepted && callback != null ? SslPolicyErrors.None : errors;
                RemoteCertificateStatus = accepted && callback != null ? X509ChainStatusFlags.NoError : status;
                if (!accepted)
                {
                    Log.Error($"{this}: remote certificate of {RemoteEndPointAsString} refused: {errors}, {status}");
                }
                return accepted;
            }
            finally
            {
                // The custom chain is disposed once the callback returns, so a callback must not
                // keep the chain it was given.
                customChain?.Dispose();
            }
        }

        private async Task ReceiveLoopAsync()
        {
            // A single buffer serves the connection for its whole life and is returned when the
            // loop ends.
            var buffer = bufferManager.Take();
            try
            {
                while (true)
                {
                    int count = await stream.ReadAsync(buffer.Array, buffer.Offset, buffer.Count).ConfigureAwait(false);
                    // A read of 0 bytes means the peer has closed its side.
                    if (count == 0)
                    {
                        break;
                    }
                    configuration.NetworkStats.AddReceived(count);
                    // Close disposes received under this same lock, so a batch is never torn down
                    // halfway; the handlers also run under this lock.
                    lock (SyncRoot)
                    {
                        if (closed != 0)
                        {
                            break;
                        }
                        // Processing leaves the position wherever the handlers stopped, so new
                        // data is appended at the end explicitly.
                        received.Position = received.Length;
                        received.Write(buffer.Array, buffer.Offset, count);
                        if (!ProcessReceived())
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reads failing after Close are expected because the stream was disposed, so they
                // are not logged.
                if (closed == 0)
                {
                    Log.Error($"{this}: receive error: {ex.Message}");
                }
            }
            finally
            {
                bufferManager.Return(buffer);
                // Peer close, read error and unknown data all end here in Close.
                Close();
            }
        }

        /// <summary>
        /// Lets the handlers consume the received data; a handler that returns true without moving
        /// the position waits for more data. Consumed bytes are dropped from the stream.
        /// </summary>
        private bool ProcessReceived()
        {
            // Unconsumed bytes always start at position 0, so each pass offers the handlers the
            // oldest pending data.
            received.Position = 0;
            while (received.Position < received.Length && closed == 0)
            {
                long before = received.Position;
                bool handled = CustomProtocol?.Process(this, received) == true;
                if (!handled)
                {
                    // A handler that declines may already have read ahead, so the configuration's
                    // handler gets the same bytes from the same start.
                    received.Position = before;
                    handled = configuration.Protocol?.Process(this, received) == true;
                }
                if (!handled)
                {
                    Log.Error($"{this}: unknown data received from {RemoteEndPointAsString}, closing");
                    return false;
                }
                // Returning true without consuming anything signals an incomplete message; without
                // this break the loop would never end.
                if (received.Position == before)
                {
                    break;
                }
            }

            // A handler may close the link; the buffered bytes are then not kept.
            if (closed != 0)
            {
                return false;
            }

            long consumed = received.Position;
            if (consumed > 0)
            {
                // Compacts the buffer: with Length 100 and Position 60, the 40 unread bytes are
                // moved to the start.
                int left = (int)(received.Length - consumed);
                byte[] rest = left > 0 ? new byte[left] : null;
                if (rest != null)
                {
                    received.ReadExactly(rest, 0, left);
                }
                received.SetLength(0);
                if (rest != null)
                {
                    received.Write(rest, 0, left);
                }
            }
            return true;
        }

        public void Send(byte[] buffer, int offset, int length)
        {
            Send(new ReadOnlySpan<byte>(buffer, offset, length));
        }

        public void Send(ReadOnlySpan<byte> buffer)
        {
            var target = GetStream();
            writeLock.Wait();
            // The counter is raised only after the lock is taken and is always lowered in finally,
            // even when the write fails.
            Interlocked.Add(ref pendingBytes, buffer.Length);
            try
            {
                target.Write(buffer);
                configuration.NetworkStats.AddSent(buffer.Length);
            }
            catch
            {
                // A failed write may leave a partial frame on the wire, so the connection is
                // closed and the caller gets the error.
                Close();
                throw;
            }
            finally
            {
                Interlocked.Add(ref pendingBytes, -buffer.Length);
                writeLock.Release();
            }
        }

        public void Send(Stream data, int count = 0)
        {
            if (count <= 0)
            {
                // A count of 0 or less means the rest of the stream from its current position,
                // which requires a stream with a known Length.
                count = (int)(data.Length - data.Position);
            }
            var target = GetStream();
            // The data are copied in chunks of at most 81920 bytes; the pool may hand out a larger
            // array, and the loop uses its full length.
            var buffer = ArrayPool<byte>.Shared.Rent(Math.Min(count, 81920));
            writeLock.Wait();
            Interlocked.Add(ref pendingBytes, count);
            try
            {
                for (int left = count; left > 0;)
                {
                    int n = data.Read(buffer, 0, Math.Min(left, buffer.Length));
                    if (n <= 0)
                    {
                        // A source shorter than count ends in this exception, and the connection
                        // is closed with part of the data already sent.
                        throw new EndOfStreamException();
                    }
                    target.Write(buffer, 0, n);
                    configuration.NetworkStats.AddSent(n);
                    left -= n;
                }
            }
            catch
            {
                Close();
                throw;
            }
            finally
            {
                Interlocked.Add(ref pendingBytes, -count);
                writeLock.Release();
                ArrayPool<byte>.Shared.Return(buffer);
            }
        }

        /// <summary>
        /// Sends the buffers in order and disposes them.
        /// </summary>
        public void Send(IEnumerable<IMemoryOwner<byte>> buffers)
        {
            foreach (var owner in buffers)
            {
                // Each owner is disposed even if its own send fails; the loop then stops at that
                // point.
                using (owner)
                {
                    Send(owner.Memory.Span);
                }
            }
        }

        /// <summary>
        /// The data are copied before this returns, so the caller may reuse its buffers at once.
        /// </summary>
        public ValueTask SendAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken)
        {
            // ToArray copies the data before any await, which is what lets callers reuse their
            // buffers.
            return new ValueTask(WriteAsync(buffer.ToArray(), cancellationToken));
        }

        public ValueTask SendAsync(IEnumerable<ReadOnlyMemory<byte>> buffers, CancellationToken cancellationToken)
        {
            // The pieces are joined so they go out in a single write under a single lock hold and
            // cannot be split by another sender.
            var copy = new MemoryStream();
            foreach (var buffer in buffers)
            {
                copy.Write(buffer.Span);
            }
            return new ValueTask(WriteAsync(copy.ToArray(), cancellationToken));
        }

        private async Task WriteAsync(byte[] data, CancellationToken cancellationToken)
        {
            var target = GetStream();
            // Counted before waiting for the lock, so PendingBytes also includes writes queued
            // behind others.
            Interlocked.Add(ref pendingBytes, data.Length);
            await writeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await target.WriteAsync(data, cancellationToken).ConfigureAwait(false);
                configuration.NetworkStats.AddSent(data.Length);
            }
            catch
            {
                Close();
                throw;
            }
            finally
            {
                Interlocked.Add(ref pendingBytes, -data.Length);
                writeLock.Release();
            }
        }

        private Stream GetStream()
        {
            // Read once, so the null check and the write use the same reference.
            var target = stream;
            if (target == null || closed != 0)
            {
                throw new IOException($"{this}: connection is not open");
            }
            return target;
        }

        public void Close()
        {
            // Only the first caller continues; later and concurrent calls return at once.
            if (Interlocked.Exchange(ref closed, 1) != 0)
            {
                return;
            }
            IsConnected = false;
            try
            {
                // Shutdown throws if the socket is already disconnected; that is ignored because
                // the handles are released in any case.
                socket?.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
                // the socket may already be gone
            }
            stream?.Dispose();
            // Needed when Close runs during the handshake, before the stream that owns the socket
            // has been stored.
            socket?.Dispose();

            if (opened)
            {
                Log.Debug($"{this}: closed");
                try
                {
                    CustomProtocol?.OnClosed(this);
                    configuration.Protocol?.OnClosed(this);
                }
                catch (Exception ex)
                {
                    Log.Error($"{this}: error notifying close: {ex}");
                }
            }

            // Waits for a running ProcessReceived on another thread before disposing its buffer.
            lock (SyncRoot)
            {
                received?.Dispose();
            }
        }

        public void Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }

        public override string ToString()
        {
            return $"Connection {Name} ({RemoteEndPointAsString})";
        }
    }
}
