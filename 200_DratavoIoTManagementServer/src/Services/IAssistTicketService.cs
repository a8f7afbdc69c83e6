using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using HttpResponseException = System.Web.Http.HttpResponseException;

namespace Dratavo.IoT.ManagementServer.Services
{
    /// <summary>
    /// This service serves to get, create, and update tickets for the Assist feature.
    /// </summary>
    public interface IAssistTicketService
    {
        /// <summary>
        /// Connect to the Assist service and add a ticket.
        /// </summary>
        /// <exception cref="NotFoundException">Thrown when the device is not available.</exception>
        /// <exception cref="HttpResponseException">Thrown when a generic error response code is received.</exception>
        /// <exception cref="UnAuthorizedException">Thrown when an unauthorized error response code is received.</exception>
        Task<string> ConnectAndCreate(ApplicationDbContext context, AssistTicket ticket);

        /// <summary>
        /// Get tickets corresponding to a device. Searchable. Sortable. Pagination available.
        /// </summary>
        /// <param name="context">db context</param>
        /// <param name="deviceId">device id</param>
        /// <param name="query">search query</param>
        /// <param name="sortProperty">sort property</param>
        /// <param name="sortAsc">sort order</param>
        /// <param name="skip">number of tickets to skip</param>
        /// <param name="take">number of tickets to take</param>
        Task<PaginatedItems<AssistTicketView>> ConnectAndGetTicketsForDevice(
            ApplicationDbContext context,
            string deviceId,
            string query,
            string sortProperty,
            bool sortAsc,
            int skip,
            int take);

        /// <summary>
        /// Connect to the assist service and update ticket status.
        /// </summary>
        /// <exception cref="NotFoundException">Thrown when the ticket is not available.</exception>
        /// <exception cref="HttpResponseException">Thrown when a generic error response code is received.</exception>
        /// <exception cref="UnAuthorizedException">Thrown when an unauthorized error response code is received.</exception>
        Task ConnectAndSetStatus(ApplicationDbContext context, string ticketId, string status);

        /// <summary>
        /// Returns a Task with no result, so the health check can only report a problem by faulting
        /// or throwing.
        /// </summary>
        Task CheckHealthStatus(ApplicationDbContext context);

        /// <summary>
        /// Synchronous, unlike the other members. The signature does not say whether it returns
        /// null or throws when no config is enabled, so check the implementation before relying on
        /// either.
        /// </summary>
        AssistConfig GetEnabledAssistConfig(ApplicationDbContext context);
    }
}
