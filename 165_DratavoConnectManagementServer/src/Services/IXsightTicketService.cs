/*
 * Ticket service contract. It refreshes config from the database and creates a ticket for named
 * devices, returning a string. It pages a device's tickets by query, sort property and direction,
 * skip and take. It sets a ticket's status, checks health, and returns the enabled config.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services
{
    public interface IXsightTicketService
    {
        void RefreshConfig(ApplicationDbContext context);
        Task<string> Create(ApplicationDbContext context, XsightIncident ticket, IEnumerable<string> deviceNames);
        Task<PaginatedItems<XsightIncidentView>> GetTicketsForDevice(string deviceId, string query, string sortProperty, bool sortAsc, int skip, int take);
        Task SetStatus(string ticketId, string status);
        Task CheckHealthStatus(ApplicationDbContext context);
        XsightConfig GetEnabledXsightConfig(ApplicationDbContext context);
    }
}
