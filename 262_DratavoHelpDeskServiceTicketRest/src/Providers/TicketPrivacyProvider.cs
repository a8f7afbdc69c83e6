/*
 * Handles privacy requests for the ticket service: it moves one user's ticket roles to another
 * user, and it removes a ticket together with its dependent rows. ReplaceUser collects the ids of
 * tickets where the user is assignee, reporter, creator or resolver, loads those tickets once,
 * rewrites each matching field and saves them in one transaction. PurgeTicket resolves a prefixed
 * id, then deletes the ticket's associations, devices and tags before the ticket itself. Both
 * methods do their work synchronously and return an already completed Task. Success stays true in
 * both, and problems appear only as entries in Reasons.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using log4net;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.Providers;
using Dratavo.HelpDesk.Service.Ticket.Database.Interface;
using Dratavo.HelpDesk.Service.Ticket.RestApi.Properties;

namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Providers
{
    public class TicketPrivacyProvider : IBasicPrivacyProvider
    {
        private IIncidentTicketDataWrapper TicketDataProvider { get; set; }

        private ITicketAssociationDataProvider TicketAssociationProvider { get; set; }

        private ITicketDeviceDataWrapper TicketDeviceDataProvider { get; set; }

        private ITicketTagDataProvider TicketTagDataProvider { get; set; }

        public TicketPrivacyProvider(IIncidentTicketDataWrapper ticketDataProvider, ITicketAssociationDataProvider ticketAssociationProvider,
                                     ITicketDeviceDataWrapper ticketDeviceDataProvider, ITicketTagDataProvider ticketTagDataProvider)
        {
            TicketDataProvider = ticketDataProvider;
            TicketAssociationProvider = ticketAssociationProvider;
            TicketDeviceDataProvider = ticketDeviceDataProvider;
            TicketTagDataProvider = ticketTagDataProvider;
        }

        public Task<ResultModel> ReplaceUser(int fromUserId, int toUserId)
        {
            Log.TraceBegin();
            var reasons = new List<string>();
            var resultModel = new ResultModel
                              {
                                  Success = true,
                                  Reasons = reasons
                              };
            Log.Info(@"Privacy Provider modify user info on ticket service");
            // These four queries give the ids of tickets where fromUserId fills each role; a
            // ticket can show up in more than one list.
            var assigneeIds = TicketDataProvider.GetByAssigneeId(fromUserId).Select(t => t.IncidentTicketId);
            var reporterIds = TicketDataProvider.GetByReporterId(fromUserId).Select(t => t.IncidentTicketId);
            var creationIds = TicketDataProvider.GetByCreationUserId(fromUserId).Select(t => t.IncidentTicketId);
            var resoultionIds = TicketDataProvider.GetByResolutionUserId(fromUserId).Select(t => t.IncidentTicketId);
            var allIds = assigneeIds.Concat(reporterIds).Concat(creationIds).Concat(resoultionIds);

            // Distinct loads a ticket only once even if the user holds several roles on it; for
            // example, user 7 as both assignee and reporter on ticket 12 gives ids [12, 12], which
            // become [12].
            var tickets = TicketDataProvider.GetSpecific(allIds.Distinct().ToArray());
            // When nothing matches, the reason is recorded but Success stays true.
            if (tickets!=null && tickets.Any())
            {
                using (var tx = new TransactionScope())
                {
                    foreach (var ticket in tickets)
                    {
                        // Each role is checked on its own, so every role fromUserId holds on a
                        // ticket moves; in the example above, ticket 12 gets toUserId as both
                        // reporter and assignee.
                        if (ticket.ReporterId == fromUserId)
                        {
                            ticket.ReporterId = toUserId;
                        }
                        if (ticket.AssigneeId == fromUserId)
                        {
                            ticket.AssigneeId = toUserId;
                        }
                        if (ticket.CreationUserId == fromUserId)
                        {
                            ticket.CreationUserId = toUserId;
                        }
                        if (ticket.ResolutionUserId == fromUserId)
                        {
                            ticket.ResolutionUserId = toUserId;
                        }
                    }
                    // All changed tickets are saved in one Update call; if it throws, Complete is
                    // skipped and the scope rolls back when it is disposed.
                    TicketDataProvider.Update(tickets);
                    tx.Complete();
                }
            }
            else
            {
                reasons.Add("No Ticket Found");
            }
            Log.TraceEnd();
            return Task.FromResult(resultModel);
        }


        public Task<ResultModel> PurgeTicket(string ticketId)
        {
            Log.TraceBegin();
            var reasons = new List<string>();
            var resultModel = new ResultModel
            {
                Success = true,
                Reasons = reasons
            };
            Log.Info(@"Privacy Provider purge an ticket on ticket service");
            // The id is the prefixed form, so the numeric IncidentTicketId from the loaded row
            // keys all the deletes below.
            var ticket = TicketDataProvider.GetByPrefixedId(ticketId, false);
            if (ticket != null)
            {
                // The dependent rows are removed before the ticket row, so nothing keyed by this
                // IncidentTicketId is left pointing at a deleted ticket.
                TicketAssociationProvider.DeleteByTicketId(ticket.IncidentTicketId);
                TicketDeviceDataProvider.DeleteByTicketId(ticket.IncidentTicketId);
                TicketTagDataProvider.DeleteByTicketId(ticket.IncidentTicketId);
                TicketDataProvider.Delete(ticket.IncidentTicketId);
            }
            else
            {
                // A missing ticket adds the not-found message to Reasons but leaves Success true.
                reasons.Add(Resources.Error_TicketNotFound);
            }
            Log.TraceEnd();
            return Task.FromResult(resultModel);

        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(TicketPrivacyProvider));
    }
}
