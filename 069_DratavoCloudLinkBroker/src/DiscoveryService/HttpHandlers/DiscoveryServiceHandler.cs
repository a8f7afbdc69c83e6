/*
 * Calls the discovery service over HTTP to add, delete and list the broker connections recorded
 * for an agent. Each call first gets an access token for that agent and puts it on the shared
 * HttpClient's default Authorization header, then sends its request. The single-permit semaphore
 * serializes these two steps, so one caller's token cannot be replaced by another caller's before
 * its request goes out. Endpoint addresses come from configuration, and the delete and list
 * endpoints are used as format strings.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Broker.AccessTokenHandler;

namespace Dratavo.CloudLink.Broker.DiscoveryService.HttpHandlers
{
    public class DiscoveryServiceHandler : IDiscoveryServiceHandler
    {
        private readonly IAccessTokenGenerator _accessTokenGenerator;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// With one permit, at most one token-and-request sequence runs at a time across all
        /// methods of this instance.
        /// </summary>
        private readonly SemaphoreSlim _requestLock = new SemaphoreSlim(1, 1);
        private readonly ILogger<DiscoveryServiceHandler> _logger;
        private readonly Abstractions.DiscoveryServiceConfiguration _discoveryServiceConfiguration;
        public DiscoveryServiceHandler(IHttpClientFactory httpClient, IOptions<Abstractions.DiscoveryServiceConfiguration> discoveryServiceConfiguration, IAccessTokenGenerator accessTokenGenerator, ILoggerFactory loggerFactory)
        {
            _httpClient = httpClient.CreateClient();
            _discoveryServiceConfiguration = discoveryServiceConfiguration.Value;
            _accessTokenGenerator = accessTokenGenerator;
            _logger = loggerFactory.CreateLogger<DiscoveryServiceHandler>();
        }

        public async Task<HttpResponseMessage> AddCloudLinkAgentBrokerConnectionInfo(CloudLinkAgentBrokerConnectionInfo cloudLinkAgentBrokerConnectionInfo)
        {
            // The body is built before the lock is taken, which keeps the locked section to token
            // retrieval and the send.
            var content = new StringContent(JsonConvert.SerializeObject(cloudLinkAgentBrokerConnectionInfo), System.Text.Encoding.UTF8, "application/json");

            HttpResponseMessage response;
            await _requestLock.WaitAsync();
            try
            {
                await GetToken(cloudLinkAgentBrokerConnectionInfo.CloudLinkAgentIdentifier);

                response = await _httpClient.PutAsync(_discoveryServiceConfiguration.AddConnectionInfoEndpoint, content);
            }
            finally
            {
                _requestLock.Release();
            }

            // A failed status is only logged; the response is still returned so the caller can
            // inspect it.
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogError($"Error while getting cloudlink broker connection info for cloud link agent {cloudLinkAgentBrokerConnectionInfo.CloudLinkAgentIdentifier}. conent received {await response.Content.ReadAsStringAsync()}");
            }

            return response;
        }

        public async Task DeleteCloudLinkAgentBrokerConnectionInfo(string cloudLinkAgentIdentifier, string connectionId)
        {
            await _requestLock.WaitAsync();
            try
            {
                await GetToken(cloudLinkAgentIdentifier);
                // DeleteConnectionInfoEndpoint is a format string in which {0} receives the agent
                // identifier and {1} the connection id. For example, "conn/{0}/{1}" with "a1" and
                // "c9" gives "conn/a1/c9". The response status is not checked.
                await _httpClient.DeleteAsync(string.Format(_discoveryServiceConfiguration.DeleteConnectionInfoEndpoint, cloudLinkAgentIdentifier, connectionId));
            }
            finally
            {
                _requestLock.Release();
            }
        }


        public async Task<CloudLinkAgentBrokerConnectionInfo[]> GetCloudLinkAgentBrokerConnectionInfo(string cloudLinkAgentIdentifier)
        {
            HttpResponseMessage response;
            await _requestLock.WaitAsync();
            try
            {
                await GetToken(cloudLinkAgentIdentifier);
                // GetConnectionInfoEndpoint is formatted with the agent identifier as {0}.
                response = await _httpClient.GetAsync(string.Format(_discoveryServiceConfiguration.GetConnectionInfoEndpoint, cloudLinkAgentIdentifier));
            }
            finally
            {
                _requestLock.Release();
            }

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogError($"Error while getting cloudlink broker connection info for cloud link agent {cloudLinkAgentIdentifier}. conent received {await response.Content.ReadAsStringAsync()}");
            }

            // The body is deserialized whether or not the status succeeded. A body that is not a
            // JSON array makes JsonConvert throw, and a body of "null" yields a null array.
            var brokerConnectionInfo = JsonConvert.DeserializeObject<CloudLinkAgentBrokerConnectionInfo[]>(response.Content.ReadAsStringAsync().Result);

            return brokerConnectionInfo;
        }


        /// <summary>
        /// Stores the token on the shared HttpClient's default headers; callers hold _requestLock
        /// from this call until their request has been sent.
        /// </summary>
        private async Task GetToken(string cloudlinkAgentId)
        {
            _logger.LogInformation("Getting access token from authorization server");
            var response = await _accessTokenGenerator.GetToken(cloudlinkAgentId);
            _logger.LogInformation($"Access token received for cla identifier {cloudlinkAgentId}");
            // The header stays on the client for every later request until the next call
            // overwrites it.
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", response.AccessToken);
        }
    }
}
