/*
 * Serves ticket operations over HTTP: listing and searching tickets, counting matches for several
 * filters, reading, creating and deleting single tickets, updating one field at a time, linking
 * tickets to devices and to other tickets, and reading or writing configuration sections. Actions
 * log trace begin and end, check their input, hand the work to the injected ticket provider or
 * configuration provider, and wrap the result in a completed task. State shared across actions is
 * small: the search limit is computed once in the constructor from TicketConfig and is used by
 * Search whenever the caller omits take. GetTickets goes through Search, so the deleted-ticket
 * check and the paging rules apply to both routes. Configuration writes are guarded by claim
 * attributes or by the two injected security providers, and the default-group write is also
 * checked against the injected group list.
 */
namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Security.Claims;
    using System.Threading.Tasks;
    using System.Web.Http;
    using System.Web.Http.ModelBinding;

    using global::Dratavo.HelpDesk.Framework.AccessControl.Providers;
    using global::Dratavo.HelpDesk.Framework.Client.Models;
    using global::Dratavo.HelpDesk.Framework.Configuration.Providers;
    using global::Dratavo.HelpDesk.Framework.Core;
    using global::Dratavo.HelpDesk.Framework.RestApi.Controllers;
    using global::Dratavo.HelpDesk.Framework.RestApi.ModelBinders;
    using global::Dratavo.HelpDesk.Framework.RestApi.Security;
    using global::Dratavo.HelpDesk.Framework.Security;
    using global::Dratavo.HelpDesk.Framework.Security.Extensions;
    using global::Dratavo.HelpDesk.Framework.SelfHost.Swagger;

    using log4net;

    using Dratavo.HelpDesk.Service.Contracts.Group;
    using Dratavo.HelpDesk.Service.Contracts.Search;
    using Dratavo.HelpDesk.Service.Contracts.Ticket;
    using Dratavo.HelpDesk.Service.Ticket.RestApi.Providers;

    /// <summary>
    /// Every action needs an authenticated caller through Authorize. The class-level license
    /// attribute passes LicenseStatus.Unlicensed, while the write actions and some configuration
    /// reads also carry a LicenseAuthorize with no argument. The empty route prefix means each
    /// Route attribute below is the full path under whatever base the host maps.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "IDisposable is implemented correctly, this error is (incorrectly) triggered by inheritence")]
    [Authorize]
    [LicenseAuthorize(LicenseStatus.Unlicensed)]
    [RoutePrefix("")] // negates default RoutePrefixAttribute
    public class TicketController : BasicController, ITicketService
    {
        /// <summary>
        /// Upper bound, inclusive, for each SLA service target in hours; 8760 is 365 × 24, so a
        /// target of up to one non-leap year is accepted.
        /// </summary>
        private const int ServiceTargetMaxHours = 8760;

        /// <summary>
        /// Authorizes writes of TicketConfig in UpdateTicketConfiguration through EnsureCan.
        /// </summary>
        private ISecurityProvider<TicketConfig> SecurityProvider;

        /// <summary>
        /// Authorizes writes of DefaultTicketCreationGroupConfig in
        /// UpdateDefaultTicketCreationGroupConfig.
        /// </summary>
        private ISecurityProvider<DefaultTicketCreationGroupConfig> DtcgSecurityProvider;

        /// <summary>
        /// Stores the injected providers and the group list, then fixes TicketSearchLimit for the
        /// life of this instance from TicketConfig.TicketSearchResultsMax.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public TicketController(
            ITicketProvider ticketProvider,
            IConfigurationProvider configurationProvider,
            IEnumerable<GroupModel> groups,
            ISecurityProvider<TicketConfig> securityProvider,
            ISecurityProvider<DefaultTicketCreationGroupConfig> dtcgSecurityProvider)
        {
            Log.TraceBegin();
            
            ConfigurationProvider = configurationProvider;
            TicketProvider = ticketProvider;
            Groups = groups;
            SecurityProvider = securityProvider;
            DtcgSecurityProvider = dtcgSecurityProvider;

            // Read only once, here. A later change through UpdateTicketConfiguration does not
            // alter TicketSearchLimit on an instance that already exists.
            var ticketSearchResultsMax = ConfigurationProvider.ReadConfiguration<TicketConfig>().TicketSearchResultsMax;

            // A zero or negative setting falls back to 10. For example, 0 or -5 gives 10, while 25
            // is kept as 25.
            if (ticketSearchResultsMax <= 0)
            {
                ticketSearchResultsMax = 10;
                Log.DebugFormat("TicketController search limit not found or invalid, using default of: {0}", ticketSearchResultsMax);
            }

            this.TicketSearchLimit = ticketSearchResultsMax;

            Log.TraceEnd();
        }
        
        private static readonly ILog Log = LogManager.GetLogger(typeof(TicketController));
        /// <summary>
        /// Default page size used by Search when take is omitted and no ticket ids are given. It is
        /// set only in the constructor and is always at least 1.
        /// </summary>
        public int TicketSearchLimit { get; private set; }

        /// <summary>
        /// The prefix is looked up from the ticket provider on every read for the configuration
        /// provider's current group id, so it is never cached on the controller.
        /// </summary>
        public string PrefixString
        {
            get
            {
                return TicketProvider.GetTicketPrefix(ConfigurationProvider.GroupId.Value);
            }
        }

        private ITicketProvider TicketProvider { get; set; }

        private IEnumerable<GroupModel> Groups { get; set; }

        private IConfigurationProvider ConfigurationProvider { get; set; }
        
        /// <summary>
        /// Takes the same query parameters as Search but returns only the Results list from the
        /// SearchResult, dropping everything else it holds. Paging defaults and limits are the ones
        /// Search applies.
        /// </summary>
        [HttpGet]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Required for routing")]
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Required for routing")]
        [Route("")]
        public Task<IEnumerable<TicketModel>> GetTickets(
            bool? includeDeletedTickets = null,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> ticketIds = null,
            [ModelBinder(typeof(FilterModelBinder<TicketModel>))] FilterCollection<TicketModel> filter = null,
            [ModelBinder(typeof(WhitespaceStringModelBinder))] string searchText = null,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> excludeIds = null,
            [ModelBinder(typeof(SortOrderModelBinder<TicketModel>))] SortOrderCollection<TicketModel> order = null,
            int? take = null,
            int? skip = null)
        {
            Log.TraceBegin();

            // Only a caller whose identity carries the SystemAdmin claim with value "true" may ask
            // for deleted tickets. A false or absent flag skips this check entirely.
            if (includeDeletedTickets == true && !(User.Identity as ClaimsIdentity).HasClaim("SystemAdmin", "true"))
            {
                throw new PublicSecurityException(Ticket.RestApi.Properties.Resources.Error_Forbidden);
            }

            var searchResult = this.Search(
                includeDeletedTickets: includeDeletedTickets ?? false,
                ticketIds: ticketIds,
                filter: filter,
                searchText: searchText,
                excludeIds: excludeIds,
                order: order,
                take: take,
                skip: skip);

            Log.TraceEnd();

            // Search returns a task that has already completed, so reading Result here returns at
            // once rather than waiting.
            return Task.FromResult(searchResult.Result.Results);
        }

        /// <summary>
        /// Normalizes skip and take, then passes every filter to the ticket provider and returns
        /// its SearchResult unchanged.
        /// </summary>
        [HttpGet]
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Required for routing")]
        [Route("search")]
        public Task<SearchResult<TicketModel>> Search(
            bool? includeDeletedTickets = null,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> ticketIds = null,
            [ModelBinder(typeof(FilterModelBinder<TicketModel>))] FilterCollection<TicketModel> filter = null,
            [ModelBinder(typeof(WhitespaceStringModelBinder))] string searchText = null,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> excludeIds = null,
            [ModelBinder(typeof(SortOrderModelBinder<TicketModel>))] SortOrderCollection<TicketModel> order = null,
            int? take = null,
            int? skip = null)
        {
            Log.TraceBegin();

            if (includeDeletedTickets == true && !(User.Identity as ClaimsIdentity).HasClaim("SystemAdmin", "true"))
            {
                throw new PublicSecurityException(Ticket.RestApi.Properties.Resources.Error_Forbidden);
            }

            // Zero is the value sent to the provider when take is zero or negative, which the
            // branch below describes as returning all results.
            var takeResults = 0;

            // ignore skip parameter if it isn't greater than zero
            var skipResults = skip.HasValue && skip.Value > 0 ? skip.Value : 0;

            if (!take.HasValue) // take parameter not specified, use default search limit
            {
                // ticketIds comes from CsvModelBinder and may be null. Count enumerates it once,
                // only to size the default page.
                var ticketIdCount = 0;
                if (ticketIds != null)
                {
                    ticketIdCount = ticketIds.Count();
                }

                // Worked cases for take: omitted with no ids gives TicketSearchLimit, for example
                // 10. Omitted with ids "a,b,c" gives 3, so a lookup by id is not cut short by the
                // default limit. A take of 5 gives 5, and a take of 0 or -3 leaves 0.
                if (ticketIdCount == 0)
                {
                    Log.DebugFormat("take parameter not provided, taking configured limit of {0} results", TicketSearchLimit);
                    takeResults = TicketSearchLimit;
                }
                else // if ticketIds was provided, provide results up up to the number of ticketIds
                {
                    Log.DebugFormat("take parameter not provided, taking {0} results from number of ticket ids in the request", ticketIdCount);
                    takeResults = ticketIdCount;
                }
            }
            else if (take > 0) // take parameter specified greater than zero, take specified amount of results (server side restriction still applies)
            {
                Log.DebugFormat("take parameter is greater than zero, taking {0} results", take.Value);
                takeResults = take.Value;
            }
            else // take parameter less than or equal to zero - don't search server side, return all results
            {
                Log.Debug("take parameter less than or equal to zero, taking all results");
            }

            // The provider receives the normalized take and skip, and a null includeDeletedTickets
            // is sent as false.
            var results = TicketProvider.GetTickets(
                ticketIds: ticketIds,
                filter: filter,
                searchText: searchText,
                excludeIds: excludeIds,
                order: order,
                take: takeResults,
                skip: skipResults,
                includeDeletedTickets: includeDeletedTickets ?? false);

            // The joined list of ticket ids is built only when verbose logging is on, so the
            // string work is skipped otherwise.
            if (Log.IsVerboseEnabled())
            {
                Log.Verbose(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Found Tickets: {0}",
                        string.Join(", ", results.Results.Select(ticket => ticket.TicketId))));
            }

            Log.TraceEnd();

            return Task.FromResult(results);
        }
        
        /// <summary>
        /// Binds several filter collections from the query and returns the sequence of counts the
        /// provider computes for them. A missing filter gives a 400 Bad Request before the provider
        /// is called.
        /// </summary>
        [Route("count")]
        [HttpGet]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "This is by design")]
        public Task<IEnumerable<int>> GetFilterCounts([ModelBinder(typeof(FilterModelBinder<TicketModel>))] IEnumerable<FilterCollection<TicketModel>> filter)
        {
            Log.TraceBegin();

            if (filter == null)
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            var filterCounts = this.TicketProvider.GetFilterCounts(filter);

            Log.TraceEnd();
            return Task.FromResult(filterCounts);
        }

        /// <summary>
        /// The id must be some non-digit characters followed by digits, for example "42" or "TK42".
        /// Literal segments such as "search", "count", "devices" or "config" contain no digits, so
        /// they do not match this route and reach their own actions.
        /// </summary>
        [HttpGet]
        [Route("{id:regex(\\D*[0-9]+)}")]
        public Task<TicketModel> GetTicket(string id)
        {
            Log.TraceBegin();

            Log.DebugFormat("Getting details of ticket {0} to return", id);
            TicketModel ticket = this.TicketProvider.GetTicket(id);

            // A null from the provider becomes a NotFoundException whose message includes the
            // requested id.
            if (ticket == null)
            {
                throw new NotFoundException(string.Format(CultureInfo.InvariantCulture, Ticket.RestApi.Properties.Resources.Error_TicketNotFound, id));
            }

            Log.TraceEnd();

            return Task.FromResult(ticket);
        }
       
        /// <summary>
        /// Creates the ticket from the draft, passing the caller's identity name and user-info id
        /// along with it, and returns the ticket the provider built.
        /// </summary>
        [Route("")]
        [HttpPost]
        [LicenseAuthorize]
        public Task<TicketModel> CreateTicket(DraftTicketModel newDetails)
        {
            Log.TraceBegin();
            Log.Debug("Creating draft ticket");
            var createdTicket = this.TicketProvider.CreateIncidentTicket(newDetails, this.User.Identity.Name, User.Identity.GetUserInfoId());

            Log.DebugFormat("ticket created with Id={0}", createdTicket.TicketId);

            Log.TraceEnd();
            return Task.FromResult(createdTicket);
        }

        /// <remarks>
        /// No real use case for deleting a ticket, out of a sense of completeness I've added this method, but it isn't covered by unit tests
        /// </remarks>
        [LicenseAuthorize]
        [HttpDelete]
        [Route("{id:regex(\\D*[0-9]+)}")]
        [ExcludeFromCodeCoverage]
        public Task DeleteTicket(string id)
        {
            Log.TraceBegin();

            Log.DebugFormat("Deleting ticket {0}", id);
            this.TicketProvider.DeleteTicket(id);

            Log.TraceEnd();
            // Task.FromResult(0) serves as an already-completed non-generic Task for actions that
            // return no body.
            return Task.FromResult(0);
        }

        /// <summary>
        /// The single-field update actions share one pattern. The route segment names the field,
        /// the body is a ValueModel, and a missing body throws ArgumentNullException before the
        /// provider is touched. The provider's updated ticket is returned.
        /// </summary>
        [LicenseAuthorize]
        [Route("{id}/reporterId")]
        [HttpPut]
        public Task<TicketModel> UpdateTicketReporterId(string id, ValueModel<int> value)
        {
            Log.TraceBegin();

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            TicketModel updatedTicket = this.TicketProvider.UpdateTicketReporter(id, value.Value);

            Log.TraceEnd();
            return Task.FromResult(updatedTicket);
        }

        [LicenseAuthorize]
        [Route("{id}/assigneeId")]
        [HttpPut]
        public Task<TicketModel> UpdateTicketAssigneeId(string id, ValueModel<int?> value)
        {
            Log.TraceBegin();

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // The value is an int? and is passed through unchanged, so a body carrying a null
            // value still reaches the provider.
            TicketModel updatedTicket = this.TicketProvider.UpdateTicketAssigneeId(id, value.Value);

            Log.TraceEnd();
            return Task.FromResult(updatedTicket);
        }

        [LicenseAuthorize]
        [Route("{id}/reportedMethod")]
        [HttpPut]
        public Task<TicketModel> UpdateTicketReportedMethod(string id, ValueModel<string> value)
        {
            Log.TraceBegin();

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            TicketModel updatedTicket = this.TicketProvider.UpdateTicketReportedMethod(id, value.Value);

            Log.TraceEnd();
            return Task.FromResult(updatedTicket);
        }

        [LicenseAuthorize]
        [Route("{id}/priority")]
        [HttpPut]
        public Task<TicketModel> UpdateTicketPriority(string id, ValueModel<string> value)
        {
            Log.TraceBegin();

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            TicketModel updatedTicket = this.TicketProvider.UpdateTicketPriority(id, value.Value);

            Log.TraceEnd();
            return Task.FromResult(updatedTicket);
        }

        [LicenseAuthorize]
        [Route("{id}/status")]
        [HttpPut]
        public Task<TicketModel> UpdateTicketStatus(string id, ValueModel<string> value)
        {
            Log.TraceBegin();

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Unlike the other field updates, this one also sends the caller's user-info id and
            // the Note from the body to the provider.
            TicketModel updatedTicket = this.TicketProvider.UpdateTicketStatus(id, value.Value, User.Identity.GetUserInfoId(), value.Note);

            Log.TraceEnd();
            return Task.FromResult(updatedTicket);
        }

        [LicenseAuthorize]
        [Route("{id}/title")]
        [HttpPut]
        public Task<TicketModel> UpdateTicketTitle(string id, ValueModel<string> value)
        {
            Log.TraceBegin();

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            TicketModel updatedTicket = this.TicketProvider.UpdateTicketTitle(id, value.Value);

            Log.TraceEnd();
            return Task.FromResult(updatedTicket);
        }

        [LicenseAuthorize]
        [Route("{id}/description")]
        [HttpPut]
        public Task<TicketModel> UpdateTicketDescription(string id, ValueModel<string> value)
        {
            Log.TraceBegin();

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            TicketModel updatedTicket = this.TicketProvider.UpdateTicketDescription(id, value.Value);

            Log.TraceEnd();
            return Task.FromResult(updatedTicket);
        }
        
        /// <summary>
        /// Returns the provider's device associations for one ticket id. A null id is written to
        /// the log as "[null]" instead of failing while the message is formatted.
        /// </summary>
        [HttpGet]
        [Route("{id}/devices")]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Required for routing")]
        public Task<IEnumerable<DeviceAssociationModel>> GetAssociatedDevices(string id)
        {
            Log.TraceBegin();

            Log.DebugFormat("Getting devices associated with ticket {0}", id ?? "[null]");
            var devices = this.TicketProvider.GetAssociatedDevices(id);

            Log.TraceEnd();
            return Task.FromResult(devices);
        }

        /// <summary>
        /// Lists device associations across tickets. Unlike Search, take and skip default to 0 and
        /// go to the provider as given, with no normalization, and ticketIds is bound without
        /// CsvModelBinder.
        /// </summary>
        [HttpGet]
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Required for routing")]
        [Route("devices")]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Required for routing")]
        public Task<IEnumerable<DeviceAssociationModel>> GetAssociatedDevices(
            IEnumerable<string> ticketIds = null,
            [ModelBinder(typeof(FilterModelBinder<DeviceAssociationModel>))] FilterCollection<DeviceAssociationModel> filter = null,
            [ModelBinder(typeof(SortOrderModelBinder<DeviceAssociationModel>))] SortOrderCollection<DeviceAssociationModel> order = null,
            int take = 0,
            int skip = 0)
        {
            Log.TraceBegin();

            var devices = this.TicketProvider.GetAssociatedDevices(ticketIds, filter, order, take, skip);

            Log.TraceEnd();
            return Task.FromResult(devices);
        }

        /// <summary>
        /// Only DeviceId from the body is used to create the link. A missing body throws before the
        /// provider is called.
        /// </summary>
        [LicenseAuthorize]
        [Route("{id}/devices")]
        [HttpPost]
        public Task AssociateDevice(string id, [FromBody]DeviceAssociationModel associatedDevice)
        {
            Log.TraceBegin();

            if (associatedDevice == null)
            {
                throw new ArgumentNullException("associatedDevice");
            }

            Log.DebugFormat("Associating device {0} with ticket {1}", associatedDevice.DeviceId ?? "[null]", id ?? "[null]");
            this.TicketProvider.AssociateDevice(id, associatedDevice.DeviceId);

            Log.TraceEnd();
            return Task.FromResult(0);
        }

        /// <summary>
        /// Removes the link between the ticket in the route and the device id in the route.
        /// </summary>
        [LicenseAuthorize]
        [Route("{id}/devices/{deviceId}")]
        [HttpDelete]
        public Task DisassociateDevice(string id, string deviceId)
        {
            Log.TraceBegin();

            Log.DebugFormat("Disassociating device {0} from ticket {1}", deviceId ?? "[null]", id ?? "[null]");
            this.TicketProvider.DisassociateDevice(id, deviceId);

            Log.TraceEnd();
            return Task.FromResult(0);
        }

        /// <summary>
        /// Returns the provider's associations between this ticket and other tickets.
        /// </summary>
        [HttpGet]
        [Route("{id}/tickets")]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Required for routing")]
        public Task<IEnumerable<TicketAssociationModel>> GetAssociatedTickets(string id)
        {
            Log.TraceBegin();
            
            Log.DebugFormat("Getting tickets associated with ticket {0}", id ?? "[null]");
            var tickets = this.TicketProvider.GetAssociatedTickets(id);
            
            Log.TraceEnd();
            return Task.FromResult(tickets);
        }

        /// <summary>
        /// A null body is not rejected here. It is only logged as "[null]" and passed on to the
        /// provider, which decides the outcome and returns the stored association.
        /// </summary>
        [LicenseAuthorize]
        [Route("{id}/tickets")]
        [HttpPost]
        public Task<TicketAssociationModel> AssociateTicket(string id, [FromBody]TicketAssociationModel newAssociation)
        {
            Log.TraceBegin();

            if (newAssociation != null)
            {
                Log.DebugFormat("Associating ticket {0} with ticket {1}", newAssociation.AssociatedTicketId ?? "[null]", id ?? "[null]");
            }
            else
            {
                Log.DebugFormat("Associating ticket {0} with ticket {1}", "[null]", id ?? "[null]");
            }

            var ticketAssociation = this.TicketProvider.AssociateTicket(id, newAssociation);

            Log.TraceEnd();
            return Task.FromResult(ticketAssociation);
        }

        /// <summary>
        /// The int constraint means the association id segment must parse as an integer for this
        /// route to match.
        /// </summary>
        [LicenseAuthorize]
        [Route("{id}/tickets/{ticketAssociationId:int}")]
        [HttpDelete]
        public Task DisassociateTicket(string id, int ticketAssociationId)
        {
            Log.TraceBegin();
            
            Log.DebugFormat("Disassociating ticket {0} from ticket {1}", ticketAssociationId, id ?? "[null]");
            this.TicketProvider.DisassociateTicket(id, ticketAssociationId);

            Log.TraceEnd();
            return Task.FromResult(0);
        }

        /// <summary>
        /// Changes the type of an existing association. A missing body is logged as an error and
        /// answered with a 400 Bad Request instead of an ArgumentNullException.
        /// </summary>
        [LicenseAuthorize]
        [Route("{id}/tickets/{ticketAssociationId:int}/associationType")]
        [HttpPut]
        public Task<TicketAssociationModel> UpdateTicketAssociation(string id, int ticketAssociationId, ValueModel<string> value)
        {
            Log.TraceBegin();

            if (value == null)
            {
                Log.Error("newValue is null");
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            var ticketAssociation = this.TicketProvider.UpdateTicketAssociation(id, ticketAssociationId, value.Value);

            Log.TraceEnd();
            return Task.FromResult(ticketAssociation);
        }
        
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", Justification = "This is a placeholder method")]
        [HttpGet]
        [Route("{id}/activities")]
        [Obsolete("See HelpDesk.Service.Ticket.RestApi.Middleware.TicketActivitiesAdapter")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "This rule does not apply to Controllers")]
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", Justification = "Misspelled literals are type names")]
        public Task<IEnumerable<string>> GetTicketActivities(string id)
        {
            throw new NotImplementedException("See HelpDesk.Service.Ticket.RestApi.Middleware.TicketActivitiesAdapter");
        }

        /// <summary>
        /// Builds the combined configuration view, available only to SystemAdmin callers. At
        /// present only the service-level agreement section is filled in.
        /// </summary>
        [HttpGet]
        [LicenseAuthorize]
        [ClaimAuthorize("SystemAdmin", "true")]
        [Route("config")]
        [ExcludeFromCodeCoverage]
        public Task<TicketServiceConfig> GetConfig()
        {
            Log.TraceBegin();
            var config = new TicketServiceConfig();
            // GetServiceLevelAgreementConfig returns a completed task, so Result does not block
            // here.
            config.ServiceLevelAgreement = GetServiceLevelAgreementConfig().Result;
            Log.TraceEnd();
            return Task.FromResult(config);
        }
        
        /// <summary>
        /// Exposes PrefixString, which resolves the prefix for the current group each time it is
        /// called.
        /// </summary>
        [HttpGet]
        [Route("config/IdPrefix")]
        [LicenseAuthorize]
        [ExcludeFromCodeCoverage]
        public Task<string> GetIdPrefixConfig()
        {
            return Task.FromResult(PrefixString);
        }

        /// <summary>
        /// Returns the stored service-level agreement section, available only to callers holding
        /// the SystemAdmin claim.
        /// </summary>
        [HttpGet]
        [LicenseAuthorize]
        [ClaimAuthorize("SystemAdmin", "true")]
        [Route("config/serviceLevelAgreement")]
        public Task<ServiceLevelAgreementConfig> GetServiceLevelAgreementConfig()
        {
            Log.TraceBegin();

            var config = ConfigurationProvider.ReadConfiguration<ServiceLevelAgreementConfig>();

            Log.TraceEnd();
            return Task.FromResult(config);
        }

        /// <summary>
        /// Checks every service target before anything is saved. Each value must lie in the range 0
        /// to 8760 inclusive: 8760 passes, 8761 gives a 400 with the too-large message, and -1
        /// gives a 400 with the negative message. The first bad value stops the loop, so nothing is
        /// stored. A null targets dictionary skips the checks.
        /// </summary>
        [LicenseAuthorize]
        [ClaimAuthorize("SystemAdmin", "true")]
        [HttpPut]
        [Route("config/serviceLevelAgreement")]
        [ExcludeFromCodeCoverage]
        public Task<ServiceLevelAgreementConfig> UpdateServiceLevelAgreementConfig(ServiceLevelAgreementConfig slaConfig)
        {
            Log.TraceBegin();

            if (slaConfig == null)
            {
                throw new ArgumentNullException("slaConfig");
            }

            if (slaConfig.ServiceTargetsInHours != null)
            {
                foreach (var serviceTarget in slaConfig.ServiceTargetsInHours.Values)
                {
                    if (serviceTarget < 0)
                    {
                        throw new HttpResponseException(new HttpResponseMessage()
                        {
                            StatusCode = HttpStatusCode.BadRequest,
                            Content = new StringContent(Ticket.RestApi.Properties.Resources.Error_ServiceTargetsCannotBeNegative)
                        });
                    }

                    if (serviceTarget > ServiceTargetMaxHours)
                    {
                        throw new HttpResponseException(new HttpResponseMessage()
                        {
                            StatusCode = HttpStatusCode.BadRequest,
                            Content = new StringContent(Ticket.RestApi.Properties.Resources.Error_ServiceTargetsTooLarge)
                        });
                    }
                }
            }

            // Returns the configuration as the provider reports it after the update.
            var updated = ConfigurationProvider.UpdateConfiguration(slaConfig);

            Log.TraceEnd();
            return Task.FromResult(updated);
        }

        /// <summary>
        /// Stores the remote-control section for SystemAdmin callers. A null body throws
        /// ArgumentNullException.
        /// </summary>
        [HttpPut]
        [Route("config/rc")]
        [LicenseAuthorize]
        [ClaimAuthorize("SystemAdmin", "true")]
        public Task<RemoteControlConfig> UpdateRemoteControlConfig(RemoteControlConfig remoteControlConfig)
        {
            Log.TraceBegin();

            if (remoteControlConfig == null)
            {
                throw new ArgumentNullException("remoteControlConfig");
            }

            var updated = ConfigurationProvider.UpdateConfiguration(remoteControlConfig);

            Log.TraceEnd();
            return Task.FromResult(updated);
        }

        /// <summary>
        /// Carries no claim or action-level license attribute, so any caller that passes the
        /// class-level attributes can read this section.
        /// </summary>
        [HttpGet]
        [Route("config/rc")]
        public Task<RemoteControlConfig> GetRemoteControlConfig()
        {
            Log.TraceBegin();

            var config = ConfigurationProvider.ReadConfiguration<RemoteControlConfig>();

            Log.TraceEnd();
            return Task.FromResult(config);
        }

        /// <summary>
        /// Authorization is delegated to SecurityProvider with the action name, the resource name
        /// and the submitted config. The Swagger header attribute declares an optional hd-group-id
        /// header that is tied to the Groups feature toggle.
        /// </summary>
        [HttpPut]
        [Route("config/ticketConfiguration")]
        [LicenseAuthorize]
        [HttpHeader(Name = "hd-group-id", Required = false, ValidWithFeatureToggleId = "Groups")]
        public Task<TicketConfig> UpdateTicketConfiguration(TicketConfig ticketConfiguration)
        {
            SecurityProvider.EnsureCan("UpdateTicketConfiguration", User.Identity as ClaimsIdentity, "TicketConfig", ticketConfiguration);
            Log.TraceBegin();

            if (ticketConfiguration == null)
            {
                throw new ArgumentNullException("ticketConfiguration");
            }

            var updated = ConfigurationProvider.UpdateConfiguration(ticketConfiguration);

            Log.TraceEnd();
            return Task.FromResult(updated);
        }

        /// <summary>
        /// Reads TicketConfig fresh from the configuration provider on each call, unlike
        /// TicketSearchLimit, which is fixed in the constructor.
        /// </summary>
        [HttpGet]
        [Route("config/ticketConfiguration")]
        [HttpHeader(Name = "hd-group-id", Required = false, ValidWithFeatureToggleId = "Groups")]
        public Task<TicketConfig> GetTicketConfiguration()
        {
            Log.TraceBegin();

            var config = ConfigurationProvider.ReadConfiguration<TicketConfig>();

            Log.TraceEnd();
            return Task.FromResult(config);
        }

        /// <summary>
        /// Sets the group that new tickets default to, after DtcgSecurityProvider authorizes the
        /// change. The chosen id must belong to a group in the injected list and that group must
        /// not be disabled. Either failure answers 422, and nothing is saved.
        /// </summary>
        [LicenseAuthorize]
        [HttpPut]
        [Route("config/defaultTicketCreationGroup")]
        public Task<DefaultTicketCreationGroupConfig> UpdateDefaultTicketCreationGroupConfig(DefaultTicketCreationGroupConfig defaultTicketCreationGroupConfig)
        {
            DtcgSecurityProvider.EnsureCan("UpdateDefaultTicketCreationGroupConfig", (User.Identity as ClaimsIdentity), "DefaultTicketCreationGroupConfig", defaultTicketCreationGroupConfig);
            Log.TraceBegin();

            if (defaultTicketCreationGroupConfig == null)
            {
                throw new ArgumentNullException("defaultTicketCreationGroupConfig");
            }

            // For example, with groups 1 and 2 injected, choosing id 3 fails here with 422.
            if (!Groups.ToList().Exists(x => x.GroupId == defaultTicketCreationGroupConfig.DefaultTicketCreationGroupId))
            {
                throw new HttpResponseException((HttpStatusCode)422);
            }

            // First always finds a match here, because the existence check above has already
            // passed. A disabled match is refused with the same 422 status.
            if (Groups.Where(x => x.GroupId == defaultTicketCreationGroupConfig.DefaultTicketCreationGroupId).First().IsDisabled)
            {
                throw new HttpResponseException((HttpStatusCode)422);
            }
            
            var updated = ConfigurationProvider.UpdateConfiguration(defaultTicketCreationGroupConfig);

            Log.TraceEnd();
            return Task.FromResult(updated);
        }

        /// <summary>
        /// Reads the default ticket creation group section. Beyond the class-level attributes, no
        /// claim or license check applies.
        /// </summary>
        [HttpGet]
        [Route("config/defaultTicketCreationGroup")]
        public Task<DefaultTicketCreationGroupConfig> GetDefaultTicketCreationGroupConfig()
        {
            Log.TraceBegin();

            var config = ConfigurationProvider.ReadConfiguration<DefaultTicketCreationGroupConfig>();

            Log.TraceEnd();
            return Task.FromResult(config);
        }
    }
}
