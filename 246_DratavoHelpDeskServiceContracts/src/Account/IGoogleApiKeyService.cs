/*
 * Fetches a GoogleApiKey asynchronously for a registration code and installation id over a basic
 * connection.
 */
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;

namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    public interface IGoogleApiKeyService : IBasicConnection
    {
        Task<GoogleApiKey> GetKeyAsync(string registrationCode, string installationId);
    }
}
