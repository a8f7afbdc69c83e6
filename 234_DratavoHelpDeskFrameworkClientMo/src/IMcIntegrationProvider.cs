/*
 * Asynchronous contract for fetching, updating and deleting integration records through a
 * connection string; lookup takes a string client id and secret hash, while deletion takes a
 * numeric API client id.
 */
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.MobiControl.Models;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl
{
    public interface IMcIntegrationProvider
    {
        Task<McClientIntegrationModel> GetMcIntegrationInfoAsync(string connectionString, string clientId,
            string clientSecretHash, string saAccessUri);

        Task UpdateMcAssociationInfoAsync(string connectionString, string saAccessUrlSuffix, string saAccessUri);

        Task DeleteMcIntegrationInfoAsync(string connectionString, int apiClientId);
    }
}
