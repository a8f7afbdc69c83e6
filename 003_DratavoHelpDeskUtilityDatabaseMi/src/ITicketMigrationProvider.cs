/*
 * Declares the ticket side of the user-info migration: it reads every incident ticket, then
 * updates one ticket against a set of looked-up users and returns ticket data.
 */
using System.Collections.Generic;
using Dratavo.HelpDesk.Service.Ticket.Database.Interface;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;

namespace Dratavo.HelpDesk.Utility.DatabaseMigration
{
    public interface ITicketMigrationProvider
    {
        IEnumerable<IncidentTicketData> GetAllTickets();

        IncidentTicketData UpdateIncidentTicketUserInfo(IncidentTicketData incidentTicketData, IEnumerable<UserInfoModel> users);
    }
}
