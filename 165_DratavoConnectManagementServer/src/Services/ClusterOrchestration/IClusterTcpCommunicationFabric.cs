/*
 * Declares a factory that builds cluster TCP servers and clients for an ip and port, each with a
 * certificate and a remote certificate validation callback.
 */
using CommCommon;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
	public interface IClusterTcpCommunicationFabric
	{
		IClusterTcpServer BuildServer(string ip, int port, X509Certificate2 certificate, RemoteCertificateValidationCallback certVal);

		/// <summary>
		/// Clients also carry the component id, which servers do not need.
		/// </summary>
		IClusterTcpClient BuildClient(string ip, int port, X509Certificate2 certificate, string componentId, RemoteCertificateValidationCallback certVal);
	}
}
