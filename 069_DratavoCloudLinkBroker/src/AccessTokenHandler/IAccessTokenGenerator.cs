/*
 * Contract for asynchronously getting an authorization token response for one cloud link id.
 */
using Dratavo.CloudLink.Abstractions.Data;
using System.Threading.Tasks;

namespace Dratavo.CloudLink.Broker.AccessTokenHandler;

public interface IAccessTokenGenerator
{
    Task<AuthorizationTokenResponse> GetToken(string cloudLinkId);
}
