/*
 * Builds cluster TCP endpoints by passing the address, port, certificate and remote-certificate
 * validation callback unchanged into a new ClusterTcpServer or ClusterTcpClient.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.ManagementServer.Services.ClusterOrchestration;

public class ClusterTcpCommunicationFabric : IClusterTcpCommunicationFabric
{
    public IClusterTcpServer BuildServer(string ip, int port, X509Certificate2 certificate, RemoteCertificateValidationCallback certval) => new ClusterTcpServer(ip, port, certificate, certval);
    /// <summary>
    /// Each call creates a fresh client; only clients also receive componentId.
    /// </summary>
    public IClusterTcpClient BuildClient(string ip, int port, X509Certificate2 certificate, string componentId, RemoteCertificateValidationCallback certval) => new ClusterTcpClient(ip, port, certificate, componentId, certval);
}
