using System.Diagnostics.CodeAnalysis;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Security.Models;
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
            InitConnectionWithDefaults(config, new RestApiConfigModel
            {
                Name = "Ticket",
                BaseUri = "https://localhost/sotixsight/ticket/",
                PortNumber = 443
            });
        }
    }
}
