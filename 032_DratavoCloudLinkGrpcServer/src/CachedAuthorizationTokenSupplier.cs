/*
 * Supplies the agent's access token and reuses it until it nears expiry. The constructor builds
 * one token retriever from a single HTTP client and the agent application settings. Each call
 * compares the cached expiry with the current UTC time. On a miss it requests a new token with the
 * configured endpoint, client id, secret and scope. When the token parses as a JWT, its expiry
 * becomes the new cache limit.
 */
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.NetStandard;
using Dratavo.CloudLinkAgent.NetCore.Setup;
using Dratavo.NetStandard.Http;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;

namespace Dratavo.CloudLink.GrpcServer
{
    public sealed class CachedAuthorizationTokenSupplier
    {
        /// <summary>
        /// Key of the HTTP client taken from the collection for token requests.
        /// </summary>
        private const int HttpClientIdentifier = 1;

        private readonly CloudLinkAgentConfigurationData _cloudLinkAgentConfigurationData;
        private readonly HttpClientCollection<int> _httpClientCollection;
        private readonly AuthorizationTokenRetriever _tokenRetriever;

        private AuthorizationTokenResponse? _cachedAuthorizationTokenResponse;
        private readonly JwtSecurityTokenHandler _jwtSecurityTokenHandler = new();

        /// <summary>
        /// Starting at MinValue makes the first call always fetch a token.
        /// </summary>
        private DateTime _validToCache = DateTime.MinValue;

        public CachedAuthorizationTokenSupplier(CloudLinkAgentConfigurationData cloudLinkAgentConfigurationData, HttpClientCollection<int> httpClientCollection)
        {
            _cloudLinkAgentConfigurationData = cloudLinkAgentConfigurationData ?? throw new ArgumentNullException(nameof(cloudLinkAgentConfigurationData));

            _httpClientCollection = httpClientCollection ?? throw new ArgumentNullException(nameof(httpClientCollection));
            _tokenRetriever = AuthorizationTokens.CreateAuthorizationTokenRetriever(_httpClientCollection[HttpClientIdentifier], _cloudLinkAgentConfigurationData.Application);
        }

        public async Task<AuthorizationTokenResponse> GetAuthorizationTokenResponse()
        {
            // Reuses the cache only while the token stays valid over five more minutes: a token
            // expiring at 12:10 UTC is reused at 12:04 but refetched at 12:05.
            if (_validToCache > DateTime.UtcNow.AddMinutes(5))
            {
                return await Task.FromResult(_cachedAuthorizationTokenResponse!);
            }

            _cachedAuthorizationTokenResponse = await _tokenRetriever.RetrieveToken(new AuthorizationTokenRequest
            {
                AuthorizationEndpoint = _cloudLinkAgentConfigurationData.AuthorizationEndpoint,
                ClientId = _cloudLinkAgentConfigurationData.AgentClientId,
                Secret = _cloudLinkAgentConfigurationData.AgentClientSecret,
                Scope = _cloudLinkAgentConfigurationData.Scope
            });

            // A token that is not a readable JWT leaves the old expiry, which was already near, so
            // it is returned now but fetched again next call.
            if (_jwtSecurityTokenHandler.CanReadToken(_cachedAuthorizationTokenResponse.AccessToken))
            {
                _validToCache = _jwtSecurityTokenHandler.ReadJwtToken(_cachedAuthorizationTokenResponse.AccessToken).ValidTo;
            }

            return await Task.FromResult(_cachedAuthorizationTokenResponse);
        }
    }
}
