using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using System.Buffers;

namespace Dratavo.Comm
{
    /// <summary>
    /// Connection, represents a connection either to a device or a server
    /// </summary>
    public interface IConnection : IDisposable
    {
        /// <summary>
        /// Client or server user context
        /// </summary>
        object UserContext { get; set; }

        /// <summary>
        /// Connection name
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Connection type
        /// </summary>
        ConnectionType ConnectionType { get; }

        /// <summary>
        /// True while the link to the remote side is established.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// True when traffic on this connection is protected by TLS. SslError, RemoteCertificate
        /// and RemoteCertificateStatus describe that session.
        /// </summary>
        bool IsEncrypted { get; }

        /// <summary>
        /// Number of bytes accepted for sending that have not yet been written out.
        /// </summary>
        int PendingBytes { get; }

        /// <summary>
        /// Local address and port of this connection.
        /// </summary>
        EndPoint LocalEndPoint { get; }

        /// <summary>
        /// Remote end point
        /// </summary>
        EndPoint RemoteEndPoint { get; }

        /// <summary>
        /// Remote end point as string <see cref="System.Net.EndPoint.ToString()"/>
        /// </summary>
        string RemoteEndPointAsString { get; }

        /// <summary>
        /// Ssl policy errors
        /// </summary>
        SslPolicyErrors SslError { get; }

        /// <summary>
        /// Sync root
        /// </summary>
        object SyncRoot { get; }

        /// <summary>
        /// Protocol
        /// </summary>
        IProtocolHandler CustomProtocol { get; set; }

        /// <summary>
        /// Remote certificate
        /// </summary>
        X509Certificate RemoteCertificate { get; }

        /// <summary>
        /// Remote certificate status
        /// </summary>
        X509ChainStatusFlags RemoteCertificateStatus { get; }

        /// <summary>
        /// Send data
        /// </summary>
        /// <param name="buffer">data to send</param>
        /// <param name="offset">starting point in buffer</param>
        /// <param name="length">length of buffer to send</param>
        void Send(byte[] buffer, int offset, int length);

        /// <summary>
        /// Send from stream.
        /// </summary>
        /// <param name="stream">The stream containing the data to send.</param>
        /// <param name="count">Optional amount of bytes to send from the stream.
        /// Zero reads the number of bytes as indicated by <see cref="Stream.Length"/></param>
        void Send(Stream stream, int count = 0);

        /// <summary>
        /// Send span of data
        /// </summary>
        /// <param name="buffer">The buffer containing the data to be sent</param>
        void Send(ReadOnlySpan<byte> buffer);

        /// <summary>
        /// Send a list of buffers.
        /// </summary>
        /// <remarks>
        /// The <see cref="IBufferManager"/> is used to reduce the number of copies. If the
        /// set buffer size is smaller than the buffers in the list, the data is copied
        /// into larger buffers.
        /// </remarks>
        /// <param name="buffers">The list of buffers to send (to the DRATAVO endpoint)</param>
        void Send(IEnumerable<IMemoryOwner<byte>> buffers);

        /// <summary>
        /// Asynchronously sends the memory region to the connection.
        /// </summary>
        /// <param name="buffer">The region to be sent.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>A task that will complete when the data are sent.</returns>
        ValueTask SendAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken);

        /// <summary>
        /// Asynchronously sends a list of memory region to the connection.
        /// </summary>
        /// <param name="buffers">The list of buffers to be sent.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>A task that will complete when the data are sent.</returns>
        ValueTask SendAsync(IEnumerable<ReadOnlyMemory<byte>> buffers, CancellationToken cancellationToken);

        /// <summary>
        /// Close connection
        /// </summary>
        void Close();
    }
}
