#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using log4net;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.Controllers;
using Dratavo.HelpDesk.Framework.RestApi.ModelBinders;
using Dratavo.HelpDesk.Service.Contracts.Ticket;
using Dratavo.HelpDesk.Service.Contracts.TicketStatistics;
using Dratavo.HelpDesk.Service.Ticket.RestApi.Providers;

using SuppressMessageAttribute = System.Diagnostics.CodeAnalysis.SuppressMessageAttribute;

#endregion

namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Controllers
{
    /// <summary>
    /// Handles Ticket REST requests.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "IDisposable is only included because of inheritence from IBasicConnection and it will not work otherwise")]
    [RoutePrefix("statistics")]
    public class TicketStatisticsController : BasicController, ITicketStatisticsService
    {
        #region Private Static Data Members

        /// <summary>
        /// The current log class.
        /// </summary>
        static readonly ILog Log = LogManager.GetLogger(typeof (TicketStatisticsController));

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance with the given ticket provider.
        /// </summary>
        public TicketStatisticsController(ITicketProvider ticketProvider)
        {
            // The ticket provider is passed in through the constructor and can also be replaced
            // through the public setter. Every endpoint reads it on each call.
            TicketProvider = ticketProvider;
        }

        /// <summary>
        /// See <see cref="ITicketProvider"/>.
        /// </summary>
        public ITicketProvider TicketProvider { get; set; }

        #endregion

        /// <summary>
        /// Returns statisitcs for tickets being properly associated to devices.
        /// </summary>
        /// <param name="ticketIds">The ticket id if required.</param>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Required for asynchronous signature")]
        [HttpPost]
        [Route("devices/to/tickets")]
        public Task<IEnumerable<TicketStatistic>> GetDeviceStatisticsByPost([FromBody] IEnumerable<string> ticketIds)
        {
            #region Logging...
            Log.TraceBegin();
            #endregion

            #region Set up method parameters...
            // The POST route lets a caller send a long id list in the body in place of the query
            // string. Every other selection argument keeps its default, so the result matches a
            // GET that passes only ticket ids.
            Task<IEnumerable<TicketStatistic>> returnValue = GetDeviceStatistics(ticketIds);
            #endregion

            #region Logging...
            Log.TraceEnd();
            #endregion

            return returnValue;
        }

        /// <summary>
        /// Returns statisitcs for tickets being properly associated to devices.
        /// </summary>
        /// <param name="ticketIds">The ticket id if required.</param>
        /// <param name="filter">The filter if required.</param>
        /// <param name="searchText">The search text if required.</param>
        /// <param name="excludeIds">The result Ids to exclude.</param>
        /// <param name="take">The number of records to take if required.</param>
        /// <param name="skip">The number of records to skip if required.</param>
        /// <returns>Returns statisitcs for tickets being properly associated to devices.</returns>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Required for routing")]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Required for asynchronous signature")]
        [Route("devices/to/tickets")]
        [HttpGet]
        public Task<IEnumerable<TicketStatistic>> GetDeviceStatistics(
            [ModelBinderAttribute(typeof(CsvModelBinder))] IEnumerable<string> ticketIds = null,
            [ModelBinderAttribute(typeof(FilterModelBinder<TicketModel>))] FilterCollection<TicketModel> filter = null,
            [ModelBinderAttribute(typeof(WhitespaceStringModelBinder))] string searchText = null,
            [ModelBinderAttribute(typeof(CsvModelBinder))] IEnumerable<string> excludeIds = null,
            int? take = null,
            int? skip = null)
        {
            #region Logging...
            Log.TraceBegin();
            #endregion

            #region Set up method parameters...
            // Device counts come from two provider calls: the first selects tickets with the
            // caller's ids, filter, search text, exclusions and paging, and the second looks up
            // device associations for just those ticket ids, with every other argument left empty
            // or zero. Paging therefore limits the tickets that are considered, not the device
            // groups that come back. A ticket linked to no device adds nothing to any count.
            IEnumerable<TicketStatistic> returnValue = TicketProvider.GetAssociatedDevices(
                    TicketProvider.GetTickets(
                        ticketIds, 
                        filter,
                        searchText, 
                        excludeIds,
                        null, 
                        take ?? 0, 
                        skip ?? 0).Results.Select(ticket => ticket.TicketId),
                    null,
                    null,
                    0,
                    0)
                .GroupBy(pair => pair.DeviceId, pair => pair.TicketId)
                .Select(grp => new TicketStatistic
                {
                    Key = grp.Key,
                    Value = grp.Count(),
                });
    
            #endregion

            #region Logging...
            Log.TraceEnd();
            #endregion

            // The statistics are built synchronously, and Task.FromResult only wraps them to match
            // the asynchronous signature. The grouping is a deferred LINQ query, so it runs when
            // the result is enumerated, which is after TraceEnd has been logged.
            return Task.FromResult(returnValue);
        }

        /// <summary>
        /// Returns statisitcs for tickets being properly associated to devices.
        /// </summary>
        /// <param name="ticketIds">The ticket id if required.</param>
        /// <param name="filter">The filter if required.</param>
        /// <param name="searchText">The search text if required.</param>
        /// <param name="excludeIds">The result Ids to exclude.</param>
        /// <param name="take">The number of records to take if required.</param>
        /// <param name="skip">The number of records to skip if required.</param>
        /// <returns>Returns statisitcs for tickets being properly associated to devices.</returns>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Required for routing")]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Required for asynchronous signature")]
        [HttpGet]
        [Route("assignees/to/tickets")]
        public Task<IEnumerable<TicketStatistic>> GetAssigneeStatistics(
            [ModelBinderAttribute(typeof (CsvModelBinder))] IEnumerable<string> ticketIds = null,
            [ModelBinderAttribute(typeof (FilterModelBinder<TicketModel>))] FilterCollection<TicketModel> filter = null,
            [ModelBinderAttribute(typeof(WhitespaceStringModelBinder))] string searchText = null,
            [ModelBinderAttribute(typeof (CsvModelBinder))] IEnumerable<string> excludeIds = null,
            int? take = null,
            int? skip = null)
        {
            #region Logging...
            Log.TraceBegin();
            #endregion

            #region Set up method parameters...
            // Tickets are grouped by assignee, and each group's count becomes the statistic. For
            // example, tickets T1 and T2 assigned to A and T3 assigned to B give A=2 and B=1. The
            // key comes from ToString on the assignee id, so its text follows that type's
            // formatting.
            IEnumerable<TicketStatistic> returnValue = TicketProvider.GetTickets(
                    ticketIds, 
                    filter, 
                    searchText, 
                    excludeIds,
                    null, 
                    take ?? 0, 
                    skip ?? 0).Results
                .GroupBy(ticket => ticket.AssigneeId, ticket => ticket.TicketId)
                .Select(grp => new TicketStatistic
                {
                    Key = grp.Key.ToString(),
                    Value = grp.Count(),
                });

            #endregion

            #region Logging...
            Log.TraceEnd();
            #endregion

            return Task.FromResult(returnValue);
        }
    }
}
