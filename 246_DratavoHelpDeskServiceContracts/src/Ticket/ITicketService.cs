namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using Dratavo.HelpDesk.Framework.Client.Connection;
    using Dratavo.HelpDesk.Service.Contracts.Search;
    using Dratavo.HelpDesk.Framework.Client.Models;
    using System.Threading.Tasks;
    using System.Collections.Generic;

    /// <summary>
    /// The ticket service.
    /// </summary>
    public interface ITicketService : IBasicConnection
    {
        /// <summary>
        /// Every argument is optional. take and skip are nullable, so "not given" differs from 0.
        /// </summary>
        Task<IEnumerable<TicketModel>> GetTickets(bool? includeDeletedTickets = null, IEnumerable<string> ticketIds = null, FilterCollection<TicketModel> filters = null, string searchText = null, IEnumerable<string> excludeIds = null, SortOrderCollection<TicketModel> order = null, int? take = null, int? skip = null);

        /// <summary>
        /// take and skip are plain ints defaulting to 0, so 0 is what the service receives when
        /// none is given.
        /// </summary>
        Task<IEnumerable<DeviceAssociationModel>> GetAssociatedDevices(IEnumerable<string> ticketIds = null, FilterCollection<DeviceAssociationModel> filter = null, SortOrderCollection<DeviceAssociationModel> order = null, int take = 0, int skip = 0);
    }
}
