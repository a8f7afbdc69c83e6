/*
 * Queries the health endpoint of other FS instances over HTTPS and collects their states.
 * GetInstancesHealthAsync sends one request per FQDN in parallel through
 * GetOtherInstanceHealthAsync. That method builds the URL from the configured HTTPS port, forwards
 * the caller's authorization as a Bearer token and turns any failure into null, so a failed
 * instance is dropped from the result instead of failing the whole call. BuildHttpClientHandler is
 * a static helper that creates a handler whose server-certificate check uses a CertificateHandler
 * holding the given root certificate as CA.
 */
using System.Net.Http.Json;
using System.Reflection;
using System.Runtime;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Options;
using Serilog;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.FileStoreService.Options;

namespace Dratavo.IoT.FileStoreService.Services
{
    /// <summary>
    /// Http client service to retrieve data from other FS instances
    /// </summary>
    /// <param name="httpClient">Http client</param>
    /// <param name="options">FS options</param>
    public class FsApiClient(HttpClient httpClient, IOptions<FileStoreOptions> options) : IFsApiClient
    {
        private static ILogger Log { get; } = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
        private readonly HttpClient httpClient = httpClient;
        private readonly FileStoreOptions options = options.Value;
        private const string BearerAuthType = "Bearer";
        /// <summary>
        /// Retrieves the health state of the given instances.
        /// </summary>
        public async Task<HealthCheckState[]> GetInstancesHealthAsync(string authorization, List<string> instanceFqdns)
        {
            // An empty list returns an empty array without touching the HTTP client.
            if (instanceFqdns.Count == 0)
            {
                return [];
            }

            // Requests run concurrently, and each one catches its own errors, so Task.WhenAll does
            // not throw; the null results of unreachable or failing instances are filtered out.
            return (await Task.WhenAll(instanceFqdns.Select(
                    x=>GetOtherInstanceHealthAsync(httpClient, authorization, x))))
                .Where(x => x != null)
                .ToArray();
        }

        public static HttpClientHandler BuildHttpClientHandler(X509Certificate2 rootHttpCertificate)
        {
            var certificateHandler = new CertificateHandler("FS Client");
            certificateHandler.AddCACertificate(rootHttpCertificate);
            return new HttpClientHandler
            {
                UseProxy = false,
                ServerCertificateCustomValidationCallback = certificateHandler.ValidateCertificateIgnoreRemoteAddress,
            };
        }

        private async Task<HealthCheckState?> GetOtherInstanceHealthAsync(HttpClient client, string authHeaderValue, string instanceFqdn)
        {
            if (string.IsNullOrWhiteSpace(instanceFqdn))
            {
                Log.Warning("Instance FQDN is null or empty");
                return null;
            }

            try
            {
                // Every instance is contacted on the same HTTPS port taken from the local options,
                // so all instances are expected to listen on it.
                var builder = new UriBuilder
                {
                    Scheme = Uri.UriSchemeHttps,
                    Port = options.PortHttps,
                    Host = instanceFqdn,
                    Path = "/cm/api/health-check-instance"
                };
                var request = new HttpRequestMessage(HttpMethod.Get, builder.Uri);

                request.Headers.Authorization = PrepareAuthenticationHeader(authHeaderValue);

                var response = await client.SendAsync(request);
                response.EnsureSuccessStatusCode();
            
                // Non-success status codes throw above and end in the catch block; a JSON body of
                // null also yields null here.
                return await response.Content.ReadFromJsonAsync<HealthCheckState>();
            }
            catch (Exception e)
            {
                // The FQDN and message are logged at debug level and the full exception as an
                // error; returning null lets GetInstancesHealthAsync drop this instance.
                Log.Debug("Instance FQDN = {InstanceFqdn}. Error = {EMessage}", instanceFqdn, e.Message);
                Log.Error(e, "Could not retrieve health state from other FS instance");
                return null;
            }
        }
        private static System.Net.Http.Headers.AuthenticationHeaderValue PrepareAuthenticationHeader(string authHeaderValue)
        {
            const string bearerPrefix = "Bearer ";
            // A value starting with the "Bearer " prefix has the prefix removed and the rest
            // trimmed, e.g. "Bearer abc " becomes "abc"; any other value is sent unchanged as the
            // token, so the header never carries the prefix twice.
            string authHeaderValue1 = authHeaderValue.StartsWith(bearerPrefix)
                ? authHeaderValue[bearerPrefix.Length..].Trim()
                : authHeaderValue; // Assume it's already the token
            return new System.Net.Http.Headers.AuthenticationHeaderValue(BearerAuthType, authHeaderValue1);
        }
    }
}
