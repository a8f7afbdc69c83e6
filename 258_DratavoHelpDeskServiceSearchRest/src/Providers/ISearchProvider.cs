using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Service.Contracts.Search;
using Dratavo.HelpDesk.Service.Contracts.Ticket;

namespace Dratavo.HelpDesk.Service.Search.RestApi.Providers
{
    /// <summary>
    ///     Provides API access to the search functionality that is available
    /// </summary>
    public interface ISearchProvider : IDisposable
    {
        /// <summary>
        ///     Returns extended tickets along with some maintained metrics based on the provided input
        /// </summary>
        /// <param name="searchText">Search criteria to look for in a subset of ticket properties</param>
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
        /// <returns>Results</returns>
        SearchResult<ExtendedTicketModel> SearchTickets(string searchText,
            IEnumerable<string> ticketIds, FilterCollection<ExtendedTicketModel> filter,
            SortOrderCollection<ExtendedTicketModel> sortOrder, int take, int skip, int? timeZoneOffsetInMinutes, HttpRequestMessage request);

        /// <summary>
        ///     Performs a count of the tickets based on the specified filters.
        /// </summary>
        /// <param name="searchText">Search criteria to look for in a subset of tickets properties</param>
        /// <param name="filters">The filtering criteria to use.</param>
        /// <param name="request">HttpRequestMessage object for this request</param>
        /// <returns>
        ///     An array of integers containing the count of the filtered tickets for each provided criterion.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures",
            Justification = "This is by design")]
        IEnumerable<int> CountTickets(string searchText, IEnumerable<FilterCollection<ExtendedTicketModel>> filters, HttpRequestMessage request);

        /// <summary>
        /// Gets the associated device such ticket for a specific device id.
        /// </summary>
        /// <param name="deviceId">Device id of the device to match for tickets search.</param>
        /// <param name="filter">Extra filter conditions such as ticket fields, etc to put on search query.</param>
        /// <param name="order">The order by fields and their order.</param>
        /// <param name="take">
        ///     Maximum number of devices to be returned. If zero, only matching device count will be returned.
        /// </param>
        /// <param name="skip">Number of records to skip before returning results.</param>
        /// <returns>The list of tickets associated with the specified device id.</returns>
        /// <param name="request">HttpRequestMessage object for this request</param>
        Task<SearchResult<ExtendedTicketModel>> GetTicketWithAssociatedDevices(string deviceId, FilterCollection<ExtendedTicketModel> filter, SortOrderCollection<ExtendedTicketModel> order, int take, int skip, HttpRequestMessage request);
    }
}
