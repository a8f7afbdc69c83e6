using System.Threading.Tasks;
using Dratavo.CloudLink.Abstractions.Data;

namespace Dratavo.CloudLink.Abstractions
{
    /// <summary>
    /// Required in order to return an authorization token.
    /// </summary>
    /// <returns>A <see cref="AuthorizationTokenResponse"/> wrapped in <see cref="Task{TResult}"/>.</returns>
    public delegate Task<AuthorizationTokenResponse> AuthorizationTokenSupplier(string cloudLinkId);
}
