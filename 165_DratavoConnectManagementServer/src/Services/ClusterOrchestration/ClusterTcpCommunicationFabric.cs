/*
 * Factory that creates the concrete TCP server and client for cluster orchestration, passing every
 * argument through unchanged so callers depend only on the interfaces.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
    public class ClusterTcpCommunicationFabric : IClusterTcpCommunicationFabric
    {
        public IClusterTcpServer BuildServer(string ip, int port, X509Certificate2 certificate, RemoteCertificateValidationCallback certval)
        {
            return new ClusterTcpServer(ip, port, certificate, certval);
        }

        public IClusterTcpClient BuildClient(string ip, int port, X509Certificate2 certificate, string componentId, RemoteCertificateValidationCallback certval)
        {
            return new ClusterTcpClient(ip, port, certificate, componentId, certval);
        }
    }
}
