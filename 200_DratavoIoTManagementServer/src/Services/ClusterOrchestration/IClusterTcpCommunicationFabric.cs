/*
 * Declares a factory for the cluster TCP server and client endpoints, each bound to an IP, port
 * and X509 certificate, with the peer certificate checked by the given callback.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.ManagementServer.Services.ClusterOrchestration
{
    /// <summary>
    /// Acts as a Common Communication Factory (CCF) for CCP
    /// </summary>
    public interface IClusterTcpCommunicationFabric
    {
        public IClusterTcpServer BuildServer(string ip, int port, X509Certificate2 certificate, RemoteCertificateValidationCallback certVal);
        public IClusterTcpClient BuildClient(string ip, int port, X509Certificate2 certificate, string componentId, RemoteCertificateValidationCallback certVal);
    }
}
