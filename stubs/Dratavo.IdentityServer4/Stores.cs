// Stand-in for Dratavo.IdentityServer4 (IdentityServer4 4.x stores): the client store contract.
using System.Threading.Tasks;
using Dratavo.IdentityServer4.Models;

namespace Dratavo.IdentityServer4.Stores
{
    public interface IClientStore
    {
        Task<Client> FindClientByIdAsync(string clientId);
    }
}
