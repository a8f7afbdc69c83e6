/*
 * Exposes REST endpoints that list, add and remove the watchers of a ticket, keeping watcher
 * records in a separate watcher service and the ticket's own assignee and reporter subscription
 * flags in step with them. Each endpoint checks the "WatchList" feature toggle, then
 * CanModifyTicketWatchList, then applies a token carrying a Service=Watcher claim to the watcher
 * service connection before calling it. After a watcher is added or removed, the ticket data is
 * reread inside a TransactionScope; the assignee or reporter flag is switched when the affected
 * watcher is that person, and otherwise only the ticket's update date is set. Listing also creates
 * missing watcher records for a subscribed assignee or reporter, so a GET can write. The Identity
 * taken from the constructor's principal is shared by token generation and the permission check.
 */
using System;
using System.Linq;
using System.Security;
using System.Web.Http;

namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Controllers
{
    using Dratavo.HelpDesk.Framework.RestApi.Controllers;
    using Dratavo.HelpDesk.Framework.RestApi.Security;
    using Dratavo.HelpDesk.Framework.AccessControl.Providers;
    using Dratavo.HelpDesk.Service.Contracts.Ticket;
    using Dratavo.HelpDesk.Service.Ticket.RestApi.Providers;
    using Dratavo.HelpDesk.Service.Contracts.Watcher;
    using Dratavo.HelpDesk.Framework.Core;
    using Dratavo.HelpDesk.Framework.Security.Clients;
    using System.Security.Claims;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using Dratavo.HelpDesk.Framework.Security.Extensions;
    using Dratavo.HelpDesk.Framework.Security;
    using System.Diagnostics.CodeAnalysis;
    using System.Transactions;
    using Dratavo.HelpDesk.Service.Ticket.Database.Interface;

    /// <summary>
    /// Class-level license and authorization attributes apply to every action here;
    /// GetTicketWatchers and the body-based RemoveTicketWatcher also carry their own
    /// LicenseAuthorize attribute.
    /// </summary>
    [LicenseAuthorize(LicenseStatus.Full)]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "This CA error is being applied incorrectly")]
    [RoutePrefix("")]
    [System.Web.Http.Authorize]
    public class TicketWatchersController : BasicController, ITicketWatchersService
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(TicketWatchersController));

        public ISecurityProvider<TicketModel> SecurityProvider { get; set; }
        public IWatcherService WatcherService { get; set; }
        public ITicketProvider TicketProvider { get; set; }
        /// <summary>
        /// Set only when the constructor gets a non-null principal and stays null otherwise; token
        /// generation and CanModifyTicketWatchList both read it.
        /// </summary>
        public ClaimsIdentity Identity { get; set; }
        public ITokenGenerator TokenGenerator { get; set; }

        public TicketWatchersController(ITicketProvider ticketProvider, IWatcherService watcherSvc, ITokenGenerator tokenGenerator
            , System.Security.Claims.ClaimsPrincipal principal, ISecurityProvider<TicketModel> securityProvider)
        {
            this.WatcherService = watcherSvc;
            this.TicketProvider = ticketProvider;
            this.TokenGenerator = tokenGenerator;
            this.SecurityProvider = securityProvider;
            // The cast requires the principal's identity to be a ClaimsIdentity; any other
            // identity type throws InvalidCastException here.
            if (principal != null)
                Identity = (ClaimsIdentity)principal.Identity;
        }

        [Route("{ticketId}/watchers")]
        [LicenseAuthorize(LicenseStatus.TrialExpired)]
        [HttpGet]
        public async Task<IEnumerable<WatcherModel>> GetTicketWatchers(string ticketId)
        {
            // With the toggle off the endpoint reports not found before tracing or any permission
            // check runs.
            if (!FeatureToggles.IsEnabled("WatchList")) throw new NotFoundException();

            Log.TraceBegin();
            // Filled by CanModifyTicketWatchList; it stays null when the user could not read the
            // ticket but was allowed in as an existing watcher, which skips the backfill below.
            TicketModel ticket;

            //we need the appropriate permissions to see the watcher list, except for assignee and reporters
            if (!CanModifyTicketWatchList(ticketId, out ticket))
                throw new SecurityException("The current user does not have permissions to view the ticket watchers");

            // The token is applied to the watcher service connection before each use, so every
            // call below runs with the Service=Watcher claim.
            WatcherService.Connection.ApplyToken(TokenGenerator.GenerateHelpDeskToken(Identity,
                new Claim("Service", "Watcher")));
            IEnumerable<WatcherModel> watchers = await WatcherService.GetWatchers(ticketId, "ticket");

            //the assignee should always be subscribed to the ticket, even if the ticket was created
            //via email using <AssignTo=""> where the assignee isn't subscribed. they couldn't follow
            //notifications for changed otherwise.
            if (ticket != null)
            {
                // Example: AssigneeId 42, IsAssigneeSubscribed true and no watcher with UserInfoId
                // 42 gives one AddWatcher call, and the returned record is appended to the result.
                if (ticket.AssigneeId.HasValue
                    && ticket.IsAssigneeSubscribed
                    && !watchers.Any(w => w.UserInfoId == ticket.AssigneeId.Value))
                {
                    var watcher = new WatcherModel() { ElementType = "ticket", ElementId = ticketId, UserInfoId = ticket.AssigneeId.Value };
                    watcher = await WatcherService.AddWatcher(watcher);
                    // Concat is deferred, so the returned sequence is the fetched watchers
                    // followed by the added record, evaluated when the caller enumerates it.
                    watchers = watchers.Concat(new[] { watcher });
                }

                // A ReporterId of zero or less is treated as no reporter and skipped.
                if (ticket.ReporterId > 0
                    && ticket.IsReporterSubscribed
                    && !watchers.Any(w => w.UserInfoId == ticket.ReporterId))
                {
                    var watcher = new WatcherModel() { ElementType = "ticket", ElementId = ticketId, UserInfoId = ticket.ReporterId };
                    watcher = await WatcherService.AddWatcher(watcher);
                    watchers = watchers.Concat(new[] { watcher });
                }
            }
            Log.TraceEnd();
            return watchers;
        }

        [ExcludeFromCodeCoverage]
        [HttpPost]
        [Route("{ticketId}/watchers")]
        public async Task<WatcherModel> AddTicketWatcher(string ticketId, WatcherModel newWatcher)
        {
            if (!FeatureToggles.IsEnabled("WatchList")) throw new NotFoundException();

            Log.TraceBegin();
            if (!CanModifyTicketWatchList(ticketId))
                throw new SecurityException("Current user cannot modify watchers on the ticket");
            // The route's ticket id and the "ticket" element type overwrite whatever the request
            // body carried.
            newWatcher.ElementId = ticketId;
            newWatcher.ElementType = "ticket";
            WatcherService.Connection.ApplyToken(TokenGenerator.GenerateHelpDeskToken(Identity,
                new Claim("Service", "Watcher")));

            //by default you should never disable you own notifications, but in D1 case with self-subscribing (WatchList.AddTicketWatcher)
            //it was happening. Watcher subscriptions were not being updated 
            WatcherModel responseWatcher = await WatcherService.AddWatcher(newWatcher);

            // The watcher service call above is outside this scope; the scope wraps only the
            // TicketProvider reads and writes below.
            using (System.Transactions.TransactionScope scope = new TransactionScope())
            {
                IncidentTicketData incidentTicketData = TicketProvider.GetIncidentTicketData(ticketId, true, Operation.Read);
                bool ticketUpdated = false;

                // The assignee flag is switched on only when it is currently off and the watcher
                // returned by the service is the assignee, e.g. assignee 42 unsubscribed and
                // responseWatcher.UserInfoId 42.
                if (!incidentTicketData.IsAssigneeSubscribed)
                {
                    if (incidentTicketData.AssigneeId.HasValue)
                    {
                        if (responseWatcher.UserInfoId == incidentTicketData.AssigneeId.Value)
                        {
                            ticketUpdated = true;
                            TicketProvider.UpdateTicketAssigneeSubscription(ticketId, true);
                        }
                    }
                }


                // Checked independently of the assignee branch, so a user who is both assignee and
                // reporter gets both flags switched on.
                if (!incidentTicketData.IsReporterSubscribed)
                {
                    if (responseWatcher.UserInfoId == incidentTicketData.ReporterId)
                    {
                        ticketUpdated = true;
                        TicketProvider.UpdateTicketReporterSubscription(ticketId, true);
                    }
                }

                // When neither flag changed, only the ticket's update date is set, so every add
                // leads to some ticket write.
                if (!ticketUpdated)
                {
                    TicketProvider.SetTicketUpdateDate(incidentTicketData);
                }

                // Without Complete the scope rolls back the ticket writes when it is disposed.
                scope.Complete();
            }
            Log.TraceEnd();
            return responseWatcher;
        }


        /// <summary>
        /// Removes a watcher from the watcher list
        /// </summary>
        [Route("{ticketId}/watchers/{watcherId}")]
        [HttpDelete]
        [ExcludeFromCodeCoverage]
        public async Task RemoveTicketWatcher(string ticketId, int watcherId)
        {
            if (!FeatureToggles.IsEnabled("WatchList")) throw new NotFoundException();

            Log.TraceBegin();
            if (!CanModifyTicketWatchList(ticketId))
                throw new SecurityException("Current user cannot modify watchers on the ticket");

            WatcherService.Connection.ApplyToken(TokenGenerator.GenerateHelpDeskToken(Identity,
                new Claim("Service", "Watcher")));

            // Single throws when this ticket has no watcher with that id, so an unknown id stops
            // before anything is removed; the record is read first because its UserInfoId is
            // needed after deletion.
            WatcherModel watcher = (await WatcherService.GetWatchers(ticketId, "ticket")).Single(w => w.WatcherId == watcherId);

            await WatcherService.RemoveWatcher(watcherId);

            using (System.Transactions.TransactionScope scope = new TransactionScope())
            {
                IncidentTicketData incidentTicketData = TicketProvider.GetIncidentTicketData(ticketId, true, Operation.Read);
                bool ticketUpdated = false;

                // The reverse of the add case: the flag is switched off only when it is on and the
                // removed watcher is the assignee.
                if (incidentTicketData.IsAssigneeSubscribed)
                {
                    if (incidentTicketData.AssigneeId.HasValue)
                    {
                        if (watcher.UserInfoId == incidentTicketData.AssigneeId.Value)
                        {
                            ticketUpdated = true;
                            TicketProvider.UpdateTicketAssigneeSubscription(ticketId, false);
                        }
                    }
                }

                // Checked independently, so removing a user who is both assignee and reporter
                // clears both flags.
                if (incidentTicketData.IsReporterSubscribed)
                {
                    if (watcher.UserInfoId == incidentTicketData.ReporterId)
                    {
                        ticketUpdated = true;
                        TicketProvider.UpdateTicketReporterSubscription(ticketId, false);
                    }
                }

                if (!ticketUpdated)
                {
                    TicketProvider.SetTicketUpdateDate(incidentTicketData);
                }

                scope.Complete();
            }
            Log.TraceEnd();
        }

        /// <summary>
        /// Removes by watcher body rather than id; the route has no watcherId segment.
        /// </summary>
        [LicenseAuthorize(LicenseStatus.Full)]
        [HttpDelete]
        [Route("{ticketId}/watchers")]
        public async Task RemoveTicketWatcher(string ticketId, WatcherModel watcher)
        {
            if (!FeatureToggles.IsEnabled("WatchList")) throw new NotFoundException();

            Log.TraceBegin();
            if (!CanModifyTicketWatchList(ticketId))
                throw new SecurityException("Current user cannot modify watchers on the ticket");
            // Route values overwrite the body's element fields before the service sees them.
            watcher.ElementId = ticketId;
            watcher.ElementType = "ticket";

            WatcherService.Connection.ApplyToken(TokenGenerator.GenerateHelpDeskToken(Identity,
                new Claim("Service", "Watcher")));

            // Unlike the id overload, no lookup happens first; the subscription checks below use
            // the UserInfoId from the request body.
            await WatcherService.RemoveWatcher(watcher);

            using (System.Transactions.TransactionScope scope = new TransactionScope())
            {
                IncidentTicketData incidentTicketData = TicketProvider.GetIncidentTicketData(ticketId, true, Operation.Read);
                bool ticketUpdated = false;

                if (incidentTicketData.IsAssigneeSubscribed)
                {
                    if (incidentTicketData.AssigneeId.HasValue)
                    {
                        if (watcher.UserInfoId == incidentTicketData.AssigneeId.Value)
                        {
                            ticketUpdated = true;
                            TicketProvider.UpdateTicketAssigneeSubscription(ticketId, false);
                        }
                    }
                }


                if (incidentTicketData.IsReporterSubscribed)
                {
                    if (watcher.UserInfoId == incidentTicketData.ReporterId)
                    {
                        ticketUpdated = true;
                        TicketProvider.UpdateTicketReporterSubscription(ticketId, false);
                    }
                }

                if (!ticketUpdated)
                {
                    TicketProvider.SetTicketUpdateDate(incidentTicketData);
                }

                scope.Complete();
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// Does the current forum user have permission to modify the ticket's watchlist?
        /// </summary>
        public bool CanModifyTicketWatchList(string ticketId)
        {
            TicketModel ticket = null;
            // Convenience overload for callers that only need the permission answer and discard
            // the ticket.
            return CanModifyTicketWatchList(ticketId, out ticket);
        }

        /// <summary>
        /// Does the current forum user have permission to modify the ticket's watchlist?
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters",
            MessageId = "1#", Justification = "This is the only way to both check permissions and return the ticket itself - which requires a permission check")]
        public bool CanModifyTicketWatchList(string ticketId, out TicketModel ticket)
        {
            Log.TraceBegin();
            // Only null is rejected here; an empty id is passed on to the ticket provider.
            if (ticketId == null) throw new ArgumentNullException("ticketId");
            var canModify = false;

            //are we a part of the ticket itself?
            try
            {
                // A readable ticket grants permission; a null result throws NotFoundException,
                // which is not caught and reaches the caller.
                ticket = TicketProvider.GetTicket(ticketId);
                if (ticket == null) throw new NotFoundException();
                canModify = true;
            }
            catch (SecurityException)
            {
                // A SecurityException from the ticket provider is not fatal: permission can still
                // come from being a watcher.
                ticket = null;
            }

            //are we a watcher? e.g. a member of the ticket watch list
            int userInfoId = this.Identity.GetUserInfoId();
            // The short-circuit means IsTicketWatcher is only called when the ticket could not be
            // read.
            canModify = canModify || IsTicketWatcher(ticketId, userInfoId);

            Log.TraceEnd();
            return canModify;
        }

        public bool IsTicketWatcher(string ticketId, int userInfoId)
        {
            Log.TraceBegin();
            if (ticketId == null) throw new ArgumentNullException("ticketId");
            // Applies its own token so it works when called on its own, not only after an endpoint
            // has done so.
            WatcherService.Connection.ApplyToken(TokenGenerator.GenerateHelpDeskToken(Identity,
                new Claim("Service", "Watcher")));

            // Blocks the calling thread on .Result until the watcher list arrives, then tests for
            // a record with the given UserInfoId.
            bool result = WatcherService.GetWatchers(ticketId, "ticket")
                .Result.Any(w => w.UserInfoId == userInfoId);
            Log.TraceEnd();
            return result;
        }
    }
}
