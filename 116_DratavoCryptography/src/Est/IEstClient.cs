/*
 * Declares an asynchronous EST client. One call fetches the CA certificates, and the other enrolls
 * a certificate for a key size, subject and key usage, optionally authenticated by a header or
 * existing certificate.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Cryptography.Est
{
    public interface IEstClient
    {
        Task<X509Certificate2Collection> GetCACertificates();
        Task<X509Certificate2> Enroll(int keySize, string subject, string altSubject, X509KeyUsageFlags keyUsageFlags, AuthenticationHeaderValue authenticationHeader = null, X509Certificate2 certificate = null, CancellationToken cancellationToken = default);
    }
}
