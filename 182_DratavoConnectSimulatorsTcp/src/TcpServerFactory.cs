/*
 * Builds the TCP server for one device, choosing TLS or plain from a flag.
 */
using NetCoreServer;
using Dratavo.Connect.Simulators.Tcp.TcpServer;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.Simulators.Tcp
{
    public static class TcpServerFactory
    {
        #pragma warning disable SYSLIB0057
        public static ITcpServer Create(bool useTls, X509Certificate2 serverCertificate, CreateTcpServerDto dto)
        {
            // The TLS server accepts only TLS 1.2 and 1.3 and presents the given certificate. The
            // plain server ignores the certificate entirely.
            return useTls ? new DeviceSslTcpServer(new SslContext(SslProtocols.Tls12 | SslProtocols.Tls13, serverCertificate), dto)
                          : new DevicePlainTcpServer(dto);
        }
        #pragma warning restore SYSLIB0057
    }
}
