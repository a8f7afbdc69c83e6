using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Group;

namespace Dratavo.HelpDesk.Service.Client
{
    /// <summary>
    /// Client of the group service.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class GroupServiceClient : BasicConnection, IGroupService
    {
        public GroupServiceClient(IRestApiConfig config)
        {
            // There is a single endpoint with no path argument, and GetGroups sends no filter, so
            // each call fetches whatever full list the service returns.
            InitConnectionWithDefaults(config, new RestApiConfigModel
            {
                Name = "Group",
                BaseUri = "https://localhost/sotixsight/group/",
                PortNumber = 443,
                ApiEndPoints = new List<IEndPointConfig>
                {
                    new EndPointConfigElement { Name = "Groups", Path = "groups" }
                }
            });
        }

        public async Task<IEnumerable<GroupModel>> GetGroups()
        {
            using (var response = await Connection.HttpGetAsync("Groups"))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<IEnumerable<GroupModel>>();
            }
        }
    }
}
