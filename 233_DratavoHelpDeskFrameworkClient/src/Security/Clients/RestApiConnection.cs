namespace Dratavo.HelpDesk.Framework.Security.Clients
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Net.Http.Headers;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks;
    using log4net;
    using Dratavo.HelpDesk.Framework.Security.Models;

    /// <summary>
    /// Connection to a REST API over HttpClient.
    /// </summary>
    public class RestApiConnection : IRestApiConnection
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RestApiConnection));

        /// <summary>
        /// Same as passing false: the process's Windows credentials never go with the requests.
        /// </summary>
        public RestApiConnection(IRestApiConfig restApiConfig)
            : this(restApiConfig, false)
        {
        }

        /// <param name="useDefaultCredentials">Whether requests also carry the process's Windows credentials.</param>
        public RestApiConnection(IRestApiConfig restApiConfig, bool useDefaultCredentials)
        {
            // Both checks run before any handler is built, so a missing base URI fails at
            // construction instead of at the first request.
            if (restApiConfig == null)
            {
                throw new ArgumentNullException(nameof(restApiConfig));
            }

            if (string.IsNullOrWhiteSpace(restApiConfig.BaseUri))
            {
                throw new ArgumentException("The REST API " + restApiConfig.Name + " has no base URI.", nameof(restApiConfig));
            }

            RestApiConfig = restApiConfig;

            var handler = new HttpClientHandler { UseDefaultCredentials = useDefaultCredentials };
            if (restApiConfig.IsUntrustedCertificate)
            {
                handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => true;
            }

            // A null result means requests go without a client certificate.
            var clientCertificate = FindClientCertificate(restApiConfig);
            if (clientCertificate != null)
            {
                handler.ClientCertificates.Add(clientCertificate);
            }

            // The configured port replaces the one of the base URI; the trailing slash keeps the base path for the end points.
            var baseUri = new UriBuilder(restApiConfig.BaseUri);
            if (restApiConfig.PortNumber > 0)
            {
                baseUri.Port = restApiConfig.PortNumber;
            }

            if (!baseUri.Path.EndsWith("/", StringComparison.Ordinal))
            {
                baseUri.Path += "/";
            }

            ApiClient = new ApiClient(new HttpClient(handler) { BaseAddress = baseUri.Uri });
        }

        public IRestApiConfig RestApiConfig { get; private set; }

        public ApiClient ApiClient { get; private set; }

        /// <summary>
        /// Read again for every request, so a change reaches all requests sent after it.
        /// </summary>
        public IDictionary<string, IEnumerable<string>> DefaultHeadersDictionary { get; } = new Dictionary<string, IEnumerable<string>>();

        /// <summary>
        /// A null or empty token clears the Authorization header. The header sits on the shared
        /// HttpClient, so it applies to every later request of this connection.
        /// </summary>
        public void ApplyToken(string token, string scheme = "Bearer")
        {
            ApiClient.HttpClient.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue(scheme, token);
        }

        /// <summary>
        /// The end point's path, its placeholders filled from args, under the base URI, with the non-null parameters as
        /// query string (booleans in lower case).
        /// </summary>
        public Uri BuildRequestUri(string endPointName, IDictionary<string, object> parms = null, params string[] args)
        {
            // Names match ignoring case, and the first match in configuration order wins. A null
            // end point list acts as empty.
            var endPoint = (RestApiConfig.ApiEndPoints ?? Enumerable.Empty<IEndPointConfig>())
                .FirstOrDefault(candidate => string.Equals(candidate.Name, endPointName, StringComparison.OrdinalIgnoreCase));
            if (endPoint == null)
            {
                throw new ArgumentException("The REST API " + RestApiConfig.Name + " has no end point " + endPointName + ".", nameof(endPointName));
            }

            var path = endPoint.Path ?? string.Empty;
            // Args fill {0}, {1}… unescaped, so callers escape them. A path naming {1} with only
            // one arg throws FormatException.
            if (args != null && args.Length > 0)
            {
                path = string.Format(CultureInfo.InvariantCulture, path, args);
            }

            // Null values are dropped, and keys and values go in unescaped. For example, {top: 10,
            // all: true, q: null} gives top=10&all=true.
            var query = (parms ?? new Dictionary<string, object>())
                .Where(parm => parm.Value != null)
                .Select(parm => parm.Key + "=" + (parm.Value is bool ? parm.Value.ToString().ToLowerInvariant() : Convert.ToString(parm.Value, CultureInfo.InvariantCulture)))
                .ToList();
            if (query.Count > 0)
            {
                // Extends a query the end point path already has: "api/x?a=1" plus top=10 gives
                // "api/x?a=1&top=10".
                path += (path.Contains("?") ? "&" : "?") + string.Join("&", query);
            }

            // A relative path keeps the base path. A path starting with "/" would replace it.
            return new Uri(ApiClient.HttpClient.BaseAddress, path);
        }

        public Task<HttpResponseMessage> HttpGetAsync(string endPointName, IDictionary<string, object> parms = null, params string[] args)
        {
            return SendAsync(HttpMethod.Get, endPointName, null, parms, args);
        }

        public Task<HttpResponseMessage> HttpDeleteAsync(string endPointName, IDictionary<string, object> parms = null, params string[] args)
        {
            return SendAsync(HttpMethod.Delete, endPointName, null, parms, args);
        }

        public Task<HttpResponseMessage> HttpPostAsync(string endPointName, HttpContent content = null, IDictionary<string, object> parms = null, params string[] args)
        {
            return SendAsync(HttpMethod.Post, endPointName, content, parms, args);
        }

        public Task<HttpResponseMessage> HttpPutAsync(string endPointName, HttpContent content = null, IDictionary<string, object> parms = null, params string[] args)
        {
            return SendAsync(HttpMethod.Put, endPointName, content, parms, args);
        }

        public Task<HttpResponseMessage> HttpPostJsonAsync<T>(string endPointName, T value, IDictionary<string, object> parms = null, params string[] args)
        {
            return SendAsync(HttpMethod.Post, endPointName, new ObjectContent<T>(value, new JsonMediaTypeFormatter()), parms, args);
        }

        public Task<HttpResponseMessage> HttpPutJsonAsync<T>(string endPointName, T value, IDictionary<string, object> parms = null, params string[] args)
        {
            return SendAsync(HttpMethod.Put, endPointName, new ObjectContent<T>(value, new JsonMediaTypeFormatter()), parms, args);
        }

        /// <summary>
        /// The handler is disposed with the client, so any send after this throws
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            ApiClient.HttpClient.Dispose();
        }

        /// <summary>
        /// For a request the caller built: default headers are added, the base address applies only
        /// to a relative URI, and nothing is logged.
        /// </summary>
        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            foreach (var header in DefaultHeadersDictionary)
            {
                // TryAddWithoutValidation skips format checks and appends to values the request
                // already holds under that name.
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            return ApiClient.HttpClient.SendAsync(request);
        }

        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string endPointName, HttpContent content, IDictionary<string, object> parms, string[] args)
        {
            // The URI is built first, so an unknown end point faults the task before anything is
            // sent.
            var request = new HttpRequestMessage(method, BuildRequestUri(endPointName, parms, args)) { Content = content };
            foreach (var header in DefaultHeadersDictionary)
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            Log.DebugFormat("{0} {1}", method, request.RequestUri);
            // Nothing after the await needs the caller's context.
            var response = await ApiClient.HttpClient.SendAsync(request).ConfigureAwait(false);
            Log.DebugFormat("{0} {1}: {2}", method, request.RequestUri, (int)response.StatusCode);
            return response;
        }

        /// <summary>
        /// The certificate file of the configuration, else the certificate of its serial number in the user's or the
        /// machine's personal store; null for none.
        /// </summary>
        private static X509Certificate2 FindClientCertificate(IRestApiConfig restApiConfig)
        {
            // A path loads the file as it is, without a password. The stores are searched only
            // when no path is set.
            if (!string.IsNullOrEmpty(restApiConfig.CertificatePath))
            {
                return new X509Certificate2(restApiConfig.CertificatePath);
            }

            if (string.IsNullOrEmpty(restApiConfig.CertificateSerialNumber))
            {
                return null;
            }

            // The user's store is tried before the machine's, and the first match wins.
            foreach (var location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                var store = new X509Store(StoreName.My, location);
                try
                {
                    store.Open(OpenFlags.ReadOnly);
                    // With validOnly false, expired or unchained certificates match too.
                    var found = store.Certificates.Find(X509FindType.FindBySerialNumber, restApiConfig.CertificateSerialNumber, false);
                    if (found.Count > 0)
                    {
                        return found[0];
                    }
                }
                finally
                {
                    // Closing in finally also covers the early return of a found certificate.
                    store.Close();
                }
            }

            // A missing serial number only warns. The connection is still built, without a client
            // certificate.
            Log.WarnFormat("No certificate with serial number {0} for the REST API {1}", restApiConfig.CertificateSerialNumber, restApiConfig.Name);
            return null;
        }
    }
}
