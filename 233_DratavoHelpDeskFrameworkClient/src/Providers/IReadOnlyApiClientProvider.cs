/*
 * Read-only lookup of API client registrations, either listing all of them asynchronously or
 * fetching one by its client identifier.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Models;

namespace Dratavo.HelpDesk.Framework.Client.Providers
{
    public interface IReadOnlyApiClientProvider
    {
        Task<IEnumerable<ApiClientModel>> GetAllAsync();

        Task<ApiClientModel> GetByClientIdAsync(string clientId);
    }
}
