/*
 * Converts between the storage form of a ticket, IncidentTicketData, and the contract form,
 * TicketModel, copying fields one by one. Each direction throws ArgumentNullException on null
 * input.
 */
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Ticket.Database.Interface;
using System;

namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Models
{
    public static class TicketModelExtensions
    {
        /// <summary>
        /// Converts ticket data to ticket model.
        /// </summary>
        /// <param name="ticket">The ticket.</param>
        /// <returns>The ticket model</returns>
        /// <exception cref="System.ArgumentNullException">The ticket cannot be null.</exception>
        public static TicketModel ToModel(this IncidentTicketData ticket)
        {
            if (ticket == null)
            {
                throw new ArgumentNullException("ticket");
            }

            // The contract's TicketId is taken from PrefixedId, the prefixed form of the ticket
            // identifier. IsDeleted is also copied into the model.
            return new TicketModel
            {
                ReporterId = ticket.ReporterId,
                TicketId = ticket.PrefixedId,
                Title = ticket.Title,
                AssigneeId = ticket.AssigneeId,
                Status = ticket.Status,
                Priority = ticket.Priority,
                Description = ticket.Description,
                ReportedMethod = ticket.ReportedMethod,
                CreationDate = ticket.CreationDate,
                CreationUserId = ticket.CreationUserId,
                UpdateDate = ticket.UpdateDate,
                SubmissionDate = ticket.SubmissionDate,
                ResolutionDate = ticket.ResolutionDate,
                ResolutionUserId = ticket.ResolutionUserId,
                ResolutionTargetDate = ticket.ResolutionTargetDate,
                ActivityId = ticket.ActivityId,
                IsDeleted = ticket.IsDeleted,
                IsAssigneeSubscribed = ticket.IsAssigneeSubscribed,
                IsReporterSubscribed = ticket.IsReporterSubscribed,
                GroupId = ticket.GroupId
            };
        }

        /// <summary>
        /// Converts <see cref="TicketModel"/> to <see cref="IncidentTicketData"/>
        /// </summary>
        /// <param name="ticket">The ticket data</param>
        /// <returns>The ticket model</returns>
        /// <exception cref="System.ArgumentNullException">The ticket data cannot be null</exception>
        public static IncidentTicketData ToData(this TicketModel ticket)
        {
            if (ticket == null)
            {
                throw new ArgumentNullException("ticket");
            }

            // No ticket identifier, PrefixedId or IsDeleted is set on the result, so a TicketModel
            // converted here and back does not keep its id. A null Description is stored as an
            // empty string rather than null. The remaining fields, including ActivityId, GroupId
            // and both subscription flags, are copied as they are.
            return new IncidentTicketData
            {
                ReporterId = ticket.ReporterId,
                Title = ticket.Title,
                Status = ticket.Status,
                Priority = ticket.Priority,
                AssigneeId = ticket.AssigneeId,
                Description = ticket.Description ?? string.Empty,
                ReportedMethod = ticket.ReportedMethod,
                CreationDate = ticket.CreationDate,
                CreationUserId = ticket.CreationUserId,
                UpdateDate = ticket.UpdateDate,
                SubmissionDate = ticket.SubmissionDate,
                ResolutionDate = ticket.ResolutionDate,
                ResolutionUserId = ticket.ResolutionUserId,
                ResolutionTargetDate = ticket.ResolutionTargetDate,
                ActivityId = ticket.ActivityId,
                IsReporterSubscribed = ticket.IsReporterSubscribed,
                IsAssigneeSubscribed = ticket.IsAssigneeSubscribed,
                GroupId = ticket.GroupId
            };
        }
    }
}
