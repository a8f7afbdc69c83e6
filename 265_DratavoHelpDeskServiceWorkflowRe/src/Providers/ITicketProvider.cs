using System;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;

namespace Dratavo.HelpDesk.Service.Workflow.RestApi.Providers
{
    /// <summary>
    /// The tickets an inbound e-mail lands in, acted on for the e-mail's sender.
    /// </summary>
    public interface ITicketProvider : IDisposable
    {
        /// <summary>
        /// The ticket the subject names, or null.
        /// </summary>
        Task<TicketModel> GetTicketByEmailSubject(string subject, UserInfoModel user);

        Task<TicketModel> CreateDraftTicket(DraftTicketModel draftTicket, UserInfoModel user);

        Task CreateOpenTicketFromDraft(string ticketId, UserInfoModel user);
    }
}
