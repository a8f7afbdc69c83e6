using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.CloudLink.NetStandard;

namespace Dratavo.CloudLink.Broker.AccessTokenHandler;

/// <summary>
/// Gets a client-credentials token from the discovery service's token endpoint.
/// </summary>
public sealed class AccessTokenGenerator : IAccessTokenGenerator
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly DiscoveryServiceConfiguration _configuration;

    public AccessTokenGenerator(IHttpClientFactory httpClientFactory, IOptions<DiscoveryServiceConfiguration> options)
    {
        _httpClientFactory = httpClientFactory;
        // Options are read once here, so later configuration changes are not seen.
        _configuration = options.Value;
    }

    public Task<AuthorizationTokenResponse> GetToken(string cloudLinkId)
    {
        // Each call takes a client from the factory and requests a new token; nothing is cached.
        return AuthorizationTokens.RetrieveMobiControlAuthorizationToken(_httpClientFactory.CreateClient(), new AuthorizationTokenRequest
        {
            AuthorizationEndpoint = _configuration.TokenEndpoint,
            ClientId = _configuration.ClientId,
            Secret = _configuration.ClientSecret,
            Scope = _configuration.Scope
        });
    }
}
