/*
 * Serves the ticket operations of the REST service: reading, searching and paging tickets,
 * creating drafts with generated prefixed IDs, editing single fields, soft deletion, and linking
 * tickets to devices and to each other. Operations on one existing ticket first load it through
 * GetTicketById, which hides soft-deleted rows and asks the security provider for the action that
 * matches the operation. Writes run inside a TransactionScope, and most of them publish operation
 * messages on a messenger queue that is flushed only after the scope has been disposed.
 * Single-field edits share UpdateTicketProperty, which takes a delegate that fills a sparse update
 * row and a column mask. Ticket links are stored in one direction only and are turned to each
 * ticket's own view through the supported association names and their inverses.
 */
namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Providers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Security.Claims;
    using System.Transactions;
    using Contracts.Activity;
    using Contracts.Group;
    using Contracts.Search;
    using Contracts.Ticket;
    using Framework.AccessControl.Providers;
    using Framework.Client.Connection;
    using Framework.Client.Models;
    using Framework.Configuration.Providers;
    using Framework.Core;
    using Framework.Messaging;
    using Framework.RestApi.Models;
    using Framework.Security;
    using Framework.Security.Clients;
    using Framework.Security.Extensions;
    using log4net;
    using Database.Interface;
    using Models;
    using Properties;
    
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Needed by the provider")]
    public partial class DefaultTicketProvider : ITicketProvider
    {
        #region Constants

        /// <summary>
        /// Used as ElementType and ElementSource on ticket messages; the two association names
        /// below tag device links and ticket links the same way.
        /// </summary>
        public const string TicketTypeName = "ticket";
        public const string TicketDeviceAssociationTypeName = "device-association";
        public const string TicketLinkAssociationTypeName = "ticket-association";

        /// <summary>
        /// Status strings are compared exactly, so "Draft" with a capital letter never counts as a
        /// draft in the checks below.
        /// </summary>
        private const string DraftStatus = "draft";
        private const string OpenStatus = "open";
        private const string ResolvedStatus = "resolved";
        /// <summary>
        /// CreateIncidentTicket applies these when the request leaves priority or reported method
        /// null. The default priority must also be a key in the SLA targets, or moving the ticket
        /// out of draft later fails in ComputeTicketResolutionTargetDate.
        /// </summary>
        private const string DefaultReportedMethod = "phone";
        private const string DefaultPriority = "minor";
        /// <summary>
        /// These sentinel ids are written into new drafts when no reporter or activity is given.
        /// UpdateTicketStatus treats a reporter of -1 as missing and refuses to leave draft, and
        /// VerifyAndCreateNoteActivity treats an activity id of 0 or less as no activity yet.
        /// </summary>
        private const int    EmptyReporterId = -1;
        private const int EmptyActivityId = -1;

        /// <summary>
        /// Action names handed to the security provider; GetAction maps each Operation value onto
        /// one of them.
        /// </summary>
        private const string ActionViewTicket = "ViewTicket";
        private const string ActionEditTicket = "EditTicket";
        private const string ActionContributeTicket = "ContributeTicket";
        private const string ActionDeleteTicket = "DeleteTicket";
        private const string ActionCreateTicket = "CreateTicket";

        /// <summary>
        /// Counter key shared by every group when the "Groups" toggle is on, so ticket numbers keep
        /// rising across groups even though their prefixes differ.
        /// </summary>
        private const string DefaultTicketPrefix = @"@@TicketCounter";

        #endregion 

        #region Fields

        /// <summary>
        /// A single logger shared by every instance; TraceBegin and TraceEnd bracket most public
        /// calls.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(DefaultTicketProvider));

        #endregion

        #region Delegate Definitions

        /// <summary>
        /// Callback for UpdateTicketProperty. The first argument is the row as loaded for update,
        /// the second the sparse row to fill; the mask passed alongside decides which of its
        /// columns are written.
        /// </summary>
        private delegate void UpdateTicketDataDelegate(IncidentTicketData existingTicket, IncidentTicketData ticketChanges);

        #endregion

        #region Constructors

        /// <summary>
        /// Only the principal is checked for null; every other dependency is stored as given.
        /// Identity becomes null when the principal's identity is not a ClaimsIdentity.
        /// </summary>
        public DefaultTicketProvider(IIncidentTicketDataWrapper ticketDataProvider,
                                     IIncidentTicketIdWrapper ticketIdProvider,
                                     ITicketDeviceDataWrapper ticketDeviceProvider,
                                     ITicketAssociationDataProvider ticketAssociationProvider,
                                     ITagDataProvider tagDataProvider,
                                     ITicketTagDataProvider ticketTagDataProvider,
                                     IConfigurationProviderContainer configurationProviderContainer,
                                     IEnumerable<GroupModel> groups,
                                     ClaimsPrincipal principal,
                                     IMessenger messenger,
                                     IActivityService activityService,
                                     ITokenGenerator tokenGenerator,
                                     ISecurityProvider<TicketModel> securityProvider,
                                     TicketConfig ticketConfig,
                                     int groupId,
                                     int dtcgId)
        {

            // The identity is taken from the principal below, so a null principal is rejected
            // before anything is stored.
            if (principal == null)
            {
                throw new ArgumentNullException("principal");
            }
            
            this.TicketDataProvider = ticketDataProvider;
            this.TicketIdProvider = ticketIdProvider;
            this.TicketDeviceProvider = ticketDeviceProvider;
            this.TicketAssociationProvider = ticketAssociationProvider;
            this.TagDataProvider = tagDataProvider;
            this.TicketTagDataProvider = ticketTagDataProvider;
            this.ConfigurationProviderContainer = configurationProviderContainer;
            this.Groups = groups;
            this.ActivityService = activityService;
            this.TokenGenerator = tokenGenerator;
            // Identity feeds every security check and is the source of the user id stamped on each
            // message.
            this.Identity = principal.Identity as ClaimsIdentity;
            this.TicketConfig = ticketConfig;
            this.SecurityProvider = securityProvider;
            this.GroupId = groupId;
            this.DtcgId = dtcgId;

            // Each link row is stored under the forward name; the inverse name is how the other
            // ticket sees it, so a row "A blockedby B" reads "B blocking A" from B's side.
            this.SupportedAssociationTypes = new List<TicketAssociationType>
                                             {
                                                 new TicketAssociationType {AssociationName = "related"},
                                                 new TicketAssociationType
                                                 {
                                                     AssociationName = "blockedby",
                                                     InverseAssociationName = "blocking"
                                                 },
                                                 new TicketAssociationType
                                                 {
                                                     AssociationName = "resolves",
                                                     InverseAssociationName = "resolvedby"
                                                 }
                                             };
            // Holds every forward and inverse name from the list above, with duplicates removed.
            this.SupportedDependencyTypeNames = SupportedAssociationTypes.Select(type => type.AssociationName)
                                                                         .Union(SupportedAssociationTypes.Select(
                                                                                    type => type.InverseAssociationName))
                                                                         .Distinct()
                                                                         .ToList();
            this.Messenger = messenger;
        }

        #endregion

        #region Properties

        /// <summary>
        /// GroupId selects the configuration for SLA targets and tag rules; DtcgId is given to new
        /// tickets when the "Groups" toggle is on and no group is set.
        /// </summary>
        private int GroupId { get; set; }
        
        private int DtcgId { get; set; }

        private IConfigurationProviderContainer ConfigurationProviderContainer { get; set; }

        private IEnumerable<GroupModel> Groups { get; set; }

        private IIncidentTicketDataWrapper TicketDataProvider { get; set; }
        
        private IIncidentTicketIdWrapper TicketIdProvider { get; set; }

        private ISecurityProvider<TicketModel> SecurityProvider { get; set; }

        private ITicketDeviceDataWrapper TicketDeviceProvider { get; set; }

        private ITicketAssociationDataProvider TicketAssociationProvider { get; set; }

        private IAccessControlResourceProvider<TicketModel> AccessControlTicketProvider { get; set; }

        private TicketConfig TicketConfig { get; set; }

        private ITagDataProvider TagDataProvider { get; set; }
        
        private ITicketTagDataProvider TicketTagDataProvider { get; set; }

        private List<TicketAssociationType> SupportedAssociationTypes { get; set; }

        private List<string> SupportedDependencyTypeNames { get; set; }

        private IMessenger Messenger { get; set; }

        private IActivityService ActivityService { get; set; }

        private ITokenGenerator TokenGenerator { get; set; }

        private ClaimsIdentity Identity { get; set; }

        /// <summary>
        /// Read from the TicketConfig passed at construction, not from the per-group configuration.
        /// </summary>
        private bool UpdateTicketReporterConfigSetting
        {
            get
            {
                return this.TicketConfig.UpdateReporterOnOpenTicket;
            }
        }

        #endregion

        #region Interface Implementations

        /// <summary>
        /// A null operation makes GetTicketById pick the View check, so reading needs ViewTicket.
        /// </summary>
        public TicketModel GetTicket(string id)
        {
            return GetTicket(id, null);
        }
        
        /// <summary>
        /// Returns null, not an error, when the ticket does not exist or is soft-deleted; any
        /// permission refusal comes from the security provider.
        /// </summary>
        public TicketModel GetTicket(string id, Operation? operation)
        {
            Log.TraceBegin();

            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            // Stays null when the lookup finds nothing, and that null is what the caller receives.
            TicketModel model = null;
            var data = this.GetTicketById(id, false, operation);
            if (data != null)
            {
                model = data.ToModel();
            }

            Log.TraceEnd();
            return model;
        }

        /// <summary>
        /// Loading for update checks EditTicket; otherwise ViewTicket is checked.
        /// </summary>
        public IncidentTicketData GetIncidentTicketData(string id, bool forUpdate)
        {
            Operation operation = forUpdate ? Operation.Update : Operation.View;
            return GetIncidentTicketData(id, forUpdate, operation);            
        }
        
        /// <summary>
        /// Returns the raw data row rather than a model; with forUpdate the row is read through the
        /// update path of the data wrapper.
        /// </summary>
        public IncidentTicketData GetIncidentTicketData(string id, bool forUpdate, Operation operation)
        {
            Log.TraceBegin();

            if (id == null)
            {
                throw new ArgumentNullException("id");            
            }

            var data = GetTicketById(id, forUpdate, operation);
            
            Log.TraceEnd();
            return data;
        }

        /// <summary>
        /// Steps run in a fixed order: choose the source, filter, search, exclude, sort, count,
        /// then page. With 25 matches, skip 10 and max 10 the result holds matches 11 to 20 and
        /// Total is 25. A max or skip of 0 or less is ignored.
        /// </summary>
        public SearchResult<TicketModel> GetTickets(IEnumerable<string> ticketIds, FilterCollection<TicketModel> filter, string searchText, IEnumerable<string> excludeIds, SortOrderCollection<TicketModel> sortOrder, int max, int skip, bool includeDeletedTickets)
        {
            Log.TraceBegin();

            IEnumerable<TicketModel> tickets = null;

            // No IDs means every ticket the caller may view, deleted ones included only on
            // request; given IDs are looked up directly, and deleted ones are always left out
            // whatever includeDeletedTickets says.
            if (ticketIds.IsNullOrEmpty())
            {
                Log.Debug("Getting all tickets to return");
                tickets = GetAllTickets(includeDeletedTickets);
            }
            else
            {
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Getting tickets: {0}", string.Join(", ", ticketIds));
                }
                tickets = GetTickets(ticketIds);                
            }

            if ((filter != null) && (filter.Count > 0))
            {                                
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Filtering Tickets By: {0}", filter.ToString());
                }
                
                // The filter runs in memory on models, after the view permission check has already
                // removed tickets.
                tickets = tickets.Where(filter.GetLambdaFunction());
            }

            if (!string.IsNullOrEmpty(searchText))
            {
                // A leading "#" turns the search into a tag lookup, so "#network" looks for the
                // tag titled "network". A bare "#" leaves an empty tag name and falls through to a
                // plain text search for "#".
                var tagFilter = searchText.StartsWith("#", StringComparison.CurrentCulture) ? searchText.Substring(1) : null;

                if (!string.IsNullOrEmpty(tagFilter))
                {
                    Log.DebugFormat("Filtering Tickets by tags: {0}", searchText);
                    tickets = GetTicketsByTagTitle(tagFilter, tickets);
                }
                else
                {
                    Log.DebugFormat("Filtering Tickets by search text: {0}", searchText);
                    // Matches case-insensitively anywhere in the ticket ID, the title or the
                    // description.
                    Func<TicketModel, bool> filterBySearchText = ticket => ticket.TicketId.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                                                                           ticket.Title.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                                                                           ticket.Description.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;                    
                    tickets = tickets.Where(filterBySearchText);
                }                
            }

            if (excludeIds != null && excludeIds.Any())
            {
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Excluding Tickets: {0}", string.Join(", ", excludeIds));    
                }

                // Exclusions ignore case, so excluding "hd-7" also drops "HD-7".
                var excludeIdsLookup = new HashSet<string>(excludeIds, StringComparer.OrdinalIgnoreCase);
                tickets = tickets.Where(ticket => !excludeIdsLookup.Contains(ticket.TicketId));
            }

            // An explicit sort order wins; only without one is a search ordered by the comparer
            // built from the search text, and with neither the source order is kept.
            if (sortOrder != null)
            {
                tickets = sortOrder.Sort(tickets);
            }
            else if (!string.IsNullOrEmpty(searchText))
            {
                var comparer = new Comparers.TicketComparer(searchText);
                tickets = tickets.OrderBy(ticket => ticket, comparer);
            }

            // Materialised once so that counting and paging below do not run the filters again.
            tickets = tickets.ToArray();
            // Total counts every match before skip and take are applied.
            var total = tickets.Count();

            if (skip > 0)
            {
                Log.DebugFormat("Skipping {0} results", skip);
                tickets = tickets.Skip(skip);
            }
            else
            {
                Log.Debug("Not skipping any results");
            }

            if (max > 0)
            {
                Log.DebugFormat("Taking up to {0} results", max);
                tickets = tickets.Take(max);
            }
            else
            {
                Log.Debug("Taking all results");
            }

            Log.TraceEnd();
            return new SearchResult<TicketModel>
                       {
                           Results = tickets.ToList(),
                           Total = total
                       };
        }

        /// <summary>
        /// Builds a draft, gives it a prefixed ID, inserts it, links any devices and optionally
        /// opens it, all in one transaction. Needs CreateTicket permission and a non-blank creation
        /// user name; the name is only checked, never stored.
        /// </summary>
        public TicketModel CreateIncidentTicket(DraftTicketModel requestParameters, string creationUser, int? creationUserId)
        {
            if (string.IsNullOrWhiteSpace(creationUser))
            {
                throw new ArgumentNullException("creationUser");
            }

            // Checked against an empty resource id because no ticket exists yet.
            this.SecurityProvider.EnsureCan(ActionCreateTicket, this.Identity, "Ticket", string.Empty);

            var ticketModel = new TicketModel
                              {
                                  Status = DraftStatus
                              };

            if (creationUserId.HasValue)
            {
                ticketModel.CreationUserId = creationUserId.Value;
            }

            IEnumerable<string> deviceIds;
            
            // A null request gives a blank draft with default priority and reported method and
            // sentinel reporter and activity ids; only a non-null request marks the assignee and
            // reporter as subscribed.
            if (requestParameters == null)
            {
                ticketModel.AssigneeId = null;
                ticketModel.Description = string.Empty;
                ticketModel.Priority = DefaultPriority;
                ticketModel.ReportedMethod = DefaultReportedMethod;
                ticketModel.ReporterId = EmptyReporterId;
                ticketModel.Title = string.Empty;
                ticketModel.ActivityId = EmptyActivityId;
                deviceIds = null;
            }
            else
            {
                ticketModel.AssigneeId = requestParameters.AssigneeId;
                ticketModel.Description = requestParameters.Description ?? string.Empty;
                ticketModel.Priority = requestParameters.Priority ?? DefaultPriority;
                ticketModel.ReportedMethod = requestParameters.ReportedMethod ?? DefaultReportedMethod;
                // A missing reporter or activity id becomes -1, the same sentinel as the
                // null-request path.
                ticketModel.ReporterId = requestParameters.ReporterId.GetValueOrDefault(EmptyReporterId);
                ticketModel.Title = requestParameters.Title ?? string.Empty;
                ticketModel.ActivityId = requestParameters.ActivityId.GetValueOrDefault(EmptyActivityId);
                ticketModel.IsAssigneeSubscribed = true;
                ticketModel.IsReporterSubscribed = true;
                deviceIds = requestParameters.AssociatedDeviceIds;
            }
            //According to the toogle we assign the group to the ticket
            if (FeatureToggles.IsEnabled("Groups"))
            {
                // With the toggle on, a model whose GroupId is 0 gets DtcgId; with it off every
                // ticket goes to group 1.
                if (ticketModel.GroupId == 0)
                {
                    ticketModel.GroupId = this.DtcgId;
                }
            }
            else
            {
                ticketModel.GroupId = 1;
            }

            // Creation and update dates share one UTC timestamp.
            var now = DateTime.Now.ToUniversalTime();
            ticketModel.CreationDate = now;
            ticketModel.UpdateDate = now;
                        
            var data = ticketModel.ToData();
            // The prefix comes from the ticket's group, while the counter key depends on the
            // toggle. Prefix "HD-" with a next count of 42 gives "HD-42". With the toggle off each
            // prefix has its own counter, so two groups with the same prefix draw from the same
            // counter.
            var idPrefix = GetTicketPrefix(data.GroupId);
            //if the toggle is enabled all groups share the default ticket counter
            if (FeatureToggles.IsEnabled("Groups"))
            {
                data.PrefixedId = idPrefix + this.TicketIdProvider.GetNextCountForPrefix(DefaultTicketPrefix);
            }
            else
            {
                data.PrefixedId = idPrefix + this.TicketIdProvider.GetNextCountForPrefix(idPrefix);
            }
            
            ticketModel.TicketId = data.PrefixedId;
            // Messages below go to this queue, which is flushed only after the transaction scope
            // has been disposed; an exception anywhere skips the flush.
            IMessengerQueue queue = this.Messenger.CreateQueue(null);

            // The insert, the Created message, device links and the optional move to open share
            // one transaction. If opening fails, for example because the title is empty, the scope
            // is not completed and its transaction rolls back.
            using (TransactionScope scope = new TransactionScope())
            {
                this.TicketDataProvider.Insert(data);

                // The message carries the draft model as new value and no old value.
                var message = new OperationMessageContent<TicketModel>(ResourceOperation.Add, this.Identity.GetUserInfoId(), data.PrefixedId, TicketTypeName, TicketTypeName, ticketModel, null);

                queue.Publish("Ticket.Created", message);

                if (deviceIds != null)
                {
                    // Duplicates in the request are dropped, and AssociateDevice also skips a
                    // device already linked. Each call builds its queue on this one and opens a
                    // scope that joins the ambient transaction, since TransactionScope defaults to
                    // Required.
                    foreach (var deviceId in deviceIds.Distinct())
                    {
                        this.AssociateDevice(data.PrefixedId, deviceId, queue);
                    }
                }

                // Only the exact lowercase "open" triggers the move; any other requested status
                // leaves the draft as is. The model returned is then the one reloaded by
                // UpdateTicketStatus.
                if ((requestParameters != null) && string.Equals(requestParameters.Status, OpenStatus, StringComparison.Ordinal))
                {
                    ticketModel = this.UpdateTicketStatus(data.PrefixedId, OpenStatus, null, string.Empty, queue);
                }

                scope.Complete();
            }

            queue.Flush();

            return ticketModel;
        }

        /// <summary>
        /// Soft delete: only IsDeleted is set, so the row stays, and every lookup through
        /// GetTicketById treats it as missing from then on.
        /// </summary>
        public void DeleteTicket(string ticketId)
        {
            Log.TraceBegin();

            if (ticketId == null)
            {
                throw new ArgumentNullException("ticketId");
            }

            using (var scope = new TransactionScope())
            {
                // Operation.Delete makes GetTicketById check DeleteTicket; a missing or already
                // deleted ticket yields null.
                var ticketData = this.GetTicketById(ticketId, true, Operation.Delete);
                // Deleting an unknown or already deleted ticket is not an error; it only logs a
                // warning and publishes nothing.
                if (ticketData == null)
                {
                    Log.Warn("Ticket cannot be set as deleted because it is already deleted.");
                }
                else
                {                   
                    // The sparse row holds only the id and the flag; the mask below keeps every
                    // other column as stored.
                    var update = new IncidentTicketData
                                     {
                                         IncidentTicketId = ticketData.IncidentTicketId,
                                         IsDeleted = true
                                     };

                    // The mask lists the columns the update leaves untouched: every column except
                    // IsDeleted.
                    const IncidentTicketDataColumns columns = ~IncidentTicketDataColumns.IsDeleted;
                    this.TicketDataProvider.Update(update, columns);

                    scope.Complete();

                    //Publish Deleted Message
                    var opMessage = new OperationMessageContent<TicketModel>(ResourceOperation.Delete, this.Identity.GetUserInfoId(), ticketId, TicketTypeName, TicketTypeName, null, ticketData.ToModel());
                    // The Deleted message carries the model as it was before the delete and goes
                    // straight to the messenger rather than through a queue.
                    this.Messenger.Publish("Ticket.Deleted", opMessage);
                }
            }
            Log.TraceEnd();
        }

        /// <summary>
        /// Setting a reporter also subscribes them, and drafts accept any reporter. With the
        /// "UpdateReporterOnOpenTickets" toggle on, other statuses accept it only when the config
        /// setting is on and the id is not 0; with the toggle off, only drafts accept it. Toggle
        /// on, setting on, open ticket: reporter 12 passes, reporter 0 is rejected.
        /// </summary>
        public TicketModel UpdateTicketReporter(string ticketId, int reporterId)
        {            
            return this.UpdateTicketProperty(ticketId, 
                IncidentTicketDataColumns.IsReporterSubscribed | IncidentTicketDataColumns.ReporterId, 
                (existingTicket, updateTicket) =>
                {
                    
                    if(FeatureToggles.IsEnabled("UpdateReporterOnOpenTickets"))
                    {
                        if((!UpdateTicketReporterConfigSetting || reporterId == 0) && !string.Equals(DraftStatus, existingTicket.Status))
                        {
                            throw new InvalidInputException(Resources.Error_UpdateReporterInvalid);
                        }
                    }
                    else if(!string.Equals(DraftStatus, existingTicket.Status))
                    {
                        throw new InvalidInputException(Resources.Error_UpdateReporterInvalid);
                    }
                    updateTicket.ReporterId = reporterId;
                    updateTicket.IsReporterSubscribed = true;
                });
        }

        /// <summary>
        /// A null assignee clears the assignment, yet the subscription flag is still set to true.
        /// </summary>
        public TicketModel UpdateTicketAssigneeId(string ticketId, int? assigneeId)
        {
            return this.UpdateTicketProperty(ticketId, 
                IncidentTicketDataColumns.AssigneeId | IncidentTicketDataColumns.IsAssigneeSubscribed, 
                (existingTicket, updateTicket) =>
                {
                    updateTicket.AssigneeId = assigneeId;
                    updateTicket.IsAssigneeSubscribed = true;
                });
        }

        /// <summary>
        /// Subscription changes are written but publish no Ticket.Updated message.
        /// </summary>
        public TicketModel UpdateTicketAssigneeSubscription(string ticketId, bool isAssigneeSubscribed)
        {
            return this.UpdateTicketProperty(ticketId, 
                IncidentTicketDataColumns.IsAssigneeSubscribed, 
                (existingTicket, updateTicket) => updateTicket.IsAssigneeSubscribed = isAssigneeSubscribed,
                doNotPublishUpdate: true);
        }

        public TicketModel UpdateTicketReporterSubscription(string ticketId, bool isReporterSubscribed)
        {
            return this.UpdateTicketProperty(ticketId,
                IncidentTicketDataColumns.IsReporterSubscribed,
                (existingTicket, updateTicket) => updateTicket.IsReporterSubscribed = isReporterSubscribed,
                doNotPublishUpdate: true);
        }

        /// <summary>
        /// Only drafts may change how the ticket was reported.
        /// </summary>
        public TicketModel UpdateTicketReportedMethod(string ticketId, string reportedMethod)
        {
            return this.UpdateTicketProperty(ticketId, 
                IncidentTicketDataColumns.ReportedMethod, (existingTicket, updateTicket) =>
                                                          {
                                                              if (!string.Equals(DraftStatus, existingTicket.Status))
                                                              {
                                                                  throw new InvalidInputException(Resources.Error_UpdateReportedMethodInvalid);
                                                              }

                                                              updateTicket.ReportedMethod = reportedMethod;
                                                          });
        }

        /// <summary>
        /// Both dates are copied from the existing row because they are in the mask, so they keep
        /// their stored values unless changed below. Drafts keep their target date; other tickets
        /// get one recomputed from the submission date and the new priority, so a 09:00 submission
        /// with a 4-hour target gives 13:00.
        /// </summary>
        public TicketModel UpdateTicketPriority(string ticketId, string priority)
        {
            return this.UpdateTicketProperty(ticketId,
                IncidentTicketDataColumns.Priority | IncidentTicketDataColumns.ResolutionTargetDate | IncidentTicketDataColumns.SubmissionDate, 
                (existingTicket, updateTicket) =>
                {
                    updateTicket.SubmissionDate = existingTicket.SubmissionDate;
                    updateTicket.ResolutionTargetDate = existingTicket.ResolutionTargetDate;

                    if (!string.Equals(DraftStatus, existingTicket.Status))
                    {
                        // A non-draft ticket without a submission date takes this update's time as
                        // its submission date.
                        if (!updateTicket.SubmissionDate.HasValue)
                        {
                            updateTicket.SubmissionDate = updateTicket.UpdateDate;
                        }

                        updateTicket.ResolutionTargetDate = ComputeTicketResolutionTargetDate(updateTicket.SubmissionDate.Value, priority);
                    }

                    updateTicket.Priority = priority;
                });
        }

        /// <summary>
        /// Passes no parent queue, so UpdateTicketStatus creates and flushes its own queue.
        /// </summary>
        public TicketModel UpdateTicketStatus(string ticketId, string status, int? updateUserId, string note)
        {
            return this.UpdateTicketStatus(ticketId, status, updateUserId, note, null);
        }

        /// <summary>
        /// An empty or null title is refused once the ticket has left draft; drafts may stay blank.
        /// </summary>
        public TicketModel UpdateTicketTitle(string ticketId, string title)
        {
            return this.UpdateTicketProperty(ticketId, 
                IncidentTicketDataColumns.Title, 
                (existingTicket, updateTicket) =>
                {
                    if (string.IsNullOrEmpty(title) && !string.Equals(DraftStatus, existingTicket.Status))
                    {
                        throw new InvalidInputException(Resources.Error_UpdateTitleInvalid);
                    }
                    updateTicket.Title = title;
                });
        }

        /// <summary>
        /// Any description, including null, is accepted in every status.
        /// </summary>
        public TicketModel UpdateTicketDescription(string ticketId, string description)
        {
            return this.UpdateTicketProperty(ticketId, 
                IncidentTicketDataColumns.Description, 
                (existingTicket, updateTicket) => updateTicket.Description = description);           
        }

        /// <summary>
        /// Loads with Operation.UpdateActivity, which needs ContributeTicket rather than
        /// EditTicket. Only ActivityId is written; no update date is set and no message is
        /// published.
        /// </summary>
        public TicketModel UpdateTicketActivity(string ticketId, int activityId)
        {
            Log.TraceBegin();

            if (ticketId == null)
            {
                throw new ArgumentNullException("ticketId");
            }
            
            using (var scope = new TransactionScope())
            {
                var ticketData = this.GetTicketById(ticketId, true, Operation.UpdateActivity);
                if (ticketData == null)
                {
                    throw new NotFoundException(string.Format(CultureInfo.InvariantCulture, Resources.Error_TicketNotFound, ticketId));
                }

                // The sparse row holds only the id and the new activity id.
                var update = new IncidentTicketData
                {
                    IncidentTicketId = ticketData.IncidentTicketId,
                    ActivityId = activityId
                };
            
                // compute only to updated fields and permissible fields
                const IncidentTicketDataColumns columns = ~IncidentTicketDataColumns.ActivityId;
                this.TicketDataProvider.Update(update, columns);

                scope.Complete();
            }

            // Reloaded with Operation.None, so no second permission check runs.
            var ticket = this.GetTicketById(ticketId, false, Operation.None).ToModel();

            Log.TraceEnd();
            return ticket;
        }

        /// <summary>
        /// Touches only the update date of the given row, with no permission check and no scope of
        /// its own; the callers here invoke it inside their open transaction scope after changing
        /// links.
        /// </summary>
        public void SetTicketUpdateDate(IncidentTicketData ticketData)
        {
            Log.TraceBegin();

            if (ticketData == null)
            {
                throw new ArgumentNullException("ticketData");
            }

            var update = new IncidentTicketData
                         {
                             IncidentTicketId = ticketData.IncidentTicketId,
                             UpdateDate = DateTime.Now.ToUniversalTime()
                         };
            // The mask is built so that UpdateDate is the column left writable.
            var columns = IgnoreUpdateableColumnsExcept(IncidentTicketDataColumns.UpdateDate);
            this.TicketDataProvider.Update(update, columns);

            Log.TraceEnd();
        }

        /// <summary>
        /// The ticket is looked up first to check it exists, is not deleted and may be viewed. The
        /// projection is deferred, but the device rows are fetched during this call.
        /// </summary>
        public IEnumerable<DeviceAssociationModel> GetAssociatedDevices(string id)
        {
            Log.TraceBegin();

            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            var ticket = this.GetTicketById(id, false);
            if (ticket == null)
            {
                throw new NotFoundException(string.Format(CultureInfo.InvariantCulture, Resources.Error_TicketNotFound, id));
            }
            var devices = from deviceAssociation in this.TicketDeviceProvider.GetByTicketId(ticket.IncidentTicketId)
                          select new DeviceAssociationModel(deviceAssociation.DeviceId, id);
            Log.TraceEnd();
            return devices;
        }

        /// <summary>
        /// Unlike the single-ticket overload, no ticket is loaded and no permission is checked.
        /// Null ticketIds means every ticket with devices, and an empty list gives an empty
        /// sequence. Filter, sort, skip and take run in memory, and a take or skip of 0 or less is
        /// ignored.
        /// </summary>
        public IEnumerable<DeviceAssociationModel> GetAssociatedDevices(IEnumerable<string> ticketIds, FilterCollection<DeviceAssociationModel> filter, SortOrderCollection<DeviceAssociationModel> order, int take, int skip)
        {
            Log.TraceBegin();

            IEnumerable<DeviceAssociationModel> devices = null;
            ICollection<TicketDeviceDataWrapper> tickets = new List<TicketDeviceDataWrapper>();

            if (ticketIds == null)
            {
                tickets = this.TicketDeviceProvider.GetAllTicketsWithDevices();
            }
            else
            {
                // Reuses the array when the caller already passed one, so the IDs are enumerated
                // only once.
                var ticketsArray = ticketIds as string[] ?? ticketIds.ToArray();
                if (ticketsArray.Any())
                {
                    tickets = this.TicketDeviceProvider.GetByTicketIds(ticketsArray);
                }
            }

            // A null from the data wrapper leaves the result null rather than empty.
            if (tickets != null)
            {
                devices = tickets.Select(device => device.ToDeviceAssociationModel());

                if (filter != null && filter.Count > 0)
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat("Filtering Tickets/Device Association By: {0}", filter.ToString());
                    }
                    devices = devices.Where(filter.GetLambdaFunction());
                }

                if (order != null)
                {
                    devices = order.Sort(devices);
                }

                if (skip > 0)
                {
                    Log.DebugFormat("Skipping {0} results", skip);
                    devices = devices.Skip(skip);
                }
                else
                {
                    Log.Debug("Not skipping any results");
                }

                if (take > 0)
                {
                    Log.DebugFormat("Taking up to {0} results", take);
                    devices = devices.Take(take);
                }
                else
                {
                    Log.Debug("Taking all results");
                }
            }

            Log.TraceEnd();
            return devices;
        }

        /// <summary>
        /// The public form runs with its own queue, which the private overload flushes at its end.
        /// </summary>
        public void AssociateDevice(string id, string deviceId)
        {
            this.AssociateDevice(id, deviceId, null);
        }
        /// <summary>
        /// Removing a device that is not linked only logs; the transaction still completes and no
        /// message is sent. Device ids are compared exactly, case included.
        /// </summary>
        public void DisassociateDevice(string id, string deviceId)
        {
            Log.TraceBegin();

            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            if (deviceId == null)
            {
                throw new ArgumentNullException("deviceId");
            }

            var queue = this.Messenger.CreateQueue(null);
            using (var scope = new TransactionScope())
            {
                // Loaded for update, so EditTicket is checked.
                var ticket = this.GetTicketById(id, true);
                if (ticket == null)
                {
                    throw new NotFoundException(string.Format(CultureInfo.InvariantCulture, Resources.Error_TicketNotFound, id));
                }
                //Find association
                var existingLink = this.TicketDeviceProvider.GetByTicketId(ticket.IncidentTicketId).FirstOrDefault(association => string.Equals(deviceId, association.DeviceId));
                if (existingLink == null)
                {
                    Log.InfoFormat("Ticket {0} is not associated with device {1}", id, deviceId);
                }
                else
                {
                    // The link row is deleted by its own id, and the ticket's update date is set
                    // in the same transaction.
                    this.TicketDeviceProvider.Delete(existingLink.TicketDeviceId);
                    SetTicketUpdateDate(ticket);
                    // For device links the element id is the ticket's prefixed id, not a link id.
                    var opMessage = new OperationMessageContent<object>
                    {
                        Operation = ResourceOperation.Delete,
                        ElementId = ticket.PrefixedId,
                        ElementType = TicketDeviceAssociationTypeName,
                        ElementSource = TicketTypeName,
                        UserId = Identity.GetUserInfoId(),
                        OldValue = new DeviceAssociationModel(deviceId, id)
                    };
                    queue.Publish("Ticket.Association.Device.Deleted", opMessage);
                }
                scope.Complete();
            }
            queue.Flush();

            Log.TraceEnd();
        }       

        /// <summary>
        /// Returns each link as seen from this ticket; GetTicketAssociations drops links to deleted
        /// or unviewable tickets.
        /// </summary>
        public IEnumerable<TicketAssociationModel> GetAssociatedTickets(string id)
        {
            Log.TraceBegin();

            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            var ticket = this.GetTicketById(id, false);
            if (ticket == null)
            {
                throw new NotFoundException(string.Format(CultureInfo.InvariantCulture, Resources.Error_TicketNotFound, id));
            }

            var associations = this.GetTicketAssociations(ticket.IncidentTicketId);

            Log.TraceEnd();
            return associations;
        }

        /// <summary>
        /// Returns the configured prefix for the group, or derives one from the group name and
        /// saves it to that group's configuration so later calls reuse it. Two or more words give
        /// their first letters ("Help Desk" gives "HD-"), one word its first two letters ("support"
        /// gives "SU-"), and a one-letter name "X" gives "X-".
        /// </summary>
        public String GetTicketPrefix(int groupId)
        {
            var configurationProvider = this.ConfigurationProviderContainer.GetConfigurationProvider(groupId);
            var ticketConfig = configurationProvider.ReadConfiguration<TicketConfig>();

            var prefix = string.Empty;
            // A stored empty string is still non-null and is returned as is.
            if (ticketConfig.TicketIdPrefixString != null)
            {
                prefix = ticketConfig.TicketIdPrefixString;
            }
            else
            {
                // Group 0 is named after group 1, while the configuration read and written is
                // still the one fetched for group 0.
                if (groupId == 0)
                {
                    groupId = 1;
                }
                // The name is split on single spaces only; First throws when no group has the id.
                string[] groupNames = this.Groups.Where(x => x.GroupId == groupId).ToList().First().GroupName.Split(' ');

                if (groupNames.Length > 1)
                {
                    prefix = groupNames[0][0].ToString(CultureInfo.InvariantCulture).ToUpperInvariant() +
                             groupNames[1][0].ToString(CultureInfo.InvariantCulture).ToUpperInvariant() + "-";
                }
                else if (groupNames[0].Length > 1)
                {
                    prefix = groupNames[0][0].ToString(CultureInfo.InvariantCulture).ToUpperInvariant() +
                             groupNames[0][1].ToString(CultureInfo.InvariantCulture).ToUpperInvariant() + "-";
                }
                else if (groupNames[0].Length == 1)
                {
                    prefix = groupNames[0].ToString(CultureInfo.InvariantCulture).ToUpperInvariant() + "-";
                }

                // An empty name leaves the prefix empty, and that empty string is saved, so later
                // calls return it straight from the configuration.
                ticketConfig.TicketIdPrefixString  = prefix;
                configurationProvider.UpdateConfiguration(ticketConfig);
            }

            return prefix;
        }

        /// <summary>
        /// Checks the request before the transaction: a target id is given, it is not this ticket
        /// (ignoring case), and it names an existing non-deleted ticket. Then one row is inserted
        /// in forward form and two Created messages go out, one for each ticket.
        /// </summary>
        public TicketAssociationModel AssociateTicket(string id, TicketAssociationModel newAssociation)
        {
            Log.TraceBegin();

            Dictionary<string, int> mappedAssociatedTicketIds = null;

            TicketAssociationModel[] newTicketAssociations = null;

            if (newAssociation != null)
            {
                newTicketAssociations = new TicketAssociationModel[] { newAssociation };

                if (!newTicketAssociations.IsNullOrEmpty())
                {
                    // Maps prefixed id to internal id for non-deleted tickets; its keys are in
                    // stored form, so the existence check compares ids exactly, case included.
                    mappedAssociatedTicketIds = BuildTicketIdMap(newTicketAssociations.Select(linkedTicket => linkedTicket.AssociatedTicketId));

                    ValidateNewTicketAssociations(id, newTicketAssociations, mappedAssociatedTicketIds);
                }
            }
            else
            {
                throw new ArgumentNullException("newAssociation");
            }

            var queue = this.Messenger.CreateQueue(null);

            using (var scope = new TransactionScope())
            {
                // The source ticket needs EditTicket; the target ticket gets no permission check.
                var ticket = this.GetTicketById(id, true);
                if (ticket == null)
                {
                    throw new NotFoundException(string.Format(CultureInfo.InvariantCulture, Resources.Error_TicketNotFound, id));
                }

                if (newTicketAssociations != null)
                {
                    foreach (var currentAssociation in newTicketAssociations)
                    {
                        // May swap the ends when the request uses an inverse name, but the
                        // messages below keep the request's own type.
                        var associationData = CreateTicketAssociationData(ticket.IncidentTicketId, currentAssociation, mappedAssociatedTicketIds);

                        this.TicketAssociationProvider.Insert(associationData);

                        // The id read back from the inserted row is copied onto the request model,
                        // which is also what this method returns.
                        currentAssociation.TicketAssociationId = associationData.TicketAssociationId;

                        var opMessage = new OperationMessageContent<object>
                        {
                            Operation = ResourceOperation.Add,
                            ElementId = associationData.TicketAssociationId.ToString(CultureInfo.InvariantCulture),
                            ParentId = ticket.PrefixedId,
                            ElementType = TicketLinkAssociationTypeName,
                            ElementSource = TicketTypeName,
                            UserId = Identity.GetUserInfoId(),
                            NewValue = currentAssociation
                        };
                        queue.Publish("Ticket.Association.Ticket.Created", opMessage);
                        //Inverse association
                        opMessage = new OperationMessageContent<object>
                            {
                                Operation = ResourceOperation.Add,
                                ElementId = associationData.TicketAssociationId.ToString(CultureInfo.InvariantCulture),
                                ParentId = currentAssociation.AssociatedTicketId,
                                ElementType = TicketLinkAssociationTypeName,
                                ElementSource = TicketTypeName,
                                UserId = Identity.GetUserInfoId(),
                                NewValue = new TicketAssociationModel
                                    {
                                        AssociatedTicketId = ticket.PrefixedId,
                                        AssociationType = GetInverseAssociationName(currentAssociation.AssociationType),
                                        TicketAssociationId = currentAssociation.TicketAssociationId
                                    },
                            };
                        // The second message is parented on the other ticket with the inverse
                        // type, so a request "blockedby HD-9" on HD-3 tells HD-9 that it is
                        // "blocking HD-3".
                        queue.Publish("Ticket.Association.Ticket.Created", opMessage);
                    }

                    // The update date is set on the source ticket only.
                    this.SetTicketUpdateDate(ticket);
                }
                scope.Complete();
            }
            queue.Flush();

            Log.TraceEnd();
            return newAssociation;
        }

        /// <summary>
        /// An association id not found among this ticket's links is ignored without error, but the
        /// ticket's update date is still set. A found link is announced to both ends before its row
        /// is deleted.
        /// </summary>
        public void DisassociateTicket(string id, int associationId)
        {
            Log.TraceBegin();

            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            var queue = this.Messenger.CreateQueue(null);
            using (var scope = new TransactionScope())
            {
                var ticket = this.GetTicketById(id, true);
                if (ticket == null)
                {
                    throw new NotFoundException(string.Format(CultureInfo.InvariantCulture, Resources.Error_TicketNotFound, id));
                }

                // Only links involving this ticket are searched, so an id belonging to another
                // pair of tickets is left alone.
                var existingLink = TicketAssociationProvider.GetByTicketId(ticket.IncidentTicketId).FirstOrDefault(link => link.TicketAssociationId == associationId);

                if (existingLink != null)
                {
                    var opMessage = new OperationMessageContent<object>
                    {
                        Operation = ResourceOperation.Delete,
                        ElementId =  existingLink.TicketAssociationId.ToString(CultureInfo.InvariantCulture),
                        ParentId = existingLink.SourceIncidentPrefixedId,
                        ElementType = TicketLinkAssociationTypeName,
                        ElementSource = TicketTypeName,
                        UserId = Identity.GetUserInfoId(),
                        OldValue = new TicketAssociationModel { AssociatedTicketId = existingLink.DestinationIncidentPrefixedId, AssociationType = existingLink.AssociationType, TicketAssociationId = existingLink.TicketAssociationId }
                    };
                    queue.Publish("Ticket.Association.Ticket.Deleted", opMessage);

                    // The second message reverses the view: parented on the destination, pointing
                    // at the source, with the inverse type.
                    opMessage = new OperationMessageContent<object>
                    {
                        Operation = ResourceOperation.Delete,
                        ElementId = existingLink.TicketAssociationId.ToString(CultureInfo.InvariantCulture),
                        ParentId = existingLink.DestinationIncidentPrefixedId,
                        ElementType = TicketLinkAssociationTypeName,
                        ElementSource = TicketTypeName,
                        UserId = Identity.GetUserInfoId(),
                        OldValue = new TicketAssociationModel { AssociatedTicketId = existingLink.SourceIncidentPrefixedId, AssociationType = GetInverseAssociationName(existingLink.AssociationType), TicketAssociationId = existingLink.TicketAssociationId }
                    };
                    queue.Publish("Ticket.Association.Ticket.Deleted", opMessage);

                    // The row is deleted after both messages are published to the queue, within
                    // the same transaction.
                    TicketAssociationProvider.Delete(existingLink.TicketAssociationId);
                }

                this.SetTicketUpdateDate(ticket);

                scope.Complete();
            }
            queue.Flush();

            Log.TraceEnd();
        }

        /// <summary>
        /// newValue is the type as seen from ticket id. The row is rewritten in forward form, both
        /// tickets get a new update date and an Updated message from their own side, and the
        /// returned model is from the side of id. With row "A blockedby B" and a call on B with
        /// "resolves", the row becomes "B resolves A".
        /// </summary>
        public TicketAssociationModel UpdateTicketAssociation(string id, int ticketAssociationId, string newValue)
        {
            Log.TraceBegin();

            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            if (newValue == null)
            {
                throw new ArgumentNullException("newValue");
            }

            TicketAssociationModel newValueModel = null;
            
            var queue = this.Messenger.CreateQueue(null);
            using (var scope = new TransactionScope())
            {
                // Needs EditTicket on the targeted ticket.
                var sourceTicket = this.GetTicketById(id, true);
                if (sourceTicket == null)
                {
                    throw new NotFoundException(string.Format(CultureInfo.InvariantCulture, Resources.Error_TicketNotFound, id));
                }

                var existingTicketAssociations = TicketAssociationProvider.GetByTicketId(sourceTicket.IncidentTicketId);

                // The link must involve the targeted ticket; otherwise NotFoundException follows
                // the copy below.
                var associationChanges = existingTicketAssociations.FirstOrDefault(association => association.TicketAssociationId == ticketAssociationId);

                // This copy is taken before any field is changed. The OldValue of both Updated
                // messages is built from it, so it must stay ahead of the edits below; only a swap
                // of the ends turns it too.
                var oldAssociationModel = associationChanges == null ? null : associationChanges.ShallowCopy<TicketAssociationData, TicketAssociationData>(); 

                if (associationChanges == null)
                {
                    throw new NotFoundException(Resources.Error_TicketAssociationNotFound);
                }

                // The columns the update leaves unchanged: none, so the new type and any swapped
                // ends are written.
                const TicketAssociationDataColumns dataColumns = TicketAssociationDataColumns.None;

                IncidentTicketData destinationTicket;

                // Source Ticket is the targeted ticket, Destination Ticket is the linked ticket
                if (associationChanges.DestinationIncidentTicketId == sourceTicket.IncidentTicketId)
                {
                    // The targeted ticket is the row's destination, so the new type is given from
                    // the other side and is inverted to match the stored direction; in the example
                    // "resolves" becomes "resolvedby".
                    associationChanges.AssociationType = GetInverseAssociationName(newValue);
                    // The other ticket is loaded for update without a permission check; if it is
                    // deleted this is null and only its update date is skipped.
                    destinationTicket = GetTicketById(associationChanges.SourceIncidentPrefixedId, true, Operation.None);
                }
                else
                {
                    associationChanges.AssociationType = newValue;
                    destinationTicket = GetTicketById(associationChanges.DestinationIncidentPrefixedId, true, Operation.None);                    
                }

                // Whenever the type matches a supported name, the stored type ends up a forward
                // name; an unknown name is stored as given with the ends unchanged. In the example
                // "resolvedby" is an inverse name, so the branch below swaps the ends.
                var type = SupportedAssociationTypes.FirstOrDefault(assocType => string.Equals(associationChanges.AssociationType, assocType.AssociationName, StringComparison.OrdinalIgnoreCase));
                if (type != null)
                {
                    associationChanges.AssociationType = type.AssociationName; // this potentially fixes casing of the new value
                }
                else
                {
                    type = SupportedAssociationTypes.FirstOrDefault(assocType => string.Equals(associationChanges.AssociationType, assocType.InverseAssociationName, StringComparison.OrdinalIgnoreCase));
                    if (type != null)
                    {
                        // This potentially fixes casing of the new value and switches the direction of the association
                        int temp = associationChanges.SourceIncidentTicketId;
                        associationChanges.SourceIncidentTicketId = associationChanges.DestinationIncidentTicketId;
                        associationChanges.DestinationIncidentTicketId = temp;

                        associationChanges.AssociationType = type.AssociationName;

                        string tempPrefixId = associationChanges.SourceIncidentPrefixedId;
                        associationChanges.SourceIncidentPrefixedId = associationChanges.DestinationIncidentPrefixedId;
                        associationChanges.DestinationIncidentPrefixedId = tempPrefixId;

                        // The old copy is turned the same way, so the OldValue of each message
                        // below is still the link as the ticket of that message saw it.
                        oldAssociationModel.SourceIncidentPrefixedId = associationChanges.SourceIncidentPrefixedId;
                        oldAssociationModel.DestinationIncidentPrefixedId = associationChanges.DestinationIncidentPrefixedId;
                        oldAssociationModel.AssociationType = GetInverseAssociationName(oldAssociationModel.AssociationType);
                    }
                }

                // The row is written in whatever direction the steps above left it.
                TicketAssociationProvider.Update(associationChanges, dataColumns);

                SetTicketUpdateDate(sourceTicket);

                if (destinationTicket != null)
                {
                    SetTicketUpdateDate(destinationTicket);
                }

                var opMessage = new OperationMessageContent<object>
                    {
                        Operation = ResourceOperation.Update,
                        ElementId = associationChanges.TicketAssociationId.ToString(CultureInfo.InvariantCulture),
                        ParentId = associationChanges.SourceIncidentPrefixedId,
                        ElementType = TicketLinkAssociationTypeName,
                        ElementSource = TicketTypeName,
                        UserId = Identity.GetUserInfoId(),
                        NewValue = new TicketAssociationModel
                        {
                            AssociatedTicketId = associationChanges.DestinationIncidentPrefixedId,
                            AssociationType = associationChanges.AssociationType,
                            TicketAssociationId = associationChanges.TicketAssociationId
                        },
                        OldValue = new TicketAssociationModel
                        {
                            AssociatedTicketId = oldAssociationModel.DestinationIncidentPrefixedId,
                            AssociationType = oldAssociationModel.AssociationType,
                            TicketAssociationId = oldAssociationModel.TicketAssociationId
                        }
                    };
                // In the example B receives new "resolves A" and old "blocking A", both seen from
                // B.
                queue.Publish("Ticket.Association.Ticket.Updated", opMessage);

                //Inverse association
                opMessage = new OperationMessageContent<object>
                    {
                        Operation = ResourceOperation.Update,
                        ElementId = associationChanges.TicketAssociationId.ToString(CultureInfo.InvariantCulture),
                        ParentId = associationChanges.DestinationIncidentPrefixedId,
                        ElementType = TicketLinkAssociationTypeName,
                        ElementSource = TicketTypeName,
                        UserId = Identity.GetUserInfoId(),
                        NewValue = new TicketAssociationModel
                        {
                            AssociatedTicketId = associationChanges.SourceIncidentPrefixedId,
                            AssociationType = GetInverseAssociationName(associationChanges.AssociationType),
                            TicketAssociationId = associationChanges.TicketAssociationId
                        },
                        OldValue = new TicketAssociationModel
                        {
                            AssociatedTicketId = oldAssociationModel.SourceIncidentPrefixedId,
                            AssociationType = GetInverseAssociationName(oldAssociationModel.AssociationType),
                            TicketAssociationId = oldAssociationModel.TicketAssociationId
                        }
                    };
                // In the example A receives new "resolvedby B" and old "blockedby B", both seen
                // from A.
                queue.Publish("Ticket.Association.Ticket.Updated", opMessage);

                scope.Complete();

                newValueModel = new TicketAssociationModel { TicketAssociationId = associationChanges.TicketAssociationId };

                // The returned model is from the targeted ticket's side; in the example the source
                // is B, so it reads "resolves A".
                if (associationChanges.SourceIncidentTicketId == sourceTicket.IncidentTicketId)
                {
                    newValueModel.AssociatedTicketId = associationChanges.DestinationIncidentPrefixedId;
                    newValueModel.AssociationType = associationChanges.AssociationType;
                }
                else
                {
                    newValueModel.AssociatedTicketId = associationChanges.SourceIncidentPrefixedId;
                    newValueModel.AssociationType = GetInverseAssociationName(associationChanges.AssociationType);
                }
            }

            queue.Flush();

            Log.TraceEnd();

            return newValueModel;
        }

        /// <summary>
        /// All non-deleted tickets the caller may view are loaded once, and each filter is counted
        /// against that same list, giving one count per filter in the given order. Three filters
        /// give three counts.
        /// </summary>
        public IEnumerable<int> GetFilterCounts(IEnumerable<FilterCollection> filters)
        {
            if (filters == null)
            {
                throw new ArgumentNullException("filters");
            }

            var tickets = GetAllTickets(false);

            var results = new List<int>();

            foreach (var filterCollection in filters)
            {
                // An empty filter counts every loaded ticket.
                if (filterCollection.Count == 0)
                {
                    results.Add(tickets.Count);
                    continue;
                }

                // The untyped filter is wrapped as a ticket filter so it can be compiled to a
                // predicate.
                var typedFilters = new FilterCollection<TicketModel>(filterCollection);

                var lambdaFunction = typedFilters.GetLambdaFunction();

                results.Add(tickets.Count(lambdaFunction));
            }           
            return results;
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Checks run in order: a missing target id, a link to the ticket itself, then any target
        /// absent from the map of existing non-deleted tickets; each failure throws
        /// InvalidInputException.
        /// </summary>
        private static void ValidateNewTicketAssociations(string ticketId,
                                                          TicketAssociationModel[] newTicketAssociations,
                                                          Dictionary<string, int> mappedAssociatedTicketIds)
        {
            if (newTicketAssociations.Any(link => string.IsNullOrEmpty(link.AssociatedTicketId)))
            {
                throw new InvalidInputException(Resources.Error_AssociationWithNoTicket);
            }

            if (newTicketAssociations.Any(linkedTicket => string.Equals(linkedTicket.AssociatedTicketId, ticketId, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidInputException(Resources.Error_AssociationSelf);
            }

            if (newTicketAssociations.Select(association => association.AssociatedTicketId).Distinct().Except(mappedAssociatedTicketIds.Keys).Any())
            {
                throw new InvalidInputException(Resources.Error_MissingAssociationTicket);
            }
        }

        /// <summary>
        /// Compares the ticket ids of each row as a set, so reversed ends count as the same pair:
        /// {5, 9} against {9, 5} gives false, {5, 9} against {5, 7} gives true.
        /// </summary>
        private static bool AreAssociationTicketsDifferent(TicketAssociationData existingAssociationData, TicketAssociationData updatedAssociationData)
        {
            var existingTicketIds = new[]
                                    {
                                        existingAssociationData.SourceIncidentTicketId,
                                        existingAssociationData.DestinationIncidentTicketId
                                    };

            var updatedTicketIds = new[]
                                   {
                                       updatedAssociationData.SourceIncidentTicketId,
                                       updatedAssociationData.DestinationIncidentTicketId
                                   };

            return existingTicketIds.Except(updatedTicketIds).Any();
        }

        /// <summary>
        /// Deleted rows are dropped unless requested, and a null IsDeleted counts as not deleted.
        /// The list is materialised before the per-ticket ViewTicket check, which runs on models.
        /// </summary>
        private List<TicketModel> GetAllTickets(bool includeDeletedTickets)
        {
            return this.TicketDataProvider.GetAll().Where(ticket => 
                                    {
                                        if (includeDeletedTickets)
                                        {
                                            return true;
                                        }
                                        return ticket.IsDeleted != true;
                                    })
                                    .Select(data => data.ToModel())
                                    .ToList()
                                    .Where(ticket => this.SecurityProvider.Can(ActionViewTicket, this.Identity, "Ticket", ticket))
                                    .ToList();
        }

        /// <summary>
        /// Duplicate IDs are collapsed and an empty list throws ArgumentException. IDs that do not
        /// exist, are deleted or cannot be viewed are left out silently, so the result can be
        /// shorter than the request.
        /// </summary>
        private IEnumerable<TicketModel> GetTickets(IEnumerable<string> ticketIds)
        {
            Log.TraceBegin();

            if (ticketIds == null)
            {
                throw new ArgumentNullException("ticketIds");
            }

            var ids = ticketIds.Distinct().ToArray();
            if (ids.Length == 0)
            {
                throw new ArgumentException("No IDs specified", "ticketIds");
            }
            var tickets = this.TicketDataProvider.GetSpecificPrefixedIds(ids).Where(ticket => ticket.IsDeleted != true)
                                                                             .Select(data => data.ToModel())
                                                                             .ToList()
                                                                             .Where(ticket => this.SecurityProvider.Can(ActionViewTicket, this.Identity, "Ticket", ticket))
                                                                             .ToList();    
            Log.TraceEnd();
            return tickets;
        }

        /// <summary>
        /// Collapses duplicate association ids and deletes them in a single call; null or empty
        /// input does nothing.
        /// </summary>
        private void DeleteTicketAssociations(TicketAssociationModel[] deletedTicketAssociations)
        {
            if (!deletedTicketAssociations.IsNullOrEmpty())
            {
                var ticketIdsToDelete = deletedTicketAssociations.Select(association => association.TicketAssociationId.Value)
                                                                 .Distinct()
                                                                 .ToArray();

                TicketAssociationProvider.Delete(ticketIdsToDelete);
            }
        }

        /// <summary>
        /// Each requested link is rebuilt in forward form and matched by association id to an
        /// existing row of this ticket; requests with no matching row are ignored. A row whose pair
        /// of tickets changed throws, a row is queued only if its type changed (ignoring case) or
        /// its direction flipped, and all queued rows are written in one call.
        /// </summary>
        private void UpdateTicketAssociations(TicketAssociationModel[] updatedTicketAssociations, IncidentTicketData existingTicket)
        {
            if (!updatedTicketAssociations.IsNullOrEmpty())
            {
                var existingTicketAssociations = TicketAssociationProvider.GetByTicketId(existingTicket.IncidentTicketId);

                var associationUpdates = new List<TicketAssociationData>();

                var mappedAssocaitedTicketIds = BuildTicketIdMap(updatedTicketAssociations.Select(linkedTicket => linkedTicket.AssociatedTicketId));

                foreach (var currentNewAssociation in updatedTicketAssociations)
                {
                    var updatedAssociationData = CreateTicketAssociationData(existingTicket.IncidentTicketId, currentNewAssociation, mappedAssocaitedTicketIds);

                    var existingTicketAssociationData = existingTicketAssociations.FirstOrDefault(association => association.TicketAssociationId == updatedAssociationData.TicketAssociationId);

                    if (existingTicketAssociationData != null)
                    {
                        if (AreAssociationTicketsDifferent(existingTicketAssociationData, updatedAssociationData))
                        {
                            throw new InvalidInputException(Resources.Error_AssociationChanged);
                        }

                        if (!string.Equals(updatedAssociationData.AssociationType,
                                           existingTicketAssociationData.AssociationType,
                                           StringComparison.OrdinalIgnoreCase) ||
                            updatedAssociationData.SourceIncidentTicketId != existingTicketAssociationData.SourceIncidentTicketId)
                        {
                            associationUpdates.Add(updatedAssociationData);
                        }
                    }
                }

                if (associationUpdates.Count > 0)
                {
                    TicketAssociationProvider.Update(associationUpdates);
                }
            }
        }

        /// <summary>
        /// Keys are prefixed ids as stored and values the internal ids; deleted tickets are left
        /// out, so callers see them as missing.
        /// </summary>
        private Dictionary<string, int> BuildTicketIdMap(IEnumerable<string> ticketIds)
        {
            return TicketDataProvider.GetSpecificPrefixedIds(ticketIds.Distinct().ToArray())
                                     .Where(ticket => ticket.IsDeleted != true)
                                     .ToDictionary(ticket => ticket.PrefixedId, ticket => ticket.IncidentTicketId);
        }

        /// <summary>
        /// Builds the row in forward form. A forward name keeps this ticket as source; an inverse
        /// name swaps the ends and stores the forward name, so ticket 5 with "blocking HD-9" (id 9)
        /// becomes source 9, destination 5, "blockedby". A name matching neither is kept as given.
        /// The map must contain the target id, or the indexer throws.
        /// </summary>
        private TicketAssociationData CreateTicketAssociationData(int ticketId, TicketAssociationModel associatedTicket, Dictionary<string, int> mappedTicketIds)
        {
            var associationData = new TicketAssociationData();

            if (associatedTicket.TicketAssociationId.HasValue)
            {
                associationData.TicketAssociationId = associatedTicket.TicketAssociationId.Value;
            }

            associationData.SourceIncidentTicketId = ticketId;
            associationData.DestinationIncidentTicketId = mappedTicketIds[associatedTicket.AssociatedTicketId];
            associationData.AssociationType = associatedTicket.AssociationType;

            var type = SupportedAssociationTypes.FirstOrDefault(assocType => string.Equals(associatedTicket.AssociationType, assocType.AssociationName, StringComparison.OrdinalIgnoreCase));
            if (type != null)
            {
                associationData.AssociationType = type.AssociationName; // this potentially fixes casing of the new value                
            }
            else
            {
                type = SupportedAssociationTypes.FirstOrDefault(assocType => string.Equals(associatedTicket.AssociationType, assocType.InverseAssociationName, StringComparison.OrdinalIgnoreCase));
                if (type != null)
                {
                    associationData.SourceIncidentTicketId = mappedTicketIds[associatedTicket.AssociatedTicketId];
                    associationData.DestinationIncidentTicketId = ticketId;
                    associationData.AssociationType = type.AssociationName;
                }
            }
            return associationData;
        }

        /// <summary>
        /// Turns each stored row to this ticket's view: as source it sees the destination with the
        /// stored type, as destination it sees the source with the inverse type. Links to tickets
        /// that GetTickets does not return, whether deleted or not viewable, are then dropped.
        /// </summary>
        private List<TicketAssociationModel> GetTicketAssociations(int incidentTicketId)
        {           
            var associations = this.TicketAssociationProvider.GetByTicketId(incidentTicketId).Select(associatedTicket =>
                                        {
                                            var model = new TicketAssociationModel
                                                        {
                                                            TicketAssociationId = associatedTicket.TicketAssociationId
                                                        };

                                            if (associatedTicket.SourceIncidentTicketId == incidentTicketId)
                                            {
                                                model.AssociatedTicketId = associatedTicket.DestinationIncidentPrefixedId;
                                                model.AssociationType = associatedTicket.AssociationType;
                                            }
                                            else
                                            {
                                                model.AssociatedTicketId = associatedTicket.SourceIncidentPrefixedId;
                                                model.AssociationType = GetInverseAssociationName(associatedTicket.AssociationType);
                                            }
                                            return model;
                                        })
                                        .ToList();

            if (associations.Count > 0)
            {
                // Runs only with at least one association, since GetTickets rejects an empty list.
                var associatedTickets = this.GetTickets(associations.Select(association => association.AssociatedTicketId)).ToList();

                associations = associations.Where(association => associatedTickets.Any(ticket => ticket.TicketId == association.AssociatedTicketId)).ToList();
            }

            return associations;
        }

        /// <summary>
        /// Looks the name up case-insensitively, first as a forward name and then as an inverse
        /// name, and returns the other half in its stored casing, so "Blocking" gives "blockedby";
        /// a name matching neither comes back unchanged.
        /// </summary>
        private string GetInverseAssociationName(string assocationName)
        {
            var inverseName = assocationName;
            TicketAssociationType type = SupportedAssociationTypes.FirstOrDefault(assocType => string.Equals(assocationName, assocType.AssociationName,
                StringComparison.OrdinalIgnoreCase));
            if (type != null)
            {
                inverseName = type.InverseAssociationName;
            }
            else
            {
                type = SupportedAssociationTypes.FirstOrDefault(assocType => string.Equals(assocationName, assocType.InverseAssociationName,
                    StringComparison.OrdinalIgnoreCase));
                if (type != null)
                {
                    inverseName = type.AssociationName;
                }
            }
            return inverseName;
        }

        /// <summary>
        /// Shared path for single-field edits: load for update, build a sparse row with the id and
        /// a fresh UTC update date, let the delegate validate and fill it, write with the column
        /// set built from the mask, commit, then reload and publish old and new models unless
        /// suppressed. A delegate that throws stops everything before the write and the scope is
        /// not completed.
        /// </summary>
        private TicketModel UpdateTicketProperty(string ticketId, IncidentTicketDataColumns ticketProperty,
            UpdateTicketDataDelegate updateTicketData, IMessengerQueue parentQueue = null, bool doNotPublishUpdate = false)
        {
            Log.TraceBegin();

            if (ticketId == null)
            {
                throw new ArgumentNullException("ticketId");
            }

            TicketModel updatedTicket = null;
            IncidentTicketData existingTicket;
            
            IMessengerQueue queue;

            using (var scope = new TransactionScope())
            {
                // A null operation with forUpdate true makes GetTicketById check EditTicket.
                existingTicket = GetTicketById(ticketId, true);
                if (existingTicket == null)
                {
                    throw new NotFoundException(string.Format(CultureInfo.InvariantCulture, Resources.Error_TicketNotFound, ticketId));
                }
                var update = new IncidentTicketData
                {
                    IncidentTicketId = existingTicket.IncidentTicketId,
                    UpdateDate = DateTime.Now.ToUniversalTime()
                };
                
                // The delegate sees the stored row and may throw to reject the change; anything it
                // sets outside the mask is not meant to be written.
                updateTicketData.Invoke(existingTicket, update);

                // compute only to updated fields and permissible fields
                var columns = IgnoreUpdateableColumnsExcept(ticketProperty);

                this.TicketDataProvider.Update(update, columns);

                scope.Complete();
            }

            // The reload uses Operation.None, so the caller is not checked a second time.
            updatedTicket = GetTicketById(ticketId, false, Operation.None).ToModel();

            // With a parent queue, from UpdateTicketStatus or CreateIncidentTicket, this queue is
            // built on it.
            queue = this.Messenger.CreateQueue(parentQueue);
            
            if (!doNotPublishUpdate)
            {
                updatedTicket = GetTicketById(ticketId, false, Operation.None).ToModel();
                // OldValue is the row loaded before the change and NewValue the row reloaded after
                // the commit.
                var opMessage = new OperationMessageContent<TicketModel>
                                    {
                                        Operation = ResourceOperation.Update,
                                        ElementId = ticketId,
                                        ElementType = TicketTypeName,
                                        ElementSource = TicketTypeName,
                                        UserId = Identity.GetUserInfoId(),
                                        NewValue = updatedTicket,
                                        OldValue = existingTicket.ToModel()
                                    };
                queue.Publish("Ticket.Updated", opMessage);
            }

            queue.Flush();

            Log.TraceEnd();
            return updatedTicket;
        }

        /// <summary>
        /// Returns null both for unknown ids and for soft-deleted rows, so callers cannot tell them
        /// apart. A null operation is resolved by GetAction from forUpdate; Operation.None skips
        /// the permission check entirely.
        /// </summary>
        private IncidentTicketData GetTicketById(string ticketId, bool forUpdate, Operation? operation = null)
        {
            var data = TicketDataProvider.GetByPrefixedId(ticketId, forUpdate);

            // Found the ID but it is deleted
            if (data?.IsDeleted == true)
            {
                data = null;
            }
            else if (data != null)
            {
                // A null operation is not equal to Operation.None, so it still leads to a check.
                if (operation != Operation.None)
                {
                    var action = GetAction(operation, forUpdate);
                    SecurityProvider.EnsureCan(action, Identity, "Ticket", data.ToModel());
                }
            }

            return data;
        }

        /// <summary>
        /// Fills in a missing operation from forUpdate, then maps it to an action name;
        /// UpdateActivity maps to ContributeTicket. An operation not listed yields an empty action
        /// string.
        /// </summary>
        private static string GetAction(Operation? operation, bool forUpdate)
        {
            string action = string.Empty;
            if (!operation.HasValue)
            {
                operation = forUpdate ? Operation.Update : Operation.View;
            }

            // ReSharper disable once RedundantCheckBeforeAssignment
            if (operation.HasValue)
            {
                switch (operation)
                {
                    case Operation.UpdateActivity:
                        action = ActionContributeTicket;
                        break;
                    case Operation.View:
                        action = ActionViewTicket;
                        break;
                    case Operation.Update:
                        action = ActionEditTicket;
                        break;
                    case Operation.Create:
                        action = ActionCreateTicket;
                        break;
                    case Operation.Delete:
                        action = ActionDeleteTicket;
                        break;
                    default:
                        break;
                }
            }
            return action;
        }

        /// <summary>
        /// Looks up the priority's hour target in the SLA configuration of the provider's GroupId
        /// and adds it to the submission date, so 09:00 plus 8 hours gives 17:00. A blank priority,
        /// a priority with no target, or a result outside the DateTime range each throw
        /// InvalidInputException.
        /// </summary>
        private DateTime ComputeTicketResolutionTargetDate(DateTime submissionDate, string priority)
        {
            if (string.IsNullOrWhiteSpace(priority))
            {
                throw new InvalidInputException(Resources.Error_UpdatePriorityNotSet);
            }

            var provider = this.ConfigurationProviderContainer.GetConfigurationProvider(this.GroupId);
            var slaConfig = provider.ReadConfiguration<ServiceLevelAgreementConfig>();

            if (!slaConfig.ServiceTargetsInHours.TryGetValue(priority, out var serviceTarget))
            {
                throw new InvalidInputException(string.Format(CultureInfo.InvariantCulture,
                    Resources.Error_UpdateNoSLAConfigured, priority));
            }

            try
            {
                return submissionDate.AddHours(serviceTarget);
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new InvalidInputException(
                        string.Format(CultureInfo.InvariantCulture, Resources.Error_UpdateInvalidSLATime, priority));
            }
        }

        /// <summary>
        /// Finds the tag by title, maps its ticket links to internal ids, loads those tickets for
        /// their prefixed ids, then keeps only the tickets of the incoming sequence that carry one
        /// of those ids, so earlier filters still hold. An unknown tag gives an empty list.
        /// </summary>
        private IEnumerable<TicketModel> GetTicketsByTagTitle(string tagFilter, IEnumerable<TicketModel> tickets)
        {
            var tagDataTicket = this.TagDataProvider.GetByTitle(tagFilter, false);
            if(tagDataTicket == null)
            {
                return new List<TicketModel>();
            }

            var ticketTags = this.TicketTagDataProvider.GetByTagId(tagDataTicket.TagId);
            var ticketIds = ticketTags.Select(t => t.IncidentTicketId);

            var tagTickets = this.TicketDataProvider.GetSpecific(ticketIds.Distinct().ToArray());
            var ticketPrefixIds = tagTickets.Select(t => t.PrefixedId);
            return(tickets.Where(t => ticketPrefixIds.Contains(t.TicketId)));
        }

        /// <summary>
        /// Needs EditTicket on the ticket. A device already linked (exact, case-sensitive match) is
        /// only logged; otherwise a link is inserted, the ticket's update date set and a Created
        /// message published. The scope joins any ambient transaction, so under
        /// CreateIncidentTicket it commits or rolls back with the new ticket.
        /// </summary>
        private void AssociateDevice(string id, string deviceId, IMessengerQueue parentQueue)
        {
            Log.TraceBegin();

            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            if (deviceId == null)
            {
                throw new ArgumentNullException("deviceId");
            }

            var queue = this.Messenger.CreateQueue(parentQueue);
            using (var scope = new TransactionScope())
            {
                var ticket = GetTicketById(id, true);
                if (ticket == null)
                {
                    throw new NotFoundException(string.Format(CultureInfo.InvariantCulture, Resources.Error_TicketNotFound, id));
                }
                else
                {
                    // Find association
                    bool existingLink = TicketDeviceProvider.GetByTicketId(ticket.IncidentTicketId).Any(association => string.Equals(deviceId, association.DeviceId));
                    if (existingLink)
                    {
                        Log.InfoFormat("Ticket {0} is already associated with device {1}", id, deviceId);
                    }
                    else
                    {
                        var deviceAssociation = new TicketDeviceData
                                                {
                                                    IncidentTicketId = ticket.IncidentTicketId,
                                                    DeviceId = deviceId
                                                };
                        TicketDeviceProvider.Insert(deviceAssociation);
                        SetTicketUpdateDate(ticket);
                        var opMessage = new OperationMessageContent<object>
                                            {
                                                Operation = ResourceOperation.Add,
                                                ElementId = ticket.PrefixedId,
                                                ElementType = TicketDeviceAssociationTypeName,
                                                ElementSource = TicketTypeName,
                                                UserId = Identity.GetUserInfoId(),
                                                NewValue = new DeviceAssociationModel (deviceId, id)
                                            };
                        queue.Publish("Ticket.Association.Device.Created", opMessage);
                    }                    
                }
                scope.Complete();
            }
            queue.Flush();

            Log.TraceEnd();
        }

        /// <summary>
        /// A draft can leave draft only with a title and a reporter, which sets the submission date
        /// and the SLA target; no other status may go back to draft. Entering "resolved" records
        /// when and by whom, after an optional tag rule, and leaving it clears both. An unchanged
        /// status is still written, and a note may be posted as an activity.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "May need to refactor")]
        private TicketModel UpdateTicketStatus(string ticketId, string status, int? updateUserId, string note, IMessengerQueue parentQueue)
        {
            Log.TraceBegin();

            var columns = IncidentTicketDataColumns.Status | IncidentTicketDataColumns.SubmissionDate |
                              IncidentTicketDataColumns.ResolutionTargetDate | IncidentTicketDataColumns.ResolutionDate;

            // The resolution user column joins the write only when an update user is given.
            if (updateUserId != null)
            {
                columns |= IncidentTicketDataColumns.ResolutionUserId;
            }

            var queue = this.Messenger.CreateQueue(parentQueue);

            bool fromDraft = false;
            bool toDraft = false;
            bool statusUpdated = false;
            
            var updatedTicket = UpdateTicketProperty(ticketId, columns, (existingTicket, updateTicket) =>
            {
                // The note is handled first, before any of the status rules below are checked.
                this.VerifyAndCreateNoteActivity(ticketId, status, note, existingTicket);
                
                // All four fields are in the mask, so they are copied from the stored row and the
                // branches below overwrite only those that change.
                updateTicket.SubmissionDate = existingTicket.SubmissionDate;
                updateTicket.ResolutionTargetDate = existingTicket.ResolutionTargetDate;
                updateTicket.ResolutionDate = existingTicket.ResolutionDate;
                updateTicket.ResolutionUserId = existingTicket.ResolutionUserId;

                toDraft = string.Equals(DraftStatus, status);
                fromDraft = string.Equals(DraftStatus, existingTicket.Status);
                statusUpdated = !existingTicket.Status.Equals(status);
                var titleIsEmpty = string.IsNullOrEmpty(existingTicket.Title);
                var reporterIdIsEmpty = existingTicket.ReporterId == EmptyReporterId;

                // A draft titled "Printer down" with reporter 12 moving to "open" gets this
                // update's time as submission date and a target from its stored priority; with
                // reporter -1 the move is refused.
                if (fromDraft && (!toDraft))
                {
                    if (titleIsEmpty || reporterIdIsEmpty)
                    {
                        throw new InvalidInputException(Resources.Error_UpdateStatusInvalid);
                    }
                    updateTicket.SubmissionDate = updateTicket.UpdateDate;
                    updateTicket.ResolutionTargetDate = this.ComputeTicketResolutionTargetDate(updateTicket.SubmissionDate.Value, existingTicket.Priority);
                }
                else if (!fromDraft && toDraft)
                {
                    throw new InvalidInputException(Resources.Error_InvalidStatusChangeDraft);
                }

                if (statusUpdated)
                {
                    if (string.Equals(ResolvedStatus, status))    
                    {
                        // When the group's tag configuration requires it, at least one of the
                        // ticket's tags must belong to a tag group; a ticket with no tags fails.
                        bool? isPreDefinedTagRequired = this.ConfigurationProviderContainer.GetConfigurationProvider(GroupId)
                                                        .ReadConfiguration<TagConfiguration>().IsPreDefinedTagRequired;
                        if (isPreDefinedTagRequired.HasValue && isPreDefinedTagRequired.GetValueOrDefault())
                        {
                            var tagIds = this.TicketTagDataProvider.GetByTicketId(existingTicket.IncidentTicketId).Select(t => t.TagId).ToArray();
                            if (!this.TagDataProvider.GetSpecific(tagIds).Any(tagData => tagData.TagGroupId != null))
                            {
                                throw new InvalidInputException(Resources.Error_PreDefinedTagRequired);
                            }
                        }

                        // Entering resolved takes this update's time and the given user, which may
                        // be null.
                        updateTicket.ResolutionDate = updateTicket.UpdateDate;
                        updateTicket.ResolutionUserId = updateUserId;
                    }
                    else if (string.Equals(ResolvedStatus, existingTicket.Status))
                    {
                        // Leaving resolved for any other status clears both values in the update
                        // row.
                        updateTicket.ResolutionDate = null;
                        updateTicket.ResolutionUserId = null;
                    }
                }

                updateTicket.Status = status;
            }, queue);
            queue.Flush();

            Log.TraceEnd();
            return updatedTicket;
        }

        /// <summary>
        /// With IsNoteRequiredOnResolve set, resolving needs a non-blank note. A non-blank note is
        /// posted as a public child of the ticket's activity; when the ticket has no activity (id 0
        /// or less) a ticket activity is created first. Activity calls use a token carrying a
        /// Service=Activity claim and wait synchronously for completion.
        /// </summary>
        private void VerifyAndCreateNoteActivity(string ticketId, string status, string note, IncidentTicketData existingTicket)
        {
            if (existingTicket == null)
            {
                throw new ArgumentNullException(nameof(existingTicket));
            }
            if (this.TicketConfig.IsNoteRequiredOnResolve && (status == ResolvedStatus) &&
                string.IsNullOrWhiteSpace(note))
            {
                throw new InvalidInputException(Resources.Error_MandatoryNote_Message);
            }

            if (!string.IsNullOrWhiteSpace(note))
            {
                var noteActivity = new NoteActivityModel
                                   {
                                       NoteText = note,
                                       IsPrivate = false
                                   };
                // The token is applied to the activity service connection before any call below
                // uses it.
                var serviceClaim = new Claim("Service", "Activity");
                var token = this.TokenGenerator.GenerateHelpDeskToken(this.Identity, serviceClaim);
                ActivityService.Connection.ApplyToken(token);

                if (existingTicket.ActivityId > 0)
                {
                    this.ActivityService.CreateChildActivity(existingTicket.ActivityId, noteActivity).Wait();
                }
                else
                {
                    // The new activity is tied to the ticket through its prefixed id, and the note
                    // is then added beneath it.
                    var ticketActivity = new TicketActivityModel {TicketId = ticketId};
                    var activity = this.ActivityService.CreateActivity(ticketActivity).Result;
                    this.ActivityService.CreateChildActivity(activity.ActivityId.Value, noteActivity).Wait();
                }
            }
        }
        #endregion
    }
}
