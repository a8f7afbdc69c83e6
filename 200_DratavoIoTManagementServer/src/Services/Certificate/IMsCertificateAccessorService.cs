/*
 * Fetches X509 certificates asynchronously for CA, token, websocket and cluster use. The websocket
 * and cluster fetches need a root thumbprint and component id and default to the default key set;
 * the cluster fetch returns a pair.
 */
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.ManagementServer.Services.Certificate
{
    public interface IMsCertificateAccessorService
    {
        Task<X509Certificate2> FetchCaCertificate();

        public Task<X509Certificate2> FetchFsApiTokenCertificate();

        Task<X509Certificate2> FetchWebsocketCertificate(
            string rootThumbprint, 
            string componentId,
            X509KeyStorageFlags flags = X509KeyStorageFlags.DefaultKeySet);
        Task<(X509Certificate2, X509Certificate2)> FetchClusterCertificates(
            string rootThumbprint,
            string componentId,
            X509KeyStorageFlags flags = X509KeyStorageFlags.DefaultKeySet);
        Task<X509Certificate2> FetchMsApiTokenSignCertificateAsync();
    }
}
