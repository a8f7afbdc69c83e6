// Stand-in for Dratavo.Comm.ConnectionBase (the common base of Comm connections), declared nowhere in 059.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Comm
{
    /// <summary>
    /// State shared by every connection kind; the transport sends and closes.
    /// </summary>
    public abstract class ConnectionBase : IConnection
    {
        public object UserContext { get; set; }
        public string Name { get; set; }
        public abstract ConnectionType ConnectionType { get; }
        public bool IsConnected { get; protected set; }
        public bool IsEncrypted { get; protected set; }
        public int PendingBytes => 0;
        public EndPoint LocalEndPoint { get; protected set; }
        public EndPoint RemoteEndPoint { get; protected set; }
        public string RemoteEndPointAsString => RemoteEndPoint?.ToString();
        public SslPolicyErrors SslError => SslPolicyErrors.None;
        public object SyncRoot { get; } = new object();
        public IProtocolHandler CustomProtocol { get; set; }
        public X509Certificate RemoteCertificate => null;
        public X509ChainStatusFlags RemoteCertificateStatus => X509ChainStatusFlags.NoError;

        public abstract ValueTask SendAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken);

        public abstract void Close();

        public void Send(byte[] buffer, int offset, int length) => Send(new ReadOnlySpan<byte>(buffer, offset, length));

        public void Send(ReadOnlySpan<byte> buffer) => SendAsync(buffer.ToArray(), CancellationToken.None).AsTask().GetAwaiter().GetResult();

        public void Send(Stream stream, int count = 0)
        {
            using var copy = new MemoryStream();
            if (count > 0)
            {
                var data = new byte[count];
                stream.ReadExactly(data, 0, count);
                copy.Write(data, 0, count);
            }
            else
            {
                stream.CopyTo(copy);
            }
            Send(copy.GetBuffer(), 0, (int)copy.Length);
        }

        public void Send(IEnumerable<IMemoryOwner<byte>> buffers)
        {
            foreach (var buffer in buffers)
            {
                using (buffer)
                {
                    Send(buffer.Memory.Span);
                }
            }
        }

        public async ValueTask SendAsync(IEnumerable<ReadOnlyMemory<byte>> buffers, CancellationToken cancellationToken)
        {
            foreach (var buffer in buffers)
            {
                await SendAsync(buffer, cancellationToken).ConfigureAwait(false);
            }
        }

        public void Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }

        public override string ToString() => $"{GetType().Name}[{RemoteEndPointAsString}]";
    }
}
