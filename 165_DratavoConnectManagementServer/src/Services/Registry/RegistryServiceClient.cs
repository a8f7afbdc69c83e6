/*
 * Fetches device network information from a registry service for one enrollment rule. Configure
 * stores the config and, when it has a certificate, a handler that pins the server to that CA.
 * Configure has to run before GetDeviceInfosFromRegistry, which reads the stored URL. Each fetch
 * reuses the cached token until it expires. It requests things/info for a period in minutes since
 * the last stored contact time for that rule. It records a new contact time after a successful
 * response. Contact times are persisted per rule through RulesDatabaseService, while the token,
 * config and certificate handler are instance state shared across calls.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Services.Database;

namespace Dratavo.Connect.ManagementServer.Services.Registry;

/// <inheritdoc cref="IRegistryServiceClient"/>
// ReSharper disable once InconsistentNaming
public partial class RegistryServiceClient : IRegistryServiceClient
{
    /// <summary>
    /// Logger tagged with this class's type, also used by the ManagementEngine part.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
    
    /// <summary>
    /// Cached across fetches; renewed only when missing or expired.
    /// </summary>
    private WebToken RegistryToken;
    /// <summary>
    /// Null when no certificate is configured, in which case default server validation applies.
    /// </summary>
    private CertificateHandler CertHandler;
    
    private IRulesDatabaseService RulesDatabaseService;
    private RegistryServiceConfig RegistryServiceConfig;

    /// <summary>
    /// Initializes a new instance of the <see cref="RegistryServiceClient"/> class.
    /// </summary>
    public RegistryServiceClient(IRulesDatabaseService rulesDatabaseService)
    {
        RulesDatabaseService = rulesDatabaseService;
    }

    /// <inheritdoc cref="IRegistryServiceClient.Configure"/>
    public void Configure(RegistryServiceConfig registryServiceConfig)
    {
        // Stored before the certificate check, so a config without a certificate still sets the
        // URL and drops any earlier CertHandler.
        RegistryServiceConfig = registryServiceConfig;
        // If certificate loading throws, the error is only logged, and the new config stays
        // stored.
        try
        {
            if (string.IsNullOrWhiteSpace(registryServiceConfig?.CertificateBase64))
            {
                CertHandler = null;
                return;
            }
            
            var certificate = new X509Certificate2(registryServiceConfig.CertificateBytes);

            CertHandler = new CertificateHandler("RegistryCertificateHandler");
            CertHandler.AddCACertificate(certificate);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Registry Root cert loading failed.");
        }
    }

    /// <inheritdoc cref="IRegistryServiceClient.GetDeviceInfosFromRegistry"/>
    public async Task<List<ThingNetworkInfo>> GetDeviceInfosFromRegistry(ApplicationDbContext context, int enrollmentRuleId)
    {
        // Container for Registry response
        var registryThingInfoResponse = new List<ThingNetworkInfo>();
        
        // A missing URL yields an empty list, not null.
        if (string.IsNullOrWhiteSpace(RegistryServiceConfig.Url))
        {
            return registryThingInfoResponse;
        }
        
        // Retrieve persisted last contact time with Registry service
        var lastContactTimestamp = GetRegistryContactTime(context, enrollmentRuleId);
        var difference = DateTimeOffset.UtcNow - lastContactTimestamp;
        // Example: last contact 30.4 minutes ago rounds to 30, plus one gives a period of 31. With
        // no stored time the ten-year default gives about 5.26 million minutes.
        var periodMinutes = Convert.ToInt32(difference.TotalMinutes) + 1;

        // Construct things/info endpoint URL
        var endpointUrl = RegistryServiceConfig.Url + "/api/v1.0/things/info";
        Log.Debug("Send Request to Device Registry at {Endpoint}", endpointUrl);
        
        try
        {
            // A fresh handler and client per fetch, disposed when the try block ends.
            using var httpHandler = new HttpClientHandler();
            
            // Certificate check will be performed if pinned.
            if (CertHandler is not null)
            {
                httpHandler.ServerCertificateCustomValidationCallback = CertHandler.VerifyCertificate; 
            }
            
            using var client = new HttpClient(httpHandler);
            // The old refresh token, if any, is passed so an expired token can be renewed.
            if (RegistryToken is null || RegistryToken.IsExpired)
            {
                RegistryToken = await GetRegistryToken(client, RegistryServiceConfig, RegistryToken?.RefreshToken);

                // A failed renewal leaves RegistryToken null, so the next call starts over without
                // a refresh token; this path returns null instead of a list.
                if (RegistryToken == null)
                {
                    Log.Error("Could not obtain registry token, request failed.");
                    return null;
                }
            }
            
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", RegistryToken.AccessToken);
            
            // Produces a request such as ".../things/info?period=31".
            var request = BuildThingsInfoRequest(endpointUrl, periodMinutes.ToString());

            // Send request
            var response = await client.SendAsync(request).ConfigureAwait(false);
 
            Log.Debug("Status code: {ResponseStatusCode}, Reason: {ResponseReasonPhrase}", response.StatusCode, response.ReasonPhrase);

            // On a non-success status the contact time is not updated and the empty list is
            // returned, so the next period still covers this gap.
            if (response.IsSuccessStatusCode)
            {
                // Update last contact time with Registry service
                StoreRegistryContactTime(context, enrollmentRuleId);

                var infoString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
 
                // An empty body returns null, distinct from the empty list of other failure paths.
                if (string.IsNullOrWhiteSpace(infoString))
                {
                    return null;
                }

                // Expects a JSON array of ThingNetworkInfo objects.
                registryThingInfoResponse = JsonSerializer.Deserialize<List<ThingNetworkInfo>>(infoString);                

                Log.Debug("{InfosCount} items received from Registry", registryThingInfoResponse?.Count);

                foreach (var item in registryThingInfoResponse)
                {
                    Log.Debug("{ThingNetworkInfo}", item);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Request to Registry Failed.");
        }
        
        return registryThingInfoResponse;
    }

    /// <inheritdoc cref="IRegistryServiceClient"/>
    public DateTimeOffset? GetLastRegistryServiceFetchByRuleId(ApplicationDbContext context, int ruleId)
    {
        return RulesDatabaseService.GetLastRegistryServiceFetchByRuleId(context, ruleId);
    }

    /// <inheritdoc cref="IRegistryServiceClient"/>
    public void SetLastRegistryServiceFetchByRuleId(ApplicationDbContext context, int ruleId, DateTimeOffset dateTimeOffset)
    {
        RulesDatabaseService.SetLastRegistryServiceFetchByRuleId(context, ruleId, dateTimeOffset);
    }

    /// <summary>
    /// A blank period string leaves the endpoint unchanged; otherwise AddQueryString encodes it and
    /// appends it with ? or &amp;.
    /// </summary>
    private HttpRequestMessage BuildThingsInfoRequest(string endPoint, string periodString)
    {
        var endUrlStr = endPoint;
        if (!string.IsNullOrWhiteSpace(periodString))
        {
            endUrlStr = QueryHelpers.AddQueryString(endPoint, "period", periodString);
        }
        
        var httpRequestMessage = new HttpRequestMessage
        {
            RequestUri = new Uri(endUrlStr),
            Method = HttpMethod.Get,
        };
        
        return httpRequestMessage;
    }

    /// <summary>
    /// The token endpoint sits under the same base URL; user and client credentials come from the
    /// given settings.
    /// </summary>
    private async Task<WebToken> GetRegistryToken(HttpClient client, RegistryServiceConfig settings, string refreshToken)
    {
        var url = settings.Url + "/api/v1.0/registry/oauth/token";
        Log.Debug("Send Request to Device Registry at {Endpoint}", url);
        
        var token = await new WebToken()
            .GetToken(client, url, settings.UserName, settings.Password, settings.ClientId, settings.ClientSecret, refreshToken);
        
        return token;
    }
    
    private DateTimeOffset GetRegistryContactTime(ApplicationDbContext context, int enrollmentRuleId)
    {
        var timestamp = RulesDatabaseService.GetLastRegistryServiceFetchByRuleId(context, enrollmentRuleId);
        // Ten years back makes the first fetch for a rule request a very long period.
        return timestamp ?? DateTimeOffset.UtcNow.AddYears(-10); // If no timestamp in storage we use default value 
    }
    
    private void StoreRegistryContactTime(ApplicationDbContext context, int enrollmentRuleId)
    {
        // Stamps the current UTC time as the rule's last registry contact.
        RulesDatabaseService.SetLastRegistryServiceFetchByRuleId(context, enrollmentRuleId, DateTimeOffset.UtcNow);
    }
}
