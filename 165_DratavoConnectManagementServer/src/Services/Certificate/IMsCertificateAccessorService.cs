/*
 * Declares asynchronous lookups that each yield X509 certificates for the management server: a CA
 * certificate, token-related certificates, a websocket certificate and a server/client pair for
 * cluster traffic.
 */
using System.Net.Cache;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using static System.Net.Mime.MediaTypeNames;

namespace Dratavo.Connect.ManagementServer.Services.Certificate
{
	public interface IMsCertificateAccessorService
	{
		public Task<X509Certificate2> FetchCaCertificate();

		public Task<X509Certificate2> FetchFsApiTokenCertificate();
		/// <summary>
		/// Both this lookup and the cluster lookup take a root thumbprint and a component id. The
		/// flags default to DefaultKeySet and govern how any private key is stored when the
		/// certificate is loaded.
		/// </summary>
		public Task<X509Certificate2> FetchWebsocketCertificate(
			string rootThumbprint,
			string componentId,
			X509KeyStorageFlags flags = X509KeyStorageFlags.DefaultKeySet);

		/// <summary>
		/// Either element of the returned tuple is nullable, so callers must check the server and
		/// client certificates separately.
		/// </summary>
		public Task<(X509Certificate2? ServerCertificate, X509Certificate2? ClientCertificate)> FetchClusterCertificates(string rootThumbprint, string componentId, X509KeyStorageFlags flags = X509KeyStorageFlags.DefaultKeySet);

		public Task<X509Certificate2> FetchMsApiTokenSignCertificateAsync();
	}
}
