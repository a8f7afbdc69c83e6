using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.ModelBinding;
using log4net;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.Controllers;
using Dratavo.HelpDesk.Framework.RestApi.ModelBinders;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.SelfHost.Filters;
using Dratavo.HelpDesk.Service.Contracts.Search;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Search.RestApi.Providers;

namespace Dratavo.HelpDesk.Service.Search.RestApi.Controllers
{
    /// <summary>
    ///     Exposes the low level ticket search functionallity that are available
    /// </summary>
    [LicenseAuthorize(LicenseStatus.Full)]
    // ReSharper disable UnusedMember.Global
    // ReSharper disable MemberCanBePrivate.Global
    // ReSharper disable UnusedAutoPropertyAccessor.Local
    [RoutePrefix("")]
    [Authorize]
    public class SearchController : BasicController, ISearchService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SearchController));

        /// <summary>
        /// Names of the properties declared directly on ExtendedTicketModel, without inherited
        /// ones. A filter or sort that touches any of these names cannot be answered by the ticket
        /// service, so the request stays here.
        /// </summary>
        private static readonly string[] ExtendedTicketModelProperties =
            typeof(ExtendedTicketModel).GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public |
                                                      BindingFlags.Instance)
                .Select(property => property.Name)
                .ToArray();

        public SearchController(ISearchProvider searchProvider,
            ISearchStatisticsProvider searchStatisticsProvider)
        {
            SearchProvider = searchProvider;
            SearchStatisticsProvider = searchStatisticsProvider;
        }

        private ISearchProvider SearchProvider { get; set; }
        private ISearchStatisticsProvider SearchStatisticsProvider { get; set; }

        /// <summary>
        /// Decides whether a count request can be forwarded unchanged to the ticket service's Count
        /// endpoint. Free text search always stays here. A null filter list passes, but one filter
        /// collection that uses an extended property is enough to keep the whole request local.
        /// </summary>
        public static bool CanPassThruTicketCount(
           IEnumerable<FilterCollection<ExtendedTicketModel>> filter,
           string searchText)
        {
            Log.TraceBegin();

            var result = String.IsNullOrEmpty(searchText);

            if (result)
            {
                result = filter == null ||
                         filter.All(f => !f.ContainsAnyPropertyExpression(ExtendedTicketModelProperties));
            }

            Log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Decides whether a search request can be forwarded to the ticket service's Search
        /// endpoint. Four conditions must all hold, checked in this order: no search text, no
        /// extended property in the filter, no extended property in the sort order, and no text/csv
        /// in the Accept header. CSV output is only produced locally.
        /// </summary>
        public static bool CanPassThruTicketSearch(
           HttpActionContext actionContext,
           string searchText,
           FilterCollection<ExtendedTicketModel> filter,
           SortOrderCollection<ExtendedTicketModel> order)
        {
            Log.TraceBegin();

            // The Accept header check below needs the request, so a missing context is rejected
            // before any other test.
            if (actionContext == null)
            {
                throw new ArgumentNullException(nameof(actionContext));
            }

            var result = String.IsNullOrEmpty(searchText);

            if (result)
            {
                result = filter == null || !filter.ContainsAnyPropertyExpression(ExtendedTicketModelProperties);
            }

            if (result)
            {
                result = order == null || !order.ContainsAnyProperty(ExtendedTicketModelProperties);
            }

            if (result)
            {
                // The media type is compared without regard to case, so "TEXT/CSV" also keeps the
                // search local. If there is no Accept header, All returns true and the search is
                // forwarded.
                result =
                    actionContext.Request.Headers.Accept.All(
                        headerValue => !String.Equals(headerValue.MediaType, "text/csv", StringComparison.OrdinalIgnoreCase));
            }

            Log.TraceEnd();

            return result;
        }

        /// <summary>
        ///     Exposes the ticket search functionallity
        /// </summary>
        /// <param name="filter">Conditions for filtering the results</param>
        /// <param name="ticketIds">
        ///     The set of ticket ids to search. Only tickets in the set are candidates for returning in the
        ///     results.
        /// </param>
        /// <param name="searchText">Search criteria to look for in a subset of ticket properties</param>
        /// <param name="order">The sort order for results</param>
        /// <param name="take">
        ///     Maximum number of devices to be returned. If zero, only matching device count will be returned.
        /// </param>
        /// <param name="skip">Number of records to skip before returning results.</param>
        /// <param name="timeZoneOffset">
        ///     Timezone offset for client's time zone, the client sends their local DateTime values for filtering criteria,
        ///     so we need this information to convert it to UTC time
        /// </param>
        /// <returns>Search results</returns>
        [Route("tickets")]
        [HttpGet]
        [PassThrough(
            DestinationService = typeof(ITicketService),
            DestinationEndpointName = "Search",
            CanPassThroughMethodName = nameof(CanPassThruTicketSearch))]
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed",
            Justification = "Required for routing")]
        public Task<SearchResult<ExtendedTicketModel>> ExecuteTicketSearch(
            [ModelBinder(typeof(FilterModelBinder<ExtendedTicketModel>))] FilterCollection<ExtendedTicketModel>
                filter = null,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> ticketIds = null,
            [ModelBinder(typeof(WhitespaceStringModelBinder))] string searchText = "",
            [ModelBinder(typeof(SortOrderModelBinder<ExtendedTicketModel>))] SortOrderCollection<ExtendedTicketModel>
                order = null,
            int? take = 0,
            int? skip = 0,
            int? timeZoneOffset = null)
        {
            Log.TraceBegin();
            Log.DebugFormat("Search Input: {0}", searchText);
            Log.DebugFormat("Search Filter: {0}", filter);
            Log.DebugFormat("Search Order: {0}", order);

            // Null take and skip become 0. With take 0, the documented behaviour is that only the
            // matching count is returned.
            var result = SearchProvider.SearchTickets(searchText, ticketIds, filter, order, take ?? 0, skip ?? 0, timeZoneOffset, Request);

            Log.TraceEnd();

            return Task.FromResult(result);
        }

        /// <summary>
        ///     Exposes the ticket count functionallity
        /// </summary>
        /// <param name="filter">Conditions over which to perform the counting on.</param>
        /// <param name="searchText">Search criteria to look for in a subset of device properties</param>
        /// <returns></returns>
        [Route("tickets/count")]
        [HttpGet]
        [PassThrough(
            DestinationService = typeof(ITicketService),
            DestinationEndpointName = "Count",
            CanPassThroughMethodName = nameof(CanPassThruTicketCount))]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures",
            Justification = "This is by design")]
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed",
            Justification = "Required for routing")]
        public Task<IEnumerable<int>> GetTicketCounts(
            [ModelBinder(typeof(FilterModelBinder<ExtendedTicketModel>))] IEnumerable<FilterCollection<ExtendedTicketModel>> filter,
            [ModelBinder(typeof(WhitespaceStringModelBinder))] string searchText = "")
        {
            Log.TraceBegin();

            // A count produces one number per filter collection, so a missing or empty list is
            // rejected with 400. The pass-through check lets a null filter through, so that
            // request may never reach this point.
            if (filter == null || !filter.Any())
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            // The loop over every filter runs only when debug logging is on, which saves the cost
            // of formatting each one.
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Count Search Text: {0}", searchText);
                foreach (FilterCollection<ExtendedTicketModel> f in filter)
                {
                    Log.DebugFormat("Count Filter: {0}", f);
                }
            }

            IEnumerable<int> result = SearchProvider.CountTickets(searchText, filter, Request);

            Log.TraceEnd();

            return Task.FromResult(result);
        }

        /// <summary>
        ///     Exposes the tickets search and groups the results
        /// </summary>
        /// <param name="groupProperty">
        ///     Property on which to group the tickets. Only a single property allowed currently. Case
        ///     insensitive.
        /// </param>
        /// <param name="filter">Conditions for filtering the results</param>
        /// <param name="ticketIds">
        ///     The set of ticket ids to search. Only tickets in the set are candidates for returning in the
        ///     results.
        /// </param>
        /// <param name="searchText">Search criteria to look for in a subset of ticket properties</param>
        /// <param name="order">The sort order for results</param>
        /// <param name="take">
        ///     Maximum number of tickets to be returned. If zero, only matching ticket count will be returned.
        /// </param>
        /// <param name="skip">Number of records to skip before returning results.</param>
        /// <param name="timeZoneOffset">
        ///     Timezone offset for client's time zone, the client sends their local DateTime values for filtering criteria,
        ///     so we need this information to convert it to UTC time
        /// </param>
        /// <returns></returns>
        [Route("tickets/statistics/{groupProperty}")]
        [HttpGet]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures",
            Justification = "This is by design")]
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed",
            Justification = "Required for routing")]
        public Task<SearchResult<object>> GetTicketStatistics(string groupProperty,
            [ModelBinder(typeof(FilterModelBinder<ExtendedTicketModel>))] FilterCollection<ExtendedTicketModel>
                filter = null,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> ticketIds = null,
            [ModelBinder(typeof(WhitespaceStringModelBinder))] string searchText = "",
            [ModelBinder(typeof(SortOrderModelBinder<ExtendedTicketModel>))] SortOrderCollection<ExtendedTicketModel>
                order = null,
            int? take = 0,
            int? skip = 0,
            int? timeZoneOffset = null)
        {
            Log.TraceBegin();

            // Grouping needs a property name. Whether that name is valid is left to the statistics
            // provider.
            if (String.IsNullOrEmpty(groupProperty))
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Statistics Search Text: {0}", searchText);
            }

            // Null take and skip become 0 here as well. There is no pass-through for statistics,
            // so every request goes to the statistics provider.
            SearchResult<object> result = SearchStatisticsProvider.GetTicketStatistics(groupProperty, searchText,
                ticketIds, filter, order, take ?? 0, skip ?? 0, timeZoneOffset, Request);

            Log.TraceEnd();

            return Task.FromResult(result);
        }

        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed",
            Justification = "Required for routing")]
        [Route("devices/{deviceId}/tickets")]
        [HttpGet]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures",
            Justification = "This is by design")]
        public Task<SearchResult<ExtendedTicketModel>> GetTicketWithAssociatedDevices(
            string deviceId,
            [ModelBinder(typeof(FilterModelBinder<ExtendedTicketModel>))] FilterCollection<ExtendedTicketModel>
                filter = null,
            [ModelBinder(typeof(SortOrderModelBinder<ExtendedTicketModel>))] SortOrderCollection<ExtendedTicketModel>
                order = null,
            int? take = 0,
            int? skip = 0,
            [ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> fields = null)
        {
            Log.TraceBegin();

            // Rejects an empty device id with 400 before the provider is called.
            if (String.IsNullOrEmpty(deviceId))
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            // The provider returns a task, and it is not awaited. Its Result is read below, which
            // blocks until the search has finished.
            var searchResult = SearchProvider.GetTicketWithAssociatedDevices(deviceId, filter, order, take ?? 0, skip ?? 0, Request);

            if (fields != null)
            {
                // Materializes the fields only once, so the sequence is not enumerated again for
                // every item.
                var itemFields = fields as IList<string> ?? fields.ToList();

                // An empty fields list is treated like no list, and every property is kept.
                if (itemFields.Any())
                {
                    // Select is lazy, so Fields is only assigned when the results are enumerated,
                    // usually during serialization. Each item then shares the same itemFields
                    // list.
                    searchResult.Result.Results = searchResult.Result.Results.Select(item =>
                    {
                        item.Fields = itemFields;
                        return item;
                    });
                }
            }

            Log.TraceEnd();

            return searchResult;
        }

        /// <summary>
        /// The controller disposes both providers it receives. Each one should therefore be a
        /// separate instance for every controller, not a shared one.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (SearchProvider != null)
                {
                    SearchProvider.Dispose();
                }
                if (SearchStatisticsProvider != null)
                {
                    SearchStatisticsProvider.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
