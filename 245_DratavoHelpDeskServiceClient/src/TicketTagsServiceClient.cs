using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Ticket;

namespace Dratavo.HelpDesk.Service.Client
{
    /// <summary>
    /// Client of the ticket service's tags.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TicketTagsServiceClient : BasicConnection, ITicketTagsService
    {
        public TicketTagsServiceClient(IRestApiConfig config)
        {
            InitConnectionWithDefaults(config, new RestApiConfigModel
            {
                Name = "TicketTags",
                BaseUri = "https://localhost/sotixsight/ticket/",
                PortNumber = 443,
                ApiEndPoints = new List<IEndPointConfig>
                {
                    new EndPointConfigElement { Name = "TagAssociations", Path = "tags/associations" }
                }
            });
        }

        /// <summary>
        /// The body is read as a Dictionary and returned through the IDictionary interface.
        /// </summary>
        public async Task<IDictionary<string, TagModel[]>> GetTagAssociations(IEnumerable<string> ticketIds)
        {
            // The ticket ids are posted as a JSON body, not as query parameters.
            using (var response = await Connection.HttpPostJsonAsync("TagAssociations", ticketIds))
            {
                // A failed status stops the call before the body is read as a dictionary.
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<Dictionary<string, TagModel[]>>();
            }
        }
    }
}
