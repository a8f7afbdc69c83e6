/*
 * Asynchronously obtains an access token string and extends no connection base interface.
 */
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;

namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    public interface ISabhaIntegrationService
    {
        Task<string> GetAccessTokenAsync();
    }
}
