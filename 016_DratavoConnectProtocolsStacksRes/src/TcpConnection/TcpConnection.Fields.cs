using System;
using System.Reflection;
using System.Threading;

using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Stacks.Rest.TcpConnection
{
    using ILogWrapper = Common.Logging.ILogWrapper;

    public partial class TcpConnection
    {
        /// <summary>
        /// Keyed by the declaring type, so every partial of TcpConnection logs under one logger.
        /// </summary>
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Appended to every non-Base64 text payload by ConvertPayloadToByteArray. The check
        /// against it is ordinal, so only the exact CR LF pair counts, not a lone LF. Trailing
        /// whitespace is trimmed first, so the appended pair is always the only terminator.
        /// </summary>
        private const string TcpCommandTerminator = "\r\n";

        /// <summary>
        /// Default timeout for a direct/peer file transfer, used when
        /// <c>TcpConnectionSettings.TcpFileTransferTimeoutMs</c> is not positive. Defaults to 10 minutes.
        /// </summary>
        private const int DefaultFileTransferTimeoutMs = 600_000;

        /// <summary>
        /// Thread-safe pool to rent read buffers from.
        /// </summary>
        private static readonly System.Buffers.ArrayPool<byte> BufferPool = System.Buffers.ArrayPool<byte>.Shared;

        /// <summary>
        /// Limits number of simultaneous TCP connections the app can handle.
        /// </summary>
        private SemaphoreSlim _concurrencySemaphore;

        /// <summary>
        /// Limits TCP/TLS connection establishment bursts to avoid sudden surges toward printers.
        /// Does not limit steady-state message sends after a socket is established.
        /// </summary>
        private SemaphoreSlim _connectionHandshakeSemaphore;

        /// <summary>
        /// Maximum reconnect attempts after exception.
        /// </summary>
        private int MaxRetries { get; set; }

        /// <summary>
        /// Maximum wait for connection attempt before throwing an exception.
        /// </summary>
        private TimeSpan ConnectTimeout { get; set; }
        
        /// <summary>
        /// Maximum wait for command send attempt before throwing an exception.
        /// </summary>
        private TimeSpan SendTimeout { get; set; }

        /// <summary>
        /// How long to wait for a response on a TCP connection before giving up.
        /// </summary>
        private TimeSpan ResponseTimeout { get; set; }

        /// <summary>
        /// Maximum allowed size of received responses (prevents OOM if printer misbehaves).
        /// </summary>
        private int MaxResponseSizeBytes { get; set; }

        /// <summary>
        /// Timeout used for a direct/peer file transfer instead of <see cref="SendTimeout"/> and
        /// <see cref="ResponseTimeout"/>: it caps the send of the payload and the idle gap between
        /// reads of the response.
        /// </summary>
        private TimeSpan FileTransferTimeout { get; set; } = TimeSpan.FromMilliseconds(DefaultFileTransferTimeoutMs);

        /// <summary>
        /// Total amount of allowed concurrent TCP communications.
        /// </summary>
        private int MaxConcurrentConnections { get; set; }

        /// <summary>
        /// Total amount of allowed concurrent TCP/TLS connection handshakes.
        /// This throttles connection establishment/ramp-up only; established printer sockets can keep sending messages concurrently.
        /// </summary>
        private int MaxConcurrentHandshakes { get; set; }
    }
}
