/*
 * Defines a parameterless callback that asynchronously produces the server's authorization token
 * response.
 */
using Dratavo.CloudLink.Abstractions.Data;
using System.Threading.Tasks;

namespace Dratavo.CloudLink.Server
{
    public delegate Task<AuthorizationTokenResponse> ServerAuthorizationTokenSupplier();
}
