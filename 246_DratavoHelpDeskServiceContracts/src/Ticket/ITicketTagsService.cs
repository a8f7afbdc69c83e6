namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using Dratavo.HelpDesk.Framework.Client.Connection;
    using System.Threading.Tasks;
    using System.Collections.Generic;

    /// <summary>
    /// The tag service of the ticket module.
    /// </summary>
    public interface ITicketTagsService : IBasicConnection
    {
        /// <summary>
        /// The tags of each ticket, by ticket id.
        /// </summary>
        Task<IDictionary<string, TagModel[]>> GetTagAssociations(IEnumerable<string> ticketIds);
    }
}
