/*
 * Asynchronous ticket operations that AssistClientAPI implements: authenticate once, then create
 * tickets, search them by device, and change their status.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.IoT.AssistIntegration
{
    public interface IAssistClientAPI
    {
        Task AuthenticateManual(string username, string password, string base64secret, string clientid, string issuer, 
            string certPath, string restApiBase, int groupId);

        Task<string> CreateTicket(string title, string description, string priority, string method,
            Guid reporterPublicId, string status, IEnumerable<string> deviceIds);

        /// <summary>
        /// skip and take are nullable so callers can leave paging unset.
        /// </summary>
        Task<TicketSearchResult> SearchTicketsByDevice(string deviceId, string searchText, string sortProperty, bool sortAsc, int? skip, int? take);

        Task SetTicketStatus(string ticketId, string status);
    }
}
