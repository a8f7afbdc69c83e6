using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Contracts.TicketStatistics;

namespace Dratavo.HelpDesk.Service.Client
{
    /// <summary>
    /// Client of the ticket service's statistics.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TicketStatisticsServiceClient : BasicConnection, ITicketStatisticsService
    {
        public TicketStatisticsServiceClient(IRestApiConfig config)
        {
            // The connection name differs from the other ticket clients, but the base URI is the
            // same ticket base.
            InitConnectionWithDefaults(config, new RestApiConfigModel
            {
                Name = "TicketStatistics",
                BaseUri = "https://localhost/sotixsight/ticket/",
                PortNumber = 443,
                ApiEndPoints = new List<IEndPointConfig>
                {
                    new EndPointConfigElement { Name = "DeviceStatistics", Path = "statistics/devices/to/tickets" },
                    new EndPointConfigElement { Name = "AssigneeStatistics", Path = "statistics/assignees/to/tickets" }
                }
            });
        }

        /// <summary>
        /// This uses the same endpoint as GetDeviceStatistics. The ids travel as a JSON body
        /// instead of the query string, so a long id list does not lengthen the URL.
        /// </summary>
        public async Task<IEnumerable<TicketStatistic>> GetDeviceStatisticsByPost(IEnumerable<string> ticketIds)
        {
            using (var response = await Connection.HttpPostJsonAsync("DeviceStatistics", ticketIds))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<IEnumerable<TicketStatistic>>();
            }
        }

        /// <summary>
        /// Device and assignee statistics differ only in the endpoint name handed to GetStatistics.
        /// </summary>
        public Task<IEnumerable<TicketStatistic>> GetDeviceStatistics(IEnumerable<string> ticketIds = null, FilterCollection<TicketModel> filter = null, string searchText = null, IEnumerable<string> excludeIds = null, int? take = null, int? skip = null)
        {
            return GetStatistics("DeviceStatistics", ticketIds, filter, searchText, excludeIds, take, skip);
        }

        public Task<IEnumerable<TicketStatistic>> GetAssigneeStatistics(IEnumerable<string> ticketIds = null, FilterCollection<TicketModel> filter = null, string searchText = null, IEnumerable<string> excludeIds = null, int? take = null, int? skip = null)
        {
            return GetStatistics("AssigneeStatistics", ticketIds, filter, searchText, excludeIds, take, skip);
        }

        /// <summary>
        /// This builds the same query as GetTickets without a sort order. The take and skip values
        /// are sent as given, and null is passed straight to AddParam.
        /// </summary>
        private async Task<IEnumerable<TicketStatistic>> GetStatistics(string endPoint, IEnumerable<string> ticketIds, FilterCollection<TicketModel> filter, string searchText, IEnumerable<string> excludeIds, int? take, int? skip)
        {
            var parms = new Dictionary<string, object>();
            QueryParameters.AddCsv(parms, "ticketIds", ticketIds);
            QueryParameters.AddFilter(parms, filter);
            QueryParameters.AddText(parms, "searchText", searchText);
            QueryParameters.AddCsv(parms, "excludeIds", excludeIds);
            AddParam(parms, "take", take);
            AddParam(parms, "skip", skip);
            // endPoint must be one of the two names registered in the constructor.
            using (var response = await Connection.HttpGetAsync(endPoint, parms))
            {
                // The status is checked before the body is read as statistics.
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<IEnumerable<TicketStatistic>>();
            }
        }
    }
}
