using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Account;

namespace Dratavo.HelpDesk.Service.Client
{
    /// <summary>
    /// Client of the account service's connections to device-management servers.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class McConnectionsServiceClient : BasicConnection, IMcConnectionsService
    {
        public McConnectionsServiceClient(IRestApiConfig config)
        {
            InitConnectionWithDefaults(config, new RestApiConfigModel
            {
                Name = "McConnections",
                BaseUri = "https://localhost/sotixsight/account/",
                PortNumber = 443,
                ApiEndPoints = new List<IEndPointConfig>
                {
                    new EndPointConfigElement { Name = "McConnections", Path = "mcconnections" },
                    new EndPointConfigElement { Name = "McConnection", Path = "mcconnections/{0}" },
                    new EndPointConfigElement { Name = "Refresh", Path = "mcconnections/{0}/refresh" }
                }
            });
        }

        public async Task<IEnumerable<McConnectionModel>> GetMcConnections(IEnumerable<int> mcConnectionIds)
        {
            var parms = new Dictionary<string, object>();
            // A null list sends no parameter, while an empty list sends an empty value. For
            // example, [1, 2] gives "1,2".
            if (mcConnectionIds != null)
            {
                parms["mcConnectionIds"] = string.Join(",", mcConnectionIds.Select(id => id.ToString()));
            }

            using (var response = await Connection.HttpGetAsync("McConnections", parms))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<IEnumerable<McConnectionModel>>();
            }
        }

        public async Task<McConnectionModel> GetMcConnection(int mcConnectionId)
        {
            using (var response = await Connection.HttpGetAsync("McConnection", null, mcConnectionId.ToString()))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<McConnectionModel>();
            }
        }

        public async Task<McConnectionModel> RefreshAsync(int mcConnectionId, IDictionary<string, string> mcTokens)
        {
            // The token dictionary is the JSON body, and the id fills the path. For example, 5
            // gives "mcconnections/5/refresh". The reply is the connection as the service returns
            // it.
            using (var response = await Connection.HttpPostJsonAsync("Refresh", mcTokens, null, mcConnectionId.ToString()))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<McConnectionModel>();
            }
        }
    }
}
