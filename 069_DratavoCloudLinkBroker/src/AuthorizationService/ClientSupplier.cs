using Dratavo.IdentityServer4.Models;
using System.Threading.Tasks;

namespace Dratavo.CloudLink.Broker.AuthorizationService
{
    /// <summary>
    /// Finds the token client with the given id; null when there is none.
    /// </summary>
    internal delegate Task<Client> ClientSupplier(string clientId);
}
