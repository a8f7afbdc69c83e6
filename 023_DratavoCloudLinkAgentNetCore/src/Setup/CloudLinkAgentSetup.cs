using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace Dratavo.CloudLinkAgent.NetCore.Setup
{
    /// <summary>
    /// Setup steps of the CloudLink agent that talk to its configured connections.
    /// </summary>
    public static class CloudLinkAgentSetup
    {
        private static readonly HttpClient HttpClient = new HttpClient();

        /// <summary>
        /// Sends each request's server details (JSON: Dns, Ip, Version) by PUT to its endpoint with
        /// its bearer token. Returns, per agent name, whether the endpoint accepted them; an
        /// unreachable endpoint counts as not accepted.
        /// </summary>
        public static async Task<Dictionary<string, bool>> UpdateServerInfo(List<CloudLinkServerInfoUpdateRequest> requests)
        {
            if (requests == null)
            {
                throw new ArgumentNullException(nameof(requests));
            }

            var results = new Dictionary<string, bool>();
            foreach (var request in requests)
            {
                using var message = new HttpRequestMessage(HttpMethod.Put, request.ServerInfoEndpoint)
                {
                    Content = JsonContent.Create(new { request.Dns, request.Ip, request.Version })
                };
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", request.AccessToken);
                try
                {
                    using var response = await HttpClient.SendAsync(message).ConfigureAwait(false);
                    results[request.AgentName] = response.IsSuccessStatusCode;
                }
                catch (HttpRequestException)
                {
                    results[request.AgentName] = false;
                }
            }

            return results;
        }
    }
}
