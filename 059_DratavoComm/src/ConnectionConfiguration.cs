using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Dratavo.Comm
{
    /// <summary>
    /// Settings shared by the connections of a client or a service: TLS, certificates and the
    /// protocol handler that receives their data.
    /// </summary>
    public class ConnectionConfiguration
    {
        /// <summary>
        /// Protect connections with TLS.
        /// </summary>
        public bool Ssl { get; set; }

        /// <summary>
        /// Handler of the data received on every connection.
        /// </summary>
        public IProtocolHandler Protocol { get; set; }

        /// <summary>
        /// Certificate (with private key) presented to the remote side: the server certificate of a
        /// service, the client certificate of a client.
        /// </summary>
        public X509Certificate LocalCertificate { get; set; }

        /// <summary>
        /// A service asks every client for a certificate and refuses clients without one.
        /// </summary>
        public bool RequireClientCertificate { get; set; }

        public bool CheckCertificateRevocation { get; set; }

        /// <summary>
        /// Decides on the remote certificate; when set, its answer replaces the default rule (no
        /// policy errors).
        /// </summary>
        public RemoteCertificateCustomValidationCallback UserCertificateValidationCallback { get; set; }

        /// <summary>
        /// Extra trusted roots: a remote chain ending in one of them has no chain errors.
        /// </summary>
        public X509Certificate2Collection CACertificates { get; } = new X509Certificate2Collection();

        public NetworkStatistics NetworkStats { get; } = new NetworkStatistics();

        public void AddCACertificate(X509Certificate2 certificate)
        {
            lock (CACertificates)
            {
                if (CACertificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count == 0)
                {
                    CACertificates.Add(certificate);
                }
            }
        }
    }

    /// <summary>
    /// Byte counters of the connections sharing a configuration.
    /// </summary>
    public sealed class NetworkStatistics
    {
        private long bytesSent;
        private long bytesReceived;

        public bool Enabled { get; set; } = true;

        public long BytesSent => Interlocked.Read(ref bytesSent);

        public long BytesReceived => Interlocked.Read(ref bytesReceived);

        internal void AddSent(int count)
        {
            if (Enabled)
            {
                Interlocked.Add(ref bytesSent, count);
            }
        }

        internal void AddReceived(int count)
        {
            if (Enabled)
            {
                Interlocked.Add(ref bytesReceived, count);
            }
        }

        internal void Reset()
        {
            Interlocked.Exchange(ref bytesSent, 0);
            Interlocked.Exchange(ref bytesReceived, 0);
        }
    }
}
