using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Service.Contracts.Search;
using Dratavo.HelpDesk.Service.Contracts.Ticket;

namespace Dratavo.HelpDesk.Service.Search.RestApi.Providers
{
    /// <summary>
    /// Computes grouped ticket statistics for the statistics endpoint. This provider is disposed
    /// together with the controller that uses it.
    /// </summary>
    public interface ISearchStatisticsProvider : IDisposable
    {
        /// <summary>
        ///     Gets the ticket statistics using the provided filtering criteria.
        /// </summary>
        /// <param name="groupProperty">
        ///     Property on which to group the tickets. Only a single property allowed currently. Case
        ///     insensitive.
        /// </param>
        /// <param name="searchText">Search criteria to look for in a subset of tickets properties</param>
        /// <param name="ticketIds">
        ///     The set of ticket ids to search. Only tickets in the set are candidates for returning in the
        ///     results.
        /// </param>
        /// <param name="filter">Conditions for filtering the results</param>
        /// <param name="sortOrder">The sort order for results</param>
        /// <param name="take">
        ///     Maximum number of tickets to be returned. If zero, only matching ticket count will be returned.
        /// </param>
        /// <param name="skip">Number of records to skip before returning results.</param>
        /// <param name="timeZoneOffsetInMinutes">
        ///     Timezone offset for client's time zone, the client sends their local DateTime values for filtering criteria,
        ///     so we need this information to convert it to UTC time
        /// </param>
        /// <param name="request">HttpRequestMessage object for this request</param>
        /// <returns>
        ///     A list of <typeparamref name="object" /> containing the results of the grouped tickets along with their
        ///     matching count.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures",
            Justification = "This is by design")]
        SearchResult<object> GetTicketStatistics(string groupProperty, string searchText,
            IEnumerable<string> ticketIds, FilterCollection<ExtendedTicketModel> filter,
            SortOrderCollection<ExtendedTicketModel> sortOrder, int take, int skip, int? timeZoneOffsetInMinutes, HttpRequestMessage request);
    }
}
