using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Activity;
using Dratavo.HelpDesk.Service.Contracts.Ticket;

namespace Dratavo.HelpDesk.Service.Client
{
    /// <summary>
    /// Client of the ticket service's activity streams.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TicketActivitiesServiceClient : BasicConnection, ITicketActivitiesService
    {
        public TicketActivitiesServiceClient(IRestApiConfig config)
        {
            // The endpoint names in these defaults are the keys the methods pass to Connection, so
            // a renamed endpoint must be renamed at its call too.
            InitConnectionWithDefaults(config, new RestApiConfigModel
            {
                Name = "Ticket",
                BaseUri = "https://localhost/sotixsight/ticket/",
                PortNumber = 443,
                ApiEndPoints = new List<IEndPointConfig>
                {
                    new EndPointConfigElement { Name = "TicketActivities", Path = "{0}/activities" }
                }
            });
        }

        public async Task<IEnumerable<ActivityModel>> GetActivities(string ticketId, FilterCollection<ActivityModel> filters, bool recurseChildren)
        {
            var parms = new Dictionary<string, object>();
            QueryParameters.AddFilter(parms, filters);
            AddParam(parms, "recurseChildren", recurseChildren);
            // The using block disposes the response once its content has been read.
            using (var response = await Connection.HttpGetAsync("TicketActivities", parms, ticketId))
            {
                // The status is checked before reading, so an error body is never read as
                // activities.
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<IEnumerable<ActivityModel>>();
            }
        }
    }
}
