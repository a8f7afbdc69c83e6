namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.Connection;
    using Dratavo.HelpDesk.Framework.Client.Models;
    using Dratavo.HelpDesk.Service.Contracts.Activity;

    /// <summary>
    /// A ticket's activity stream, as the ticket service answers it ("{ticketId}/activities").
    /// </summary>
    public interface ITicketActivitiesService : IBasicConnection
    {
        Task<IEnumerable<ActivityModel>> GetActivities(string ticketId, FilterCollection<ActivityModel> filters, bool recurseChildren);
    }
}
