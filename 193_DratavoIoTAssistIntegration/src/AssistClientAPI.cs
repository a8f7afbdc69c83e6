/*
 * Wraps a help-desk REST service for IoT code by turning plain arguments into service models and
 * back. AuthenticateManual requests a JWT from the account endpoint, then builds ticket and search
 * clients that carry that token. CreateTicket, SearchTicketsByDevice and SetTicketStatus all use
 * those client fields, so AuthenticateManual must finish first. Search hits are copied into
 * AssistTicketModel entries inside a TicketSearchResult, together with the server's total count.
 */
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Framework.Security.Permissions;
using Dratavo.HelpDesk.Service.Client;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.IoT.AssistIntegration
{
    public class AssistClientAPI : IAssistClientAPI
    {
        public AssistClientAPI()
        {
        }

        #region Private members

        private JwtAudience _jwtAudience;

        private string _token;

        //the correct type of DRATAVO Assist-style API client for the actions that we need to perform
        private TicketServiceClient _ticketService;

        private SearchServiceClient _searchService;

        private GroupServiceClient _groupService;

        private string _baseRestUriForRawQueries;


        public async Task AuthenticateManual(string username, string password, string base64secret, string clientid, string issuer, string certPath, string restApiBase, int defaultGroupId)
        {
            _baseRestUriForRawQueries = restApiBase;

            _jwtAudience = new JwtAudience();

            _jwtAudience.Base64Secret = base64secret;
            _jwtAudience.ClientId = clientid;
            _jwtAudience.Issuer = issuer;
            _jwtAudience.GrantType = "code";

            var endPointConfig = new RestApiConfig()
            {
                Name = "accountRestApi",
                BaseUri = restApiBase + "account/",
                IsUntrustedCertificate = true,
                PortNumber = 443,
                CertificatePath = certPath
            };

            var accountService = new AccountServiceClient(endPointConfig);

            // to create an access token
            var jwtResult = await accountService.RequestToken(_jwtAudience, username, password);
            // The token is stored under lockingObject before it is applied to the ticket and
            // search clients below.
            lock(lockingObject)
            {
                _token = jwtResult.Token;
            }

            //add in the Ticket Svc Client
            endPointConfig = new RestApiConfig()
            {
                Name = "ticketsRestApi",
                BaseUri = restApiBase + "tickets/",
                IsUntrustedCertificate = true,
                PortNumber = 443,
                CertificatePath = certPath
            };

            _ticketService = new TicketServiceClient(endPointConfig);
            _ticketService.Connection.ApplyToken(_token);
            _ticketService.Connection.ApplyGroupHeader(defaultGroupId);


            //add in the Search Svc Client
            endPointConfig = new RestApiConfig()
            {
                Name = "searchRestApi",
                BaseUri = restApiBase + "search/",
                IsUntrustedCertificate = true,
                PortNumber = 443,
                CertificatePath = certPath
            };
            _searchService = new SearchServiceClient(endPointConfig);
            _searchService.Connection.ApplyToken(_token);

        }

        /// <summary>
        /// Two calls in sequence: the ticket is created, then its status is set with a second
        /// request. priority is lowercased, so a null priority throws before any request. The
        /// returned id comes from the creation response.
        /// </summary>
        public async Task<string> CreateTicket(string title, string description, string priority, string method,
            Guid reporterPublicId, string status, IEnumerable<string> deviceIds)
        {
            var newTicket = new DraftTicketModel()
            {
                Title = title,
                Description = description,
                Priority = priority.ToLower(),
                ReportedMethod = method,
                AssociatedDeviceIds = deviceIds,
                ReporterPublicId = reporterPublicId
            };

            TicketModel ticketResult = await _ticketService.CreateTicket(newTicket);

            var ticketId = ticketResult.TicketId;
            ticketResult = await _ticketService.UpdateTicketStatus(ticketId, new ValueModel<string>(status));
            
            return ticketId;
        }

        /// <summary>
        /// A title filter is added only for non-empty searchText; otherwise filters stays null.
        /// sortProperty is looked up by reflection, which matches names case-sensitively and gives
        /// null for an unknown name.
        /// </summary>
        public async Task<TicketSearchResult> SearchTicketsByDevice(string deviceId, string searchText, string sortProperty, bool sortAsc, int? skip, int? take)
        {
            TicketSearchResult ticketSearchResult = new TicketSearchResult();

            FilterCollection<ExtendedTicketModel> filters = null;
            if (!string.IsNullOrEmpty(searchText))
            {
                filters = new FilterCollection<ExtendedTicketModel>();
                filters.Add("title", new List<string> { searchText });
            }
            var sort = typeof(ExtendedTicketModel).GetProperty(sortProperty);
            
            // set default order sort from present to ancient (bigId first...)
            ListSortDirection sortDirection = ListSortDirection.Descending;
            // Without sortAsc the order stays descending.
            if (sortAsc)
            {
                sortDirection = ListSortDirection.Ascending;
            }
            var sortOrder = new SortOrder<ExtendedTicketModel>(sort, sortDirection);

            var sortOrderCollection = new SortOrderCollection<ExtendedTicketModel>();

            sortOrderCollection.Add(sortOrder);
            // take is passed before skip here.
            var result = await _searchService.GetTicketWithAssociatedDevicesAsync(deviceId, filters, sortOrderCollection, take, skip);
            foreach (var t in result.Results)
            {
                var AssistTicketModel = new AssistTicketModel
                {
                    Title = t.Title,
                    Description = t.Description,
                    Priority = t.Priority,
                    Status = t.Status,
                    TicketId = t.TicketId
                };
                ticketSearchResult.ticketModels.Add(AssistTicketModel);
            }

            // This is the server's total, so with paging it can exceed ticketModels.Count, for
            // example 57 total with take 10 giving 10 models.
            ticketSearchResult.totalRecordsAvailable = result.Total;
            return ticketSearchResult;
        }

        /// <summary>
        /// The fixed text "note" is sent with every status change.
        /// </summary>
        public async Task SetTicketStatus(string ticketId, string status)
        {
            var ticketResult = await _ticketService.UpdateTicketStatus(ticketId, status, "note");
        }


        /// <summary>
        /// In this class it guards only the _token assignment.
        /// </summary>
        private object lockingObject = new object();

        #endregion private members
    }

    /// <summary>
    /// Flat copy of a ticket's display fields. ToString gives, for example, "42 - Pump fault - high
    /// priority - status open".
    /// </summary>
    public class AssistTicketModel
    {
        public string Title;
        public string Description;
        public string Priority;
        public string Status;
        public string TicketId;

        public override string ToString()
        {
            return this.TicketId + " - " + this.Title + " - " + this.Priority + " priority - status " + this.Status;
        }
    }

    /// <summary>
    /// Endpoint settings handed to each service client; AuthenticateManual sets Name, BaseUri,
    /// PortNumber, CertificatePath and IsUntrustedCertificate.
    /// </summary>
    class RestApiConfig : IRestApiConfig
    {
        public IEnumerable<IEndPointConfig> ApiEndPoints {get; set;}

        public string BaseUri { get; set; }

        public string CertificatePath { get; set; }

        public string CertificateSerialNumber { get; set; }

        public bool IsUntrustedCertificate { get; set; }

        public string Name { get; set; }

        public int PortNumber { get; set; }
    }

    /// <summary>
    /// ticketModels starts empty so results can be added at once. exception and httpStatusCode keep
    /// their defaults of null and OK in this file.
    /// </summary>
    public class TicketSearchResult
    {
        public List<AssistTicketModel> ticketModels = new List<AssistTicketModel>();
        public int totalRecordsAvailable;
        public Exception exception = null;
        public System.Net.HttpStatusCode httpStatusCode = System.Net.HttpStatusCode.OK;
    }

}
