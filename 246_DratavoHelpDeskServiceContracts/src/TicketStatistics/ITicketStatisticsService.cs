namespace Dratavo.HelpDesk.Service.Contracts.TicketStatistics
{
    using Dratavo.HelpDesk.Framework.Client.Connection;
    using Dratavo.HelpDesk.Service.Contracts.Ticket;
    using Dratavo.HelpDesk.Framework.Client.Models;
    using System.Threading.Tasks;
    using System.Collections.Generic;

    /// <summary>
    /// The ticket statistics service of the ticket module.
    /// </summary>
    public interface ITicketStatisticsService : IBasicConnection
    {
        /// <summary>
        /// The number of the tickets associated with each device, keyed by device id.
        /// </summary>
        Task<IEnumerable<TicketStatistic>> GetDeviceStatisticsByPost(IEnumerable<string> ticketIds);

        Task<IEnumerable<TicketStatistic>> GetDeviceStatistics(IEnumerable<string> ticketIds = null, FilterCollection<TicketModel> filter = null, string searchText = null, IEnumerable<string> excludeIds = null, int? take = null, int? skip = null);

        /// <summary>
        /// The number of tickets of each assignee, keyed by user-info id (empty for unassigned tickets).
        /// </summary>
        Task<IEnumerable<TicketStatistic>> GetAssigneeStatistics(IEnumerable<string> ticketIds = null, FilterCollection<TicketModel> filter = null, string searchText = null, IEnumerable<string> excludeIds = null, int? take = null, int? skip = null);
    }
}
