namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Providers
{
    using System;
    using System.Collections.Generic;
    using Contracts.Search;
    using Contracts.Ticket;
    using Framework.Client.Models;
    using Framework.Security;
    using Database.Interface;

    /// <summary>
    /// The tickets of the ticket service, as the controllers and the activities adapter use them.
    /// </summary>
    public interface ITicketProvider
    {
        TicketModel GetTicket(string id);

        /// <summary>
        /// The operation may be null here. The IncidentTicketData overload below requires one.
        /// </summary>
        TicketModel GetTicket(string id, Operation? operation);

        /// <summary>
        /// Returns the database row type rather than TicketModel. SetTicketUpdateDate takes that
        /// same type.
        /// </summary>
        IncidentTicketData GetIncidentTicketData(string id, bool forUpdate);

        IncidentTicketData GetIncidentTicketData(string id, bool forUpdate, Operation operation);

        /// <summary>
        /// A take or skip of zero or less is no limit.
        /// </summary>
        SearchResult<TicketModel> GetTickets(IEnumerable<string> ticketIds, FilterCollection<TicketModel> filter, string searchText, IEnumerable<string> excludeIds = null, SortOrderCollection<TicketModel> order = null, int take = 0, int skip = 0, bool includeDeletedTickets = false);

        /// <summary>
        /// The creator is passed both as a name and as an optional id, matching the CreationUser
        /// and CreationUserId columns.
        /// </summary>
        TicketModel CreateIncidentTicket(DraftTicketModel requestParameters, string creationUser, int? creationUserId);

        void DeleteTicket(string ticketId);

        /// <summary>
        /// The reporter id is required, while UpdateTicketAssigneeId accepts null for the assignee.
        /// </summary>
        TicketModel UpdateTicketReporter(string ticketId, int reporterId);

        TicketModel UpdateTicketAssigneeId(string ticketId, int? assigneeId);

        TicketModel UpdateTicketAssigneeSubscription(string ticketId, bool isAssigneeSubscribed);

        TicketModel UpdateTicketReporterSubscription(string ticketId, bool isReporterSubscribed);

        TicketModel UpdateTicketReportedMethod(string ticketId, string reportedMethod);

        TicketModel UpdateTicketPriority(string ticketId, string priority);

        /// <summary>
        /// The updating user's id may be null.
        /// </summary>
        TicketModel UpdateTicketStatus(string ticketId, string status, int? updateUserId, string note);

        TicketModel UpdateTicketTitle(string ticketId, string title);

        TicketModel UpdateTicketDescription(string ticketId, string description);

        TicketModel UpdateTicketActivity(string ticketId, int activityId);

        void SetTicketUpdateDate(IncidentTicketData ticketData);

        IEnumerable<DeviceAssociationModel> GetAssociatedDevices(string id);

        IEnumerable<DeviceAssociationModel> GetAssociatedDevices(IEnumerable<string> ticketIds, FilterCollection<DeviceAssociationModel> filter, SortOrderCollection<DeviceAssociationModel> order, int take, int skip);

        void AssociateDevice(string id, string deviceId);

        void DisassociateDevice(string id, string deviceId);

        IEnumerable<TicketAssociationModel> GetAssociatedTickets(string id);

        String GetTicketPrefix(int groupId);

        TicketAssociationModel AssociateTicket(string id, TicketAssociationModel newAssociation);

        /// <summary>
        /// Ticket associations are addressed by their int id, whereas device associations use the
        /// device's string id.
        /// </summary>
        void DisassociateTicket(string id, int associationId);

        TicketAssociationModel UpdateTicketAssociation(string id, int ticketAssociationId, string newValue);

        IEnumerable<int> GetFilterCounts(IEnumerable<FilterCollection> filters);
    }
}
