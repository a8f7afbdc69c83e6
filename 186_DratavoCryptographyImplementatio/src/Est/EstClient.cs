/*
 * Talks to an EST server over HTTPS, fetching the CA certificates from cacerts and enrolling a new
 * certificate through simpleenroll. The constructor fixes the server and an alias-based path, and
 * each call builds its own request URI and its own HttpClient from them. A non-success status
 * becomes EstResponseException, and HttpRequestException becomes
 * EstServerConnectionFailedException. Enroll generates an RSA key, posts a PKCS#10 request built
 * from it, and pairs the first returned certificate with that key. The explicit interface members
 * forward to the public overloads and pass no handler.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Cryptography.CertEnrol;
using Dratavo.Cryptography.Est;
using Dratavo.Cryptography.Est.Exceptions;

namespace Dratavo.Cryptography.Implementation.Est
{
    /// <summary>
    /// Client implementation of Enrollment over Secure Transport (EST) protocol. This can only be used for simple
    /// enrollments and requires a server that has a cacerts endpoint defined at
    /// https://server/.well-known/est/cacerts.  Required endpoint format: https://server/.well-known/est/{alias}/cacerts
    /// </summary>
    internal class EstClient : IEstClient
    {
        /// <summary>
        /// Enroll rejects any smaller RSA key size, so a request for 1024 bits throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private const int MinKeySize = 2048;
        /// <summary>
        /// This value is in seconds and is applied as HttpClient.Timeout to both requests.
        /// </summary>
        private const int Timeout = 120;
        /// <summary>
        /// An alias equal to this value maps to the unaliased base path, the same as a null or
        /// whitespace alias.
        /// </summary>
        private const string DefaultEstAlias = "est";
        private const string ConnectionFailureExMessage = "Failed to reach out or establish secure connection with EST server: {0}";
        private const string ResponseExceptionMessage = "The EST server failed to process the request, Status Code: {0}, Reason: {1}";

        private readonly Uri _serviceUri;
        private readonly string _basePath;

        /// <summary>
        /// Initializes an instance of <see cref="EstClient"/> instance.
        /// </summary>
        /// <param name="serviceUri">URI of the EST server.</param>
        /// <param name="alias">EST distinguishing alias.</param>
        /// <exception cref="ArgumentNullException">Thrown <paramref name="serviceUri"/> is null.</exception>
        /// <exception cref="ArgumentException">Thrown if <paramref name="serviceUri"/> does not use https.</exception>
        public EstClient(Uri serviceUri, string alias)
        {
            if (serviceUri == null)
            {
                throw new ArgumentNullException(nameof(serviceUri));
            }
            if (serviceUri.Scheme != Uri.UriSchemeHttps)
            {
                throw new ArgumentException("Service URL must use HTTPS protocol", nameof(serviceUri));
            }

            _serviceUri = serviceUri;
            // Example: an alias of null, "", " " or "est" gives "/.well-known/est", and "ra1"
            // gives "/.well-known/est/ra1". Equals is case-sensitive, so "EST" takes the aliased
            // form.
            _basePath = string.IsNullOrWhiteSpace(alias) || alias.Equals(DefaultEstAlias) ?
                "/.well-known/est" : $"/.well-known/est/{alias}";
        }

        /// <inheritdoc />
        public async Task<X509Certificate2Collection> GetCACertificates(HttpMessageHandler httpMessageHandler = null)
        {
            var requestUriBuilder = new UriBuilder(Uri.UriSchemeHttps, _serviceUri.Host,
                _serviceUri.Port, _basePath + "/cacerts");
            string content;
            try
            {
                // The HttpClient disposes its handler when disposed, so a supplied handler cannot
                // be reused after this call.
                var httpHandler = httpMessageHandler ?? new HttpClientHandler();
                using (var client = new HttpClient(httpHandler) { Timeout = TimeSpan.FromSeconds(Timeout) })
                {
                    var response = await client.GetAsync(requestUriBuilder.Uri).ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        // This exception is not an HttpRequestException, so it passes the catch
                        // below and reaches the caller unchanged.
                        throw new EstResponseException(string.Format(ResponseExceptionMessage,
                            response.StatusCode, response.ReasonPhrase));
                    }
                    content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            catch (HttpRequestException httpRequestEx)
            {
                // The new exception's message names the URI that failed, and it keeps only the
                // inner exception as its cause.
                throw new EstServerConnectionFailedException(string.Format(ConnectionFailureExMessage, requestUriBuilder.Uri),
                    httpRequestEx.InnerException);
            }

            var cacerts = new X509Certificate2Collection();
            // The response body goes through FromPkcs7 before it is imported.
            cacerts.Import(content.FromPkcs7());

            return cacerts;
        }

        /// <inheritdoc />
        public async Task<X509Certificate2> Enroll(int keySize, string subject,
            string altSubject, X509KeyUsageFlags keyUsageFlags,
            AuthenticationHeaderValue authenticationHeader = null,
            X509Certificate2 certificate = null, CancellationToken cancellationToken = default,
            HttpMessageHandler httpMessageHandler = null)
        {
            if (string.IsNullOrWhiteSpace(subject))
            {
                throw new ArgumentException(nameof(subject));
            }
            if (keySize < MinKeySize)
            {
                throw new ArgumentOutOfRangeException(nameof(keySize),
                    $"Key size must not be less than {MinKeySize}");
            }

            // At least one authentication method is required, and both may be supplied.
            if (certificate == null && authenticationHeader == null)
            {
                throw new ArgumentException("Either Client Certificate or Username/Password authentication is required.");
            }

            var requestUriBuilder = new UriBuilder(Uri.UriSchemeHttps, _serviceUri.Host,
                _serviceUri.Port, _basePath + "/simpleenroll");

            // Each call passes a new GUID as the second argument, so every enrollment gets a
            // distinct name.
            var rsa = (RSACryptoServiceProvider)AsymmetricAlgorithmFactory.CreateRSAServiceProvider(keySize,
                Guid.NewGuid().ToString());
            var privateKey = PrivateKeyFactory.Create(rsa);

            byte[] pkcs10Request =
                Pksc10RequestFactory.Create(subject, privateKey, keyUsageFlags,
                    altSubject);

            var request = new HttpRequestMessage()
            {
                Content = new StringContent(Convert.ToBase64String(pkcs10Request), Encoding.UTF8, "application/pkcs10-mime"),
                Method = HttpMethod.Post,
                RequestUri = requestUriBuilder.Uri
            };

            if (authenticationHeader != null)
            {
                // The caller's header is sent as given, so its scheme and credentials are not
                // checked here.
                request.Headers.Authorization = authenticationHeader;
            }

            var handler = httpMessageHandler ?? new HttpClientHandler();
            // Client certificates can only be attached when the handler is an HttpClientHandler.
            // With any other handler the certificate argument is ignored. Clearing first removes
            // certificates left from an earlier use of the same handler.
            if (handler is HttpClientHandler realHandler)
            {
                realHandler.ClientCertificates.Clear();
                if (certificate != null)
                {
                    realHandler.ClientCertificates.Add(certificate);
                }
            }

            string content;
            try
            {
                using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(Timeout) })
                {
                    // ResponseContentRead buffers the whole body before returning, and the token
                    // can cancel the send.
                    var response = await client.SendAsync(request,
                        HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new EstResponseException(string.Format(ResponseExceptionMessage,
                            response.StatusCode, response.ReasonPhrase));
                    }
                    content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            catch (HttpRequestException httpRequestEx)
            {
                throw new EstServerConnectionFailedException(string.Format(ConnectionFailureExMessage, requestUriBuilder.Uri),
                    httpRequestEx.InnerException);
            }

            // The key generated above is the one paired with the issued certificate.
            return ExtractCertificate(content, rsa);
        }

        /// <summary>
        /// The interface call supplies no handler, so a default HttpClientHandler is created.
        /// </summary>
        Task<X509Certificate2Collection> IEstClient.GetCACertificates() => GetCACertificates();

        Task<X509Certificate2> IEstClient.Enroll(int keySize, string subject, string altSubject, X509KeyUsageFlags keyUsageFlags,
            AuthenticationHeaderValue authenticationHeader, X509Certificate2 certificate, CancellationToken cancellationToken) =>
            Enroll(keySize, subject, altSubject, keyUsageFlags, authenticationHeader, certificate, cancellationToken);

        private X509Certificate2 ExtractCertificate(string response, RSACryptoServiceProvider privateKey)
        {
            var certCollection = new X509Certificate2Collection();
            certCollection.Import(response.FromPkcs7());
            // An empty collection or a null first entry is treated as an empty response.
            if (certCollection.Count <= 0 || certCollection[0] == null)
            {
                throw new EstResponseException("Received an empty response.");
            }

            // Only the first certificate is kept and returned; it is replaced by the copy that
            // CopyWithExportedPrivateKey makes with the generated key. Any further certificates
            // are discarded.
            certCollection[0] =
                certCollection[0].CopyWithExportedPrivateKey(privateKey);
            return certCollection[0];
        }
    }
}
