using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.CloudLink.Abstractions.Data;

namespace Dratavo.CloudLink.NetStandard
{
    /// <summary>
    /// Retrieves OAuth2 authorization tokens.
    /// </summary>
    /// <param name="httpClient">The http client.</param>
    /// <param name="request">The request for authorization token.</param>
    /// <returns>
    /// The requested authorization token.
    /// </returns>
    public delegate Task<AuthorizationTokenResponse> RetrieveAuthorizationToken(HttpClient httpClient, AuthorizationTokenRequest request);
}
