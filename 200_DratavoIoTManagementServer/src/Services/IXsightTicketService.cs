/*
 * Ticket service for Xsight incidents. It refreshes its config and creates tickets from a database
 * context, returns pages of tickets for a device with query and sort options, sets a ticket's
 * status, checks health, and returns the enabled config.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Quartz;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.TaskHelpers.AsyncLocks;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Enums;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.Services.Settings;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Serilog;

namespace Dratavo.IoT.ManagementServer.Services
{
    public interface IXsightTicketService
    {
        void RefreshConfig(ApplicationDbContext context);
        /// <summary>
        /// Takes the incident and the names of the related devices, and returns a string for the
        /// created ticket.
        /// </summary>
        Task<string> Create(ApplicationDbContext context, XsightIncident ticket, IEnumerable<string> deviceNames);
        /// <summary>
        /// skip and take select the page, and sortAsc sets ascending order for sortProperty; query
        /// and sortProperty may be null.
        /// </summary>
        Task<PaginatedItems<XsightIncidentView>> GetTicketsForDevice(string deviceId, string? query, string? sortProperty, bool sortAsc, int skip, int take);
        Task SetStatus(string ticketId, string status);
        Task CheckHealthStatus(ApplicationDbContext context);
        XsightConfig GetEnabledXsightConfig(ApplicationDbContext context);
    }
}
