using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Cryptography.Est.Exceptions;

namespace Dratavo.Cryptography.Est
{
    /// <summary>
    /// Implements the EST protocol - This client implementation makes use of HTTPS for transit layer encryption and supports both
    /// client certificate and username/password authentication methods.
    /// </summary>
    internal class EstClient : IEstClient
    {
        private const int MinKeySize = 2048;
        private const string DefaultEstAlias = "est";

        private readonly Uri _serviceUri;
        private readonly string _basePath;
        private HttpClientHandler _httpClientHandler;
        private HttpClient _httpClient;

        private const string ConnectionFailureExMessage = "Failed to reach out or establish secure connection with EST server: {0}";
        private const string ResponseExceptionMessage = "The EST server failed to process the request, Status Code: {0}, Reason: {1}";

        /// <summary>
        /// Initializes a new instance of the <see cref="EstClient"/> class.
        /// </summary>
        /// <param name="serviceUri">
        /// The uri to the EST server (It's HTTPS based).
        /// </param>
        /// <param name="alias">
        /// The EST Alias.
        /// </param>
        /// <param name="timeout">
        /// The http request connection timeout value in seconds.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Exception thrown when the serviceUri parameter is null.
        /// 
        /// <see cref="ArgumentException"/>
        /// Exception thrown when the serviceUri parameter has a protocol scheme different than HTTPS. 
        /// </exception>
        public EstClient(Uri serviceUri, string alias, int timeout, HttpClientHandler httpClientHandler = null)
        {
            if (serviceUri == null)
            {
                throw new ArgumentNullException("serviceUri");
            }

            if (serviceUri.Scheme != Uri.UriSchemeHttps)
            {
                throw new ArgumentException("Service URL must use HTTPS protocol", "serviceUri");
            }

            _serviceUri = serviceUri;
            _httpClientHandler = httpClientHandler ?? new HttpClientHandler();
            _httpClient = new HttpClient(_httpClientHandler)
            {
                Timeout = TimeSpan.FromSeconds(timeout)
            };
            // A null, blank or "est" alias maps to the default "/.well-known/est" path. Any other
            // alias becomes a further path segment.
            _basePath = string.IsNullOrWhiteSpace(alias) || alias.Equals(DefaultEstAlias) ? "/.well-known/est" : "/.well-known/est/" + alias;
        }

        /// <summary>
        /// Gets the CA certificates the EST server publishes at its "/cacerts" path.
        /// </summary>
        public async Task<X509Certificate2Collection> GetCACertificates()
        {
            var requestUriBuilder = new UriBuilder(Uri.UriSchemeHttps, _serviceUri.Host, _serviceUri.Port, _basePath + "/cacerts");
            string content;
            try
            {
                var response = await _httpClient.GetAsync(requestUriBuilder.Uri).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new EstResponseException(string.Format(ResponseExceptionMessage, response.StatusCode, response.ReasonPhrase));
                }
                content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                throw new EstServerConnectionFailedException(string.Format(ConnectionFailureExMessage, requestUriBuilder.Uri), ex.InnerException);
            }

            var certificates = new X509Certificate2Collection();
            certificates.Import(CertificateRequestsExtensions.FromPkcs7(content));
            return certificates;
        }

        /// <summary>
        /// Call to enroll a certificate with the EST server.
        /// </summary>
        /// <param name="keySize">The key size of the certificate.</param>
        /// <param name="subject">The subject name of the certificate.</param>
        /// <param name="altSubject">The subject alt names fo the certificate (comma separated)</param>
        /// <param name="keyUsageFlags">KeyUsage for the certificate</param>
        /// <param name="authenticationHeader">The Authentication header which carries the client's credentials.</param>
        /// <param name="certificate">Client's certificate.</param>
        /// <param name="cancellationToken">Cancellation token to cancel the operation.</param>
        /// <returns>The signed certificate.</returns>
        public async Task<X509Certificate2> Enroll(int keySize, string subject, string altSubject, X509KeyUsageFlags keyUsageFlags, AuthenticationHeaderValue authenticationHeader = null, X509Certificate2 certificate = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Checks subject, key size (at least 2048) and that one credential is present, all
            // before any key generation or network call.
            if (string.IsNullOrWhiteSpace(subject))
            {
                throw new ArgumentException(nameof(subject));
            }

            if (keySize < MinKeySize)
            {
                throw new ArgumentOutOfRangeException(nameof(keySize), $"Key size must not be less than {MinKeySize}");
            }

            if (certificate == null && authenticationHeader == null)
            {
                throw new ArgumentException("Either Client Certificate or Username/Password authentication is required.");
            }

            // Only the host and port of the configured URI are kept. Its path and query are
            // replaced by the EST base path plus "/simpleenroll".
            var requestUriBuilder = new UriBuilder(Uri.UriSchemeHttps, _serviceUri.Host, _serviceUri.Port, _basePath + "/simpleenroll");
            var key = RSA.Create(keySize);
            var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // The KeyUsage extension is added as non-critical.
            request.CertificateExtensions.Add(new X509KeyUsageExtension(keyUsageFlags, false));
            // A null builder means no alternative names, and then the SAN extension is left out.
            var subjectNameBuilder = AlternativeSubjectNameFactory.ConfigureSubjectAlternativeNamesBuilder(altSubject);
            if (subjectNameBuilder != null)
            {
                request.CertificateExtensions.Add(subjectNameBuilder.Build(false));
            }
            byte[] csrBytes = request.CreateSigningRequest();
            var req = new HttpRequestMessage()
            {
                Content = new StringContent(Convert.ToBase64String(csrBytes), System.Text.Encoding.UTF8, "application/pkcs10-mime"),
                Method = HttpMethod.Post,
                RequestUri = requestUriBuilder.Uri
            };

            if (authenticationHeader != null)
            {
                req.Headers.Authorization = authenticationHeader;
            }

            // The handler is shared, so certificates from an earlier call are cleared first. This
            // mutation is not synchronized, so concurrent Enroll calls on one client can race.
            _httpClientHandler.ClientCertificates.Clear();

            if (certificate != null)
            {
                _httpClientHandler.ClientCertificates.Add(certificate);
            }

            string content;
            try
            {
               // Only HttpRequestException is translated below, so cancellation and timeouts
               // propagate unchanged.
               var response = await _httpClient.SendAsync(req, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new EstResponseException(string.Format(ResponseExceptionMessage,
                        response.StatusCode,
                        response.ReasonPhrase));
                }
                content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                // The inner exception passed on is ex.InnerException, not ex itself, so the
                // wrapper loses the outer HttpRequestException.
                throw new EstServerConnectionFailedException(string.Format(ConnectionFailureExMessage, requestUriBuilder.Uri), ex.InnerException);
            }

            //Convert the response from PKCS#7 and clean any noise before converting the result to a workable certificate.
            return ExtractCertificate(content, key);
        }

        /// <summary>
        /// The first certificate in the PKCS#7 reply is taken as the issued one and paired with the
        /// key from the request.
        /// </summary>
        private X509Certificate2 ExtractCertificate(string response, RSA privateKey)
        {
            var certificates = new X509Certificate2Collection();
            certificates.Import(CertificateRequestsExtensions.FromPkcs7(response));
            if (certificates.Count <= 0 || certificates[0] == null)
            {
                throw new EstResponseException("Received an empty response.");
            }
            certificates[0] = certificates[0].CopyWithPrivateKey(privateKey);

            return certificates[0];
        }
    }
}
