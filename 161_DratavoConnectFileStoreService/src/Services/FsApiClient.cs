/*
 * Queries the other File Store instances over HTTPS and gathers their replies. Each public method
 * fans out one GET per instance FQDN in parallel, adds the caller's token as a Bearer header, and
 * reads the JSON body. A failed call never throws to the caller: health calls yield null and are
 * filtered out, and trust store calls yield a state marked RequestFailed. The static handler
 * factory sets up TLS 1.2 and certificate checks against a given root for the HttpClient that this
 * class receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.FileStoreService.Options;

namespace Dratavo.Connect.FileStoreService.Services
{
    public class FsApiClient : IFsApiClient
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private const string BearerAuthType = "Bearer";

        private readonly HttpClient httpClient;
        private readonly FileStoreOptions options;

        public FsApiClient(HttpClient httpClient, IOptions<FileStoreOptions> options)
        {
            this.httpClient = httpClient;
            this.options = options.Value;
        }

        /// <summary>
        /// Returns only the instances that answered, so the result can be shorter than the input;
        /// callers must work out which instances are missing.
        /// </summary>
        public async Task<HealthCheckState[]> GetInstancesHealthAsync(string authorization, List<string> instanceFqdns)
        {
            if (instanceFqdns.Count == 0)
            {
                return [];
            }

            // Requests run at the same time through Task.WhenAll. A failed request comes back as
            // null from GetOtherInstanceHealthAsync instead of throwing, so the filter drops it
            // and one bad instance does not fail the whole batch.
            return (await Task.WhenAll(instanceFqdns.Select(x => GetOtherInstanceHealthAsync(httpClient, authorization, x)))).Where(x => x != null).ToArray();
        }
        
        /// <summary>
        /// Returns exactly one state per input FQDN, in input order, because every failure path
        /// below yields a state with RequestFailed set instead of null.
        /// </summary>
        public async Task<TrustStoreCertificateState[]> GetInstancesTrustStoreCertificateStatesAsync(string authorization, List<string> instanceFqdns, string httpServerCertificateThumbprint, string httpRootCertificateThumbprint)
        {
            if (instanceFqdns.Count == 0)
            {
                return [];
            }

            return await Task.WhenAll(
                instanceFqdns.Select(x => GetOtherInstanceTrustStoreCertificateStateAsync(authorization, x, httpServerCertificateThumbprint, httpRootCertificateThumbprint)));
        }

        /// <summary>
        /// The server certificate is checked by the handler's
        /// ValidateCertificateIgnoreRemoteAddress after the given root is added as a CA. The
        /// connection is limited to TLS 1.2, goes direct without a proxy, and opens up to 30
        /// connections per server.
        /// </summary>
        public static HttpClientHandler BuildHttpClientHandler(X509Certificate2 rootHttpCertificate)
        {
            var handler = new CertificateHandler("FS Client");
            handler.AddCACertificate(rootHttpCertificate);

            var handlerBuilder = new HttpClientHandler
            {
                UseProxy = false,
                MaxConnectionsPerServer = 30,
                SslProtocols = SslProtocols.Tls12,
                ServerCertificateCustomValidationCallback = handler.ValidateCertificateIgnoreRemoteAddress
            };
            return handlerBuilder;
        }

        private async Task<HealthCheckState?> GetOtherInstanceHealthAsync(HttpClient client, string authHeaderValue, string instanceFqdn)
        {
            // A blank FQDN cannot form a host, so it is logged and treated like a failed request.
            if (string.IsNullOrWhiteSpace(instanceFqdn))
            {
                Log.Warning("Instance FQDN is null or empty");
                return null;
            }

            try
            {
                // Every instance is reached on the same configured HTTPS port, and only the host
                // part changes from one request to the next.
                var uriBuilder = new UriBuilder
                {
                    Scheme = "https",
                    Port = options.PortHttps,
                    Host = instanceFqdn,
                    Path = "/cm/api/health-check-instance"
                };
                
                var request = new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);
                request.Headers.Authorization = PrepareAuthenticationHeader(authHeaderValue);
                var response = await client.SendAsync(request);
                response.EnsureSuccessStatusCode();
                // A non-success status throws inside the try, so it lands in the catch and becomes
                // null as well.
                return await response.Content.ReadFromJsonAsync<HealthCheckState>();
            }
            catch (Exception ex)
            {
                Log.Debug("Instance FQDN = {InstanceFqdn}. Error = {EMessage}", instanceFqdn, ex.Message);
                Log.Error(ex, "Could not retrieve health state from other FS instance");
                return null;
            }
        }

        /// <summary>
        /// Both thumbprints are escaped as URL path segments, so reserved characters in them cannot
        /// change the route.
        /// </summary>
        private async Task<TrustStoreCertificateState> GetOtherInstanceTrustStoreCertificateStateAsync(string authHeaderValue, string instanceFqdn, string httpServerCertificateThumbprint,
            string httpRootCertificateThumbprint)
        {
            if (string.IsNullOrWhiteSpace(instanceFqdn))
            {
                Log.Warning("Instance FQDN is null or empty");
                return CreateFailedTrustStoreCertificateState(instanceFqdn);
            }

            try
            {
                var uriBuilder = new UriBuilder
                {
                    Scheme = Uri.UriSchemeHttps,
                    Port = options.PortHttps,
                    Host = instanceFqdn,
                    Path = $"/cm/api/certificate/trust-store-instance/https/{Uri.EscapeDataString(httpServerCertificateThumbprint)}/root/{Uri.EscapeDataString(httpRootCertificateThumbprint)}"
                };

                var request = new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);
                request.Headers.Authorization = PrepareAuthenticationHeader(authHeaderValue);
                var response = await httpClient.SendAsync(request);
                response.EnsureSuccessStatusCode();
                // A JSON null body is also turned into a failed state, so this method never
                // returns null.
                return await response.Content.ReadFromJsonAsync<TrustStoreCertificateState>() ?? CreateFailedTrustStoreCertificateState(instanceFqdn);
            }
            catch (Exception ex)
            {
                Log.Debug("Instance FQDN = {InstanceFqdn}. Error = {EMessage}", instanceFqdn, ex.Message);
                Log.Error(ex, "Could not verify trust store certificates on other FS instance");
                return CreateFailedTrustStoreCertificateState(instanceFqdn);
            }
        }

        private static TrustStoreCertificateState CreateFailedTrustStoreCertificateState(string? instanceFqdn)
        {
            return new TrustStoreCertificateState
            {
                ComponentFqdn = instanceFqdn,
                ComponentType = ComponentType.FileStoreService,
                IsPresentInTrustStore = false,
                RequestFailed = true
            };
        }

        /// <summary>
        /// Accepts either a full "Bearer xyz" value or a bare token. For example, "Bearer abc "
        /// becomes "abc", and "abc" stays "abc". The prefix match is case-sensitive, so only an
        /// exact "Bearer " is removed before the scheme is added again.
        /// </summary>
        private static AuthenticationHeaderValue PrepareAuthenticationHeader(string authHeaderValue)
        {
            const string bearerPrefix = BearerAuthType + " ";
            var authParameter = authHeaderValue.StartsWith(bearerPrefix)
                ? authHeaderValue[bearerPrefix.Length..].Trim()
                : authHeaderValue;

            return new AuthenticationHeaderValue(BearerAuthType, authParameter);
        }
    }
}
