using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Cryptography.Tests
{
    /// <summary>
    /// A test CA and certificate helpers, made fresh with .NET's CertificateRequest.
    /// </summary>
    internal static class TestPki
    {
        public static X509Certificate2 CreateCa(string subject = "CN=Test CA")
        {
            var request = new CertificateRequest(subject, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // This marks the certificate as a CA with no path length constraint, and the extension
            // is critical.
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            // KeyCertSign lets it issue certificates. KeyEncipherment covers SCEP requests
            // enveloped to it, and DigitalSignature covers the CertRep it signs.
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, false));
            // The certificate is valid from one day back to thirty days ahead.
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        }

        public static byte[] CreateCsr(string subject, out RSA key)
        {
            // The key is handed out because the issued certificate carries only the public half.
            // Callers pair the two with CopyWithPrivateKey.
            key = RSA.Create(2048);
            return new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSigningRequest();
        }

        /// <summary>
        /// Issues a certificate for a PKCS#10 request, copying the request's extensions.
        /// </summary>
        public static X509Certificate2 Issue(X509Certificate2 ca, byte[] csr)
        {
            // Without UnsafeLoadCertificateExtensions the requested key usage and alternative
            // names would not be copied into the certificate, and the EST assertions on them would
            // fail.
            var request = CertificateRequest.LoadSigningRequest(csr, HashAlgorithmName.SHA256, CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions, RSASignaturePadding.Pkcs1);
            // Every certificate issued here has the same serial number, so tests tell certificates
            // apart by thumbprint.
            return request.Create(ca, DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(1), new byte[] { 1, 2, 3, 4 });
        }
    }

    /// <summary>
    /// Answers requests in place of the server, as the handler the code sends through.
    /// </summary>
    internal class ServerHandler : HttpClientHandler
    {
        private readonly Func<HttpRequestMessage, Task<HttpResponseMessage>> _server;

        public ServerHandler(Func<HttpRequestMessage, Task<HttpResponseMessage>> server)
        {
            _server = server;
        }

        public HttpRequestMessage LastRequest { get; private set; }

        /// <summary>
        /// Nothing goes over the network. LastRequest stays null until the first send and then
        /// holds only the most recent request.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            LastRequest = request;
            return _server(request);
        }

        public static HttpResponseMessage Reply(HttpStatusCode status, HttpContent content = null)
        {
            // Null content becomes an empty body, so callers can always read Content.
            return new HttpResponseMessage(status) { Content = content ?? new ByteArrayContent(Array.Empty<byte>()) };
        }
    }
}
