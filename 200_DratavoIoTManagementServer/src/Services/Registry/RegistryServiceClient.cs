/*
 * Fetches device network data from a device registry over HTTPS with a bearer token. Configure
 * stores the registry settings and an optional extra CA certificate, and
 * GetDeviceInfosFromRegistry reads both, so Configure has to run first. GetDeviceInfosFromRegistry
 * caches the OAuth token in a field across calls. It asks for changes within a minute window
 * counted from the rule's last successful contact, which the rules database service stores per
 * enrollment rule. TestRegistryConnection checks a candidate configuration with its own handler
 * and token and never touches the stored state.
 */
using Microsoft.AspNetCore.WebUtilities;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.Services.Database;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Registry
{
    /// <inheritdoc />
    public class RegistryServiceClient : IRegistryServiceClient
    {
        /// <summary>
        /// Reused by later calls until it expires; its refresh token is passed along when a
        /// replacement is requested.
        /// </summary>
        private WebToken RegistryToken;
        /// <summary>
        /// Null means server certificates are checked by the default validation only; Configure
        /// sets or clears it.
        /// </summary>
        private CertificateHandler CertHandler;
        private IRulesDatabaseService RulesDatabaseService;
        /// <summary>
        /// Written only by Configure and read on every GetDeviceInfosFromRegistry call.
        /// </summary>
        private RegistryServiceConfig RegistryServiceConfig;
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Construct new instance of type <see cref="RegistryServiceClient"/>.
        /// </summary>
        /// <param name="rulesDatabaseService">Reference to database Rules Service instance.</param>
        public RegistryServiceClient(IRulesDatabaseService rulesDatabaseService)
        {
            RulesDatabaseService = rulesDatabaseService;
        }

        /// <summary>
        /// Test the Registry connection as per the given arguments.
        /// </summary>
        public async Task<(bool success, ErrorCode? errorCode)> TestRegistryConnection(RegistryServiceConfig testConfig)
        {
            // Everything here is local to the call, so testing a config leaves the cached token,
            // certificate handler and stored config untouched.
            using (var handler = new HttpClientHandler())
            {
                // Without a certificate the handler keeps default server certificate validation.
                if (!string.IsNullOrWhiteSpace(testConfig?.CertificateBase64))
                {
                    try
                    {
                        var certificate = new X509Certificate2(testConfig.CertificateBytes);
                        var certHandler = new CertificateHandler("TestCertificateHandler");
                        certHandler.AddCACertificate(certificate);
                        handler.ServerCertificateCustomValidationCallback = certHandler.VerifyCertificate;
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception, "Test registry connection: Root certificate loading failed.");
                        // A certificate that fails to load ends the test before any network
                        // request is made.
                        return (false, ErrorCode.RegistryRootCertificateLoadingFailed);
                    }
                }
                using (var client = new HttpClient(handler))
                {
                    WebToken registryToken;
                    try
                    {
                        // No refresh token is passed, because a test has no earlier token to
                        // renew.
                        registryToken = await GetRegistryToken(client, testConfig, null);
                    }
                    catch (HttpRequestException exception)
                    {
                        Log.Error(exception, "Test registry connection: failed to obtain Registry token; connection timeout.");
                        return (false, ErrorCode.RegistryTokenConnectionTimeout);
                    }

                    if (registryToken == null)
                    {
                        Log.Error($"Test registry connection: Could not obtain token, request failed.");
                        return (false, ErrorCode.RegistryRootCertificateLoadingFailed);
                    }

                    // Probes the same things/info endpoint that GetDeviceInfosFromRegistry
                    // queries.
                    string endPoint = $"{testConfig.Url}/api/v1.0/things/info";
                    Log.Debug("Send Request to Device Registry at {Endpoint}", endPoint);

                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", registryToken.AccessToken);

                    // A null period adds no query parameter, so the probe asks without a time
                    // window.
                    var request = BuildThingsInfoRequest(endPoint, null);

                    var response = await client.SendAsync(request).ConfigureAwait(false);
                    Log.Debug("Status code: {ResponseStatusCode}, Reason: {ResponseReasonPhrase}", response.StatusCode, response.ReasonPhrase);
                    // Only the status code counts; the response body is never read.
                    if (!response.IsSuccessStatusCode)
                    {
                        Log.Error("Test registry connection: things/info request failed.");
                        return (false, ErrorCode.RegistryRootCertificateLoadingFailed);
                    }

                    Log.Debug("Test registry connection: Success.");
                    return (true, null);
                }
            }

        }

        /// <summary>
        /// Configure the registry service.
        /// Construct registry cert from settings and add to cert handler.
        /// </summary>
        /// <param name="registryServiceConfig">The registry service config settings to configure with.</param>
        public void Configure(RegistryServiceConfig registryServiceConfig)
        {
            // The config is kept even if the certificate below fails to load.
            RegistryServiceConfig = registryServiceConfig;

            // empty registry certificate is allowed, this means no new CA cert is added;
            // register that registry will use default trusted CA keystore.
            if (string.IsNullOrWhiteSpace(registryServiceConfig?.CertificateBase64))
            {
                // Clears any handler left by an earlier Configure call, so default validation
                // applies again.
                CertHandler = null;
                return;
            }

            try
            {
                var certificate = new X509Certificate2(registryServiceConfig.CertificateBytes);
                CertHandler = new CertificateHandler("RegistryCertificateHandler");
                CertHandler.AddCACertificate(certificate);
            }
            catch (Exception exception)
            {
                // A load failure is only logged, and Configure does not throw.
                Log.Error(exception, "Registry Root cert loading failed.");
            }
        }

        /// <summary>
        /// Fetch the device network infos changed since the last contact from registry.
        /// </summary>
        public async Task<List<ThingNetworkInfo>> GetDeviceInfosFromRegistry(ApplicationDbContext context, int enrollmentRuleId)
        {
            List<ThingNetworkInfo> resultItems = new List<ThingNetworkInfo>();

            // With no URL the method returns an empty list without any request and without
            // updating the contact time.
            if (string.IsNullOrWhiteSpace(RegistryServiceConfig.Url)) // we will not request anything if we don't have a URL from registry
            {
                return resultItems;
            }

            var lastContactTime = GetRegistryContactTime(context, enrollmentRuleId);
            var timeDelta = DateTimeOffset.UtcNow - lastContactTime;
            // Window in whole minutes: a contact 90.4 minutes ago gives Convert.ToInt32(90.4) =
            // 90, plus 1 = 91. The extra minute covers the fraction lost to rounding. A rule never
            // fetched gets about ten years, roughly 5.26 million minutes, which still fits an int.
            var threshold = Convert.ToInt32(timeDelta.TotalMinutes) + 1;

            var endPoint = $"{RegistryServiceConfig.Url}/api/v1.0/things/info";
            Log.Debug("Send Request to Device Registry at {Endpoint}", endPoint);

            try
            {
                using (var handler = new HttpClientHandler())
                {
                    if (CertHandler != null)
                    {
                        handler.ServerCertificateCustomValidationCallback = CertHandler.VerifyCertificate;
                    }

                    using (var client = new HttpClient(handler))
                    {
                        // if no cached token, or the cached one has expired, fetch new registry token
                        if (RegistryToken == null || RegistryToken.IsExpired)
                        {
                            // When the cache is empty the refresh token argument is null. On
                            // failure the field becomes null, so the next call asks for a new
                            // token again.
                            RegistryToken = await GetRegistryToken(client, RegistryServiceConfig, RegistryToken?.RefreshToken);
                            if (RegistryToken == null)
                            {
                                Log.Error("Could not obtain registry token, request failed.");
                                // Here the caller gets null rather than an empty list.
                                return null;
                            }
                        }

                        // add the Bearer token to the header
                        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", RegistryToken.AccessToken);

                        // Sent as the "period" query parameter.
                        var request = BuildThingsInfoRequest(endPoint, threshold.ToString());

                        var response = await client.SendAsync(request).ConfigureAwait(false);
                        Log.Debug("Status code: {ResponseStatusCode}, Reason: {ResponseReasonPhrase}", response.StatusCode, response.ReasonPhrase);

                        // On a non-success status the contact time is not stored, so the next call
                        // asks again for the same or a wider window.
                        if (response.IsSuccessStatusCode)
                        {
                            // keep track of last successful things/info communication
                            StoreRegistryContactTime(context, enrollmentRuleId);

                            // The contact time is already saved at this point, so an empty or
                            // unparsable body still moves the next window forward.
                            var resultJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                            if (string.IsNullOrWhiteSpace(resultJson))
                            {
                                // An empty body returns null, not an empty list.
                                return null;
                            }

                            // Fields are matched by the JsonPropertyName attributes on
                            // ThingNetworkInfo and ThingInfo.
                            resultItems = JsonSerializer.Deserialize<List<ThingNetworkInfo>>(resultJson);

                            Log.Debug("{InfosCount} items received from Registry", resultItems?.Count);
                            foreach (var info in resultItems)
                            {
                                Log.Debug("{ThingNetworkInfo}", info);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed; the method then returns the list as it stood,
                // normally the initial empty one.
                Log.Error(exception, "Request to Registry Failed.");
            }


            return resultItems;
        }

        /// <summary>
        /// Gets time of Last Registry Service Fetch by rule ID
        /// </summary>
        /// <returns></returns>
        public DateTimeOffset? GetLastRegistryServiceFetchByRuleId(ApplicationDbContext context, int ruleId)
        {
            // Pass-through to the rules database service.
            return RulesDatabaseService.GetLastRegistryServiceFetchByRuleId(context, ruleId);
        }

        /// <summary>
        /// Sets time of Last Registry Service Fetch by rule ID
        /// </summary>
        /// <param name="dateTimeOffset"></param>
        public void SetLastRegistryServiceFetchByRuleId(ApplicationDbContext context, int ruleId, DateTimeOffset dateTimeOffset)
        {
            // Pass-through to the rules database service.
            RulesDatabaseService.SetLastRegistryServiceFetchByRuleId(context, ruleId, dateTimeOffset);
        }

        private HttpRequestMessage BuildThingsInfoRequest(string endPoint, string periodString)
        {
            string finalEndPoint = endPoint;

            // add date-time threshold for only newest device rules since last contact
            if (!string.IsNullOrWhiteSpace(periodString))
            {
                // QueryHelpers.AddQueryString URL-encodes the value and appends it with "?" or "&"
                // depending on whether the URL already has a query.
                finalEndPoint = QueryHelpers.AddQueryString(endPoint, "period", periodString);
            }

            var request = new HttpRequestMessage()
            {
                RequestUri = new Uri(finalEndPoint),
                Method = HttpMethod.Get,
            };

            return request;
        }

        private async Task<WebToken> GetRegistryToken(HttpClient client, RegistryServiceConfig settings, string refreshToken)
        {
            string endPoint = $"{settings.Url}/api/v1.0/registry/oauth/token";
            Log.Debug("Send Request to Device Registry at {Endpoint}", endPoint);
            // The token endpoint sits under the same base URL, and a fresh WebToken is created for
            // each request.
            return await new WebToken().GetToken(client, endPoint, settings.UserName, settings.Password, settings.ClientId, settings.ClientSecret, refreshToken);
        }

        private DateTimeOffset GetRegistryContactTime(ApplicationDbContext context, int enrollmentRuleId)
        {

            var registryServiceFetchByRuleId = RulesDatabaseService.GetLastRegistryServiceFetchByRuleId(context, enrollmentRuleId);
            // Null means no fetch has been stored for this rule yet.
            if (registryServiceFetchByRuleId == null)
            {
                return DateTimeOffset.UtcNow.AddYears(-10); // no fetch previously, so fetch from ten years back
            }

            return registryServiceFetchByRuleId.Value;

        }

        private void StoreRegistryContactTime(ApplicationDbContext context, int enrollmentRuleId)
        {
            // Stores the current UTC time, which GetRegistryContactTime reads back to size the
            // next window.
            RulesDatabaseService.SetLastRegistryServiceFetchByRuleId(context, enrollmentRuleId, DateTimeOffset.UtcNow);
            return;
        }
    }
}
