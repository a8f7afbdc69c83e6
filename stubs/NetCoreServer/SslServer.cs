// Stands in for NetCoreServer.SslContext / SslServer / SslSession (package NetCoreServer, not served):
// the TCP server above with each connection wrapped in a server-side TLS stream.
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace NetCoreServer
{
    public class SslContext
    {
        public SslContext(SslProtocols protocols, X509Certificate2 certificate)
        {
            Protocols = protocols;
            Certificate = certificate;
        }

        public SslProtocols Protocols { get; }
        public X509Certificate2 Certificate { get; }
    }

    public class SslServer : TcpServer
    {
        public SslServer(SslContext context, IPAddress address, int port) : base(address, port) => Context = context;

        public SslContext Context { get; }

        protected override TcpSession CreateSession() => new SslSession(this);
    }

    public class SslSession : TcpSession
    {
        public SslSession(SslServer server) : base(server) { }

        protected override async Task<Stream> OpenStreamAsync(NetworkStream network, CancellationToken token)
        {
            var context = ((SslServer)Server).Context;
            var ssl = new SslStream(network, false);
            await ssl.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
            {
                ServerCertificate = context.Certificate,
                EnabledSslProtocols = context.Protocols,
            }, token).ConfigureAwait(false);
            return ssl;
        }

        /// <summary>
        /// Both hooks run after the handshake here; NetCoreServer calls OnConnected before the
        /// handshake starts.
        /// </summary>
        protected override void OnConnected() => OnHandshaked();

        protected virtual void OnHandshaked() { }
    }
}
