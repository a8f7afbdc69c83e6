using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Search;
using Dratavo.HelpDesk.Service.Contracts.Ticket;

namespace Dratavo.HelpDesk.Service.Client
{
    /// <summary>
    /// Client of the ticket service.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TicketServiceClient : BasicConnection, ITicketService
    {
        public TicketServiceClient(IRestApiConfig config)
        {
            // All four endpoints share the ticket base URI. "Tickets" has an empty path, so its
            // requests go to the base URI itself.
            InitConnectionWithDefaults(config, new RestApiConfigModel
            {
                Name = "Ticket",
                BaseUri = "https://localhost/sotixsight/ticket/",
                PortNumber = 443,
                ApiEndPoints = new List<IEndPointConfig>
                {
                    new EndPointConfigElement { Name = "Tickets", Path = "" },
                    new EndPointConfigElement { Name = "AssociatedDevices", Path = "devices" },
                    new EndPointConfigElement { Name = "Search", Path = "search" },
                    new EndPointConfigElement { Name = "Count", Path = "count" }
                }
            });
        }

        /// <summary>
        /// Every argument is optional. The strings given to the helpers below become the
        /// query-parameter names.
        /// </summary>
        public async Task<IEnumerable<TicketModel>> GetTickets(bool? includeDeletedTickets = null, IEnumerable<string> ticketIds = null, FilterCollection<TicketModel> filters = null, string searchText = null, IEnumerable<string> excludeIds = null, SortOrderCollection<TicketModel> order = null, int? take = null, int? skip = null)
        {
            var parms = new Dictionary<string, object>();
            AddParam(parms, "includeDeletedTickets", includeDeletedTickets);
            // ticketIds and excludeIds go through the same helper. One list selects tickets and
            // the other leaves them out.
            QueryParameters.AddCsv(parms, "ticketIds", ticketIds);
            QueryParameters.AddFilter(parms, filters);
            QueryParameters.AddText(parms, "searchText", searchText);
            QueryParameters.AddCsv(parms, "excludeIds", excludeIds);
            QueryParameters.AddOrder(parms, order);
            // take and skip are nullable here. In GetAssociatedDevices they are plain ints, so
            // there AddParam always receives a number, and 0 when the caller gives none.
            AddParam(parms, "take", take);
            AddParam(parms, "skip", skip);
            using (var response = await Connection.HttpGetAsync("Tickets", parms))
            {
                // A failed status stops the call before the body is read as tickets.
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<IEnumerable<TicketModel>>();
            }
        }

        public async Task<IEnumerable<DeviceAssociationModel>> GetAssociatedDevices(IEnumerable<string> ticketIds = null, FilterCollection<DeviceAssociationModel> filter = null, SortOrderCollection<DeviceAssociationModel> order = null, int take = 0, int skip = 0)
        {
            var parms = new Dictionary<string, object>();
            QueryParameters.AddCsv(parms, "ticketIds", ticketIds);
            QueryParameters.AddFilter(parms, filter);
            QueryParameters.AddOrder(parms, order);
            // take and skip default to 0 and are never null, unlike GetTickets.
            AddParam(parms, "take", take);
            AddParam(parms, "skip", skip);
            using (var response = await Connection.HttpGetAsync("AssociatedDevices", parms))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<IEnumerable<DeviceAssociationModel>>();
            }
        }
    }
}
