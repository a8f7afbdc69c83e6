/*
 * Answers help-desk ticket searches by combining several remote services. Tickets come from the
 * ticket service, name matches go through the reporter service, and the merged tickets are given
 * user display names and tags before local filtering, time zone shifting, sorting and paging.
 * SearchTickets is the central path, and CountTickets runs it once and counts the result for each
 * filter. GetTicketWithAssociatedDevices takes a separate path, from device associations to
 * batched ticket fetches. SplitFilter decides whether a filter can go to the ticket service or
 * must run locally after enrichment, and Dispose releases the ticket, reporter and tag service
 * clients.
 */
namespace Dratavo.HelpDesk.Service.Search.RestApi.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Net.Http;
    using System.Reflection;
    using System.Threading.Tasks;
    using log4net;
    using Dratavo.HelpDesk.Framework.Client.Models;
    using Dratavo.HelpDesk.Framework.Core;
    using Dratavo.HelpDesk.Framework.Security.Clients;
    using Dratavo.HelpDesk.Service.Contracts.Reporter;
    using Dratavo.HelpDesk.Service.Contracts.Search;
    using Dratavo.HelpDesk.Service.Contracts.Ticket;
    using Dratavo.HelpDesk.Service.Contracts.UserInfo;

    public class DefaultSearchProvider : ISearchProvider, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DefaultSearchProvider));

        /// <summary>
        /// Names of the public instance properties declared directly on ExtendedTicketModel;
        /// DeclaredOnly leaves out inherited ones. SplitFilter uses these names to spot filters the
        /// ticket service cannot evaluate.
        /// </summary>
        private static readonly string[] ExtendedTicketModelProperties =
            typeof(ExtendedTicketModel).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Select(property => property.Name)
                .ToArray();

        /// <summary>
        /// Set by the first Dispose call so that later calls return at once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Keeps the four service clients and the search config. SearchTickets calls all four
        /// services, while the device path calls only the ticket service.
        /// </summary>
        public DefaultSearchProvider(ITicketService ticketSvc, IReporterService reportersSvc, ITicketTagsService ticketTagsSvc, IUserInfoService userInfoSvc, SearchConfig searchConfig)
        {
            TicketSvc = ticketSvc;
            ReporterSvc = reportersSvc;
            TicketTagsSvc = ticketTagsSvc;
            UserInfoSvc = userInfoSvc;
            SearchConfig = searchConfig;
        }

        /// <summary>
        /// A finalizer run calls Dispose(false), which only sets the flag, so the service clients
        /// are released only through an explicit Dispose.
        /// </summary>
        ~DefaultSearchProvider()
        {
            Dispose(false);
        }

        public ITicketService TicketSvc { get; set; }

        public IReporterService ReporterSvc { get; set; }

        public ITicketTagsService TicketTagsSvc { get; set; }

        public IUserInfoService UserInfoSvc { get; set; }

        private SearchConfig SearchConfig { get; set; }

        /// <summary>
        /// Splits the filter in an all-or-nothing way. If ContainsAnyPropertyExpression reports any
        /// of the ExtendedTicketModelProperties names, ticketFilter stays empty and resultFilter is
        /// the whole filter, applied locally. Otherwise every expression is copied into
        /// ticketFilter and resultFilter stays null. Example: a filter on a ticket field plus one
        /// on an extended field sends nothing to the ticket service.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1021:AvoidOutParameters",
            Justification = "Design choice")]
        public static void SplitFilter(
            FilterCollection<ExtendedTicketModel> filter,
            out FilterCollection<TicketModel> ticketFilter,
            out FilterCollection<ExtendedTicketModel> resultFilter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // Both out values are assigned before any return, and ticketFilter is never left null,
            // so callers can pass it straight to the service.
            ticketFilter = new FilterCollection<TicketModel>();
            resultFilter = null;
            if (filter.ContainsAnyPropertyExpression(ExtendedTicketModelProperties))
            {
                resultFilter = filter;
                return;
            }

            foreach (IFilterExpression filterExpression in filter.Expressions)
            {
                ticketFilter?.Add(filterExpression);
            }
        }

        /// <summary>
        /// Returns one page of matching tickets plus the total match count. Both service searches
        /// run unpaged (take and skip are 0), and paging is applied here after merging, enrichment
        /// and local filtering.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "By design")]
        public SearchResult<ExtendedTicketModel> SearchTickets(
            string searchText,
            IEnumerable<string> ticketIds,
            FilterCollection<ExtendedTicketModel> filter,
            SortOrderCollection<ExtendedTicketModel> sortOrder,
            int take,
            int skip,
            int? timeZoneOffsetInMinutes,
            HttpRequestMessage request)
        {
            Log.TraceBegin();

            // A null filter becomes an empty collection, so SplitFilter receives a non-null
            // argument.
            if (filter == null)
            {
                filter = new FilterCollection<ExtendedTicketModel>();
            }

            // Each service connection gets the caller's request before any service call. All four
            // services are called later in this method, some from parallel threads.
            TicketSvc.Connection.ApplyToken(request);
            ReporterSvc.Connection.ApplyToken(request);
            TicketTagsSvc.Connection.ApplyToken(request);
            UserInfoSvc.Connection.ApplyToken(request);

            IEnumerable<ExtendedTicketModel> reporterTickets = null;
            IEnumerable<ExtendedTicketModel> ticketResults = null;

            FilterCollection<TicketModel> ticketFilter;
            FilterCollection<ExtendedTicketModel> resultFilter;
            SplitFilter(filter, out ticketFilter, out resultFilter);
            // Ticket text search and reporter search run in parallel, and the calling thread
            // blocks on both results. Text beginning with "#" goes only to the ticket text search.
            // Example: "printer" runs both searches and "#1234" runs one. For null or empty text
            // the reporter branch still runs, but SearchReporters returns no reporters, so it
            // yields no tickets.
            if (searchText.IsNullOrEmpty() || !searchText.StartsWith("#", StringComparison.OrdinalIgnoreCase))
            {
                Parallel.Invoke(
                     () => { reporterTickets = SearchTicketsByReporters(searchText, ticketIds, ticketFilter, 0, 0).Result; },
                     () => { ticketResults = SearchTicketsBySearchText(searchText, ticketIds, ticketFilter, 0, 0).Result; });
            }
            else
            {
                // Here reporterTickets stays null, and the IsNullOrEmpty check below takes the
                // plain path.
                ticketResults = SearchTicketsBySearchText(searchText, ticketIds, ticketFilter, 0, 0).Result;
            }

            // Using GroupBy to order tickets in a stable manner.
            // results from the ticket search and the reporter search may have the same ticket, but different ticket models.
            // We are taking the first ticket models and discarding the rest when the tickets are the same
            List<ExtendedTicketModel> cumulativeResults;
            if (!reporterTickets.IsNullOrEmpty())
            {
                // Text matches come before reporter matches, and GroupBy keeps keys in order of
                // first appearance. Example: text results A, B and reporter results B', C merge to
                // A, B, C, where B is the text-search model.
                cumulativeResults = ticketResults.Concat(reporterTickets).GroupBy(t => t.TicketId).Select(t => t.First()).ToList();
            }
            else
            {
                cumulativeResults = ticketResults.ToList();
            }

            // Enrichment must come before the local result filter, because that filter can refer
            // to names and tags that only these calls fill in.
            this.PopulateUserInfo(cumulativeResults);
            // Wait blocks until the tag service call finishes, so Tags are set before filtering.
            this.PopulateTags(cumulativeResults).Wait();

            if (!resultFilter.IsNullOrEmpty())
            {
                cumulativeResults = cumulativeResults.Where(resultFilter.GetLambdaFunction()).ToList();
            }

            // The shift comes after filtering, so date conditions in resultFilter compare against
            // the unshifted values, and sorting sees the shifted ones.
            if (timeZoneOffsetInMinutes.HasValue)
            {
                ApplyTimeZoneOffset(cumulativeResults, timeZoneOffsetInMinutes.Value);
            }

            var searchResult = new SearchResult<ExtendedTicketModel>();
            searchResult.Results = cumulativeResults;
            // Total is counted after local filtering but before sorting and paging. Example: 42
            // matches with skip 20 and take 10 give Total 42 and 10 Results.
            searchResult.Total = searchResult.Results.Count();

            if (sortOrder != null)
            {
               searchResult.Results = sortOrder.Sort(searchResult.Results);
            }

            // Skip is applied before Take. Values of zero or below turn that step off, so 0 and 0
            // return every match.
            if (skip > 0)
            {
                searchResult.Results = searchResult.Results.Skip(skip);
            }

            if (take > 0)
            {
                searchResult.Results = searchResult.Results.Take(take);
            }

            // Materializes the lazy sort and paging chain into a list before returning.
            searchResult.Results = searchResult.Results.ToList();

            Log.TraceEnd();
            return searchResult;
        }

        /// <summary>
        /// Returns one count per filter, in the same order as the filters. All counts come from a
        /// single unpaged, unfiltered SearchTickets run over the same search text.
        /// </summary>
        public IEnumerable<int> CountTickets(
            string searchText,
            IEnumerable<FilterCollection<ExtendedTicketModel>> filters,
            HttpRequestMessage request)
        {
            Log.TraceBegin();

            // A null filter sequence and an empty one both raise ArgumentNullException.
            if (filters == null || !filters.Any())
            {
                throw new ArgumentNullException("filters");
            }

            // With no filter, sort, paging or time zone offset, Results holds every ticket that
            // matches the text as a materialized list, so the repeated Count calls below enumerate
            // memory only.
            var results = this.SearchTickets(searchText, null, null, null, 0, 0, null, request).Results;
            var counts = new List<int>();
            foreach (var filter in filters)
            {
                // An empty filter counts every result, so the lambda step is skipped for it.
                if (filter.Count == 0)
                {
                    counts.Add(results.Count());
                }
                else
                {
                    counts.Add(results.Count(filter.GetLambdaFunction()));
                }
            }

            Log.TraceEnd();
            return counts;
        }

        /// <summary>
        /// Returns result tickets associated with a given device.
        /// </summary>
        /// <param name="deviceId">Device id</param>
        /// <param name="filter">Filter object to filter the result</param>
        /// <param name="order">Sorting order to sort the result</param>
        /// <param name="take">Take result</param>
        /// <param name="skip">Skip result</param>
        /// <param name="request">Http request to be passed to Tickets Service</param>
        /// <returns>Search result with list of tickets</returns>
        public async Task<SearchResult<ExtendedTicketModel>> GetTicketWithAssociatedDevices(
            string deviceId,
            FilterCollection<ExtendedTicketModel> filter,
            SortOrderCollection<ExtendedTicketModel> order,
            int take,
            int skip,
            HttpRequestMessage request)
        {
            // Unlike SearchTickets, this path fills in no user names or tags. The whole filter
            // runs locally, including conditions on extended fields.
            Log.TraceBegin();

            if (filter == null)
            {
                filter = new FilterCollection<ExtendedTicketModel>();
            }

            // Only the ticket service is called on this path, so only its connection receives the
            // request.
            TicketSvc.Connection.ApplyToken(request);

            FilterCollection<DeviceAssociationModel> deviceFilter = new FilterCollection<DeviceAssociationModel>();
            deviceFilter.Add("deviceId", new[] {deviceId}, FilterOperation.Equals);

            // Collects the ticket id from each association whose deviceId equals the given value.
            List<string> ticketIds = (await TicketSvc.GetAssociatedDevices(null, deviceFilter)).Select(ticketDevice => ticketDevice.TicketId).ToList();

            // Tickets are fetched in batches of at most SearchConfig.TicketSearchMax ids and
            // converted with ShallowCopy. Filtering happens afterwards, so all associated tickets
            // are fetched first.
            IEnumerable<ExtendedTicketModel> results = (await this.GetTickets(ticketIds)).Select(ticket => ticket.ShallowCopy<TicketModel, ExtendedTicketModel>());
            results = results.Where(filter.GetLambdaFunction());

            // Where does not return an array, so the ToArray branch runs and the filtered set is
            // materialized once for both Results and Total.
            var tickets = results as ExtendedTicketModel[] ?? results.ToArray();
            var searchResult = new SearchResult<ExtendedTicketModel>
            {
                Results = tickets,
                Total = tickets.Count()
            };

            if (order != null)
            {
                searchResult.Results = order.Sort(searchResult.Results);
            }

            // Paging works as in SearchTickets: Total is the filtered count, Skip comes before
            // Take, and values of zero or below turn a step off.
            if (skip > 0)
            {
                searchResult.Results = searchResult.Results.Skip(skip);
            }

            if (take > 0)
            {
                searchResult.Results = searchResult.Results.Take(take);
            }

            searchResult.Results = searchResult.Results.ToList();

            Log.TraceEnd();
            return searchResult;
        }

        /// <summary>
        /// Batches up the getting of tickets from the ticket service
        /// </summary>
        /// <param name="ticketIds">The tickets to get</param>
        /// <returns>The tickets</returns>
        private async Task<List<TicketModel>> GetTickets(List<string> ticketIds)
        {
            // The configured limit caps the number of ids in each ticket service call. A limit of
            // zero or below makes take non-positive, so the loop never runs and the result is
            // empty.
            int limit = this.SearchConfig.TicketSearchMax;

            List<TicketModel> tickets = new List<TicketModel>();
            var ticketCount = ticketIds.Count();
            var take = ticketCount > limit ? limit : ticketCount;
            var skip = 0;

            // Example with 250 ids and a limit of 100: the first call gets ids 0 to 99, the second
            // 100 to 199, and the third 200 to 249. Then ticketCount reaches 0 and the loop ends.
            // Advancing skip by the limit is exact, because every batch except the last is full.
            while (ticketCount > 0 && take > 0)
            {
                List<string> currentTickets = ticketIds.Skip(skip).Take(take).ToList();

                // The remaining count and the next batch size are updated before the await, so the
                // loop condition already holds the next batch's size.
                ticketCount -= take;
                take = ticketCount > limit ? limit : ticketCount;

                var moreTickets = await this.TicketSvc.GetTickets(ticketIds: currentTickets);

                tickets.AddRange(moreTickets);

                skip += limit;
            }

            return tickets;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern. With disposing true it releases the ticket, reporter and tag
        /// clients, using null-conditional calls in case a property was set to null. The finalizer
        /// path skips them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            if (disposing)
            {
                this.TicketSvc?.Dispose();
                this.ReporterSvc?.Dispose();
                this.TicketTagsSvc?.Dispose();
            }

            this._disposed = true;
        }

        /// <summary>
        /// Shifts each ticket's dates in place. Creation and update dates are always shifted, and
        /// the two resolution dates only when they have a value.
        /// </summary>
        private static void ApplyTimeZoneOffset(List<ExtendedTicketModel> tickets, int timeZoneOffsetInMinutes)
        {
            foreach (ExtendedTicketModel ticket in tickets)
            {
                ticket.CreationDate = ApplyTimeZoneOffset(ticket.CreationDate, timeZoneOffsetInMinutes);
                ticket.UpdateDate = ApplyTimeZoneOffset(ticket.UpdateDate, timeZoneOffsetInMinutes);

                if (ticket.ResolutionTargetDate.HasValue)
                {
                    ticket.ResolutionTargetDate = ApplyTimeZoneOffset(
                        ticket.ResolutionTargetDate.Value, timeZoneOffsetInMinutes);
                }

                if (ticket.ResolutionDate.HasValue)
                {
                    ticket.ResolutionDate = ApplyTimeZoneOffset(
                        ticket.ResolutionDate.Value, timeZoneOffsetInMinutes);
                }
            }
        }

        /// <summary>
        /// Copies only the ticks, so the result has DateTimeKind.Unspecified whatever the input
        /// Kind. It then subtracts the offset. Example: with an offset of 60, 10:00 becomes 09:00,
        /// and with -120 it becomes 12:00.
        /// </summary>
        private static DateTime ApplyTimeZoneOffset(DateTime dateTime, int timeZoneOffsetInMinutes)
        {
            var orgDateTime = new DateTime(dateTime.Ticks);
            return orgDateTime.AddMinutes(timeZoneOffsetInMinutes * -1);
        }

        /// <summary>
        /// One bulk user lookup covers every ticket, and then each ticket's four name fields are
        /// filled from that shared dictionary.
        /// </summary>
        private void PopulateUserInfo(List<ExtendedTicketModel> tickets)
        {
            Dictionary<int, UserInfoModel> userInfoDictionary = GetUserInfo(tickets);

            foreach (ExtendedTicketModel ticket in tickets)
            {
                PopulateReporterName(ticket, userInfoDictionary);
                PopulateAssigneeName(ticket, userInfoDictionary);
                PopulateCreationUserName(ticket, userInfoDictionary);
                PopulateResolutionUserName(ticket, userInfoDictionary);
            }
        }

        private static void PopulateReporterName(ExtendedTicketModel ticket, Dictionary<int, UserInfoModel> userInfoDictionary)
        {
             // Only fills a missing name. Tickets from the reporter search already carry the
             // reporter's FullName, and that value is kept. The ReporterId is looked up among user
             // info ids.
             if (ticket.ReporterId > 0 && string.IsNullOrEmpty(ticket.ReporterName))
            {
                UserInfoModel userInfo;
                if (userInfoDictionary.TryGetValue(ticket.ReporterId, out userInfo))
                {
                    ticket.ReporterName = userInfo.DisplayName;
                }
            }
        }

        /// <summary>
        /// An id with no entry in the dictionary leaves the field unchanged. The creation and
        /// resolution helpers below follow the same rule.
        /// </summary>
        private static void PopulateAssigneeName(ExtendedTicketModel ticket, Dictionary<int, UserInfoModel> userInfoDictionary)
        {
            if (ticket.AssigneeId.HasValue)
            {
                UserInfoModel userInfo;
                if (userInfoDictionary.TryGetValue(ticket.AssigneeId.Value, out userInfo))
                {
                    ticket.Assignee = userInfo.DisplayName;
                }
            }
        }

        private static void PopulateCreationUserName(ExtendedTicketModel ticket, Dictionary<int, UserInfoModel> userInfoDictionary)
        {
            if (ticket.CreationUserId.HasValue)
            {
                UserInfoModel userInfo;
                if (userInfoDictionary.TryGetValue(ticket.CreationUserId.Value, out userInfo))
                {
                    ticket.CreationUser = userInfo.DisplayName;
                }
            }
        }

        private static void PopulateResolutionUserName(ExtendedTicketModel ticket, Dictionary<int, UserInfoModel> userInfoDictionary)
        {
            if (ticket.ResolutionUserId.HasValue)
            {
                UserInfoModel userInfo;
                if (userInfoDictionary.TryGetValue(ticket.ResolutionUserId.Value, out userInfo))
                {
                    ticket.ResolutionUser = userInfo.DisplayName;
                }
            }
        }

        /// <summary>
        /// Builds a map from user info id to model with a single SearchUserInfo call, blocking on
        /// its result.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "By design")]
        private Dictionary<int, UserInfoModel> GetUserInfo(List<ExtendedTicketModel> tickets)
        {
            // Reporter ids are taken under the same condition PopulateReporterName checks, so only
            // tickets without a reporter name cost a lookup.
            var reporterIds = tickets.Where(ticket => ticket.ReporterId > 0 && string.IsNullOrEmpty(ticket.ReporterName)).Select(ticket => ticket.ReporterId);
            var assigneeIds = tickets.Where(ticket => ticket.AssigneeId != null).Select(ticket => (int)ticket.AssigneeId);
            var creatorIds = tickets.Where(ticket => ticket.CreationUserId != null).Select(ticket => (int)ticket.CreationUserId);
            var resolutionIds = tickets.Where(ticket => ticket.ResolutionUserId != null).Select(ticket => (int)ticket.ResolutionUserId);

            // Distinct removes ids shared across roles or tickets. Example: one user who is the
            // assignee on three tickets and the creator of one is requested once.
            int[] userInfoIds = reporterIds.Concat(assigneeIds).Concat(creatorIds).Concat(resolutionIds).Distinct().ToArray();

            var users = new Dictionary<int, UserInfoModel>();
            // With no ids, the service is not called and an empty dictionary is returned, so every
            // lookup simply misses.
            if (userInfoIds.Any())
            {
                var result = UserInfoSvc.SearchUserInfo(searchText: null, userInfoIds: userInfoIds, count: 0).Result;
                if (result != null)
                {
                    // ToDictionary throws on a repeated key, so the service must return each
                    // UserInfoId at most once. A null result leaves the dictionary empty.
                    users = result.ToDictionary(userInfo => (int)userInfo.UserInfoId, userInfo => userInfo);
                }
            }

            return users;
        }

        /// <summary>
        /// Fetches the tag associations for all tickets in one call and assigns them by ticket id.
        /// Tickets with no entry keep their existing Tags.
        /// </summary>
        private async Task PopulateTags(List<ExtendedTicketModel> tickets)
        {
            Log.TraceBegin();

            var ticketIds = tickets.Select(ticket => ticket.TicketId);

            // An empty ticket list skips the tag service call.
            if (ticketIds.Any())
            {
                var tagDictionary = await this.TicketTagsSvc.GetTagAssociations(ticketIds);

                foreach (var ticket in tickets)
                {
                    if (tagDictionary.ContainsKey(ticket.TicketId))
                    {
                        ticket.Tags = tagDictionary[ticket.TicketId];
                    }
                }
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// Runs a text search on the ticket service with the given filter and paging, and converts
        /// each TicketModel to an ExtendedTicketModel with ShallowCopy.
        /// </summary>
        private async Task<IEnumerable<ExtendedTicketModel>> SearchTicketsBySearchText(
            string searchText,
            IEnumerable<string> ticketIds,
            FilterCollection<TicketModel> filter,
            int take,
            int skip)
        {
            Log.TraceBegin();

            Log.InfoFormat("Searching the Ticket Service for Tickets matching the text: {0}", searchText);
            var ticketSearchResults = await this.TicketSvc.GetTickets(ticketIds: ticketIds, filters: filter, searchText: searchText, take: take, skip: skip);

            Log.TraceEnd();
            // The projection is lazy, so the copies are made only when the caller enumerates, as
            // SearchTickets does when it merges.
            return ticketSearchResults.Select(ticket => ticket.ShallowCopy<TicketModel, ExtendedTicketModel>());
        }

        /// <summary>
        /// Finds reporters that match the text and then fetches their tickets. The ticket query
        /// passes null search text, so these tickets match through their reporter rather than their
        /// own text. If no reporter matches, an empty list is returned.
        /// </summary>
        private async Task<IEnumerable<ExtendedTicketModel>> SearchTicketsByReporters(
            string searchText,
            IEnumerable<string> ticketIds,
            FilterCollection<TicketModel> ticketFilter,
            int take,
            int skip,
            FilterCollection<ReporterModel> reporterFilter = null)
        {
            Log.TraceBegin();

            IEnumerable<ExtendedTicketModel> tickets = new List<ExtendedTicketModel>();

            var reporters = await this.SearchReporters(searchText, reporterFilter);

            if (reporters.Any())
            {
                // The reporterId condition is added to a new collection object rather than to the
                // instance passed in, which the parallel text search also receives.
                ticketFilter = new FilterCollection<TicketModel>(ticketFilter);
                var reporterIds = reporters.Select(reporter => reporter.ReporterId.ToString(CultureInfo.InvariantCulture));
                ticketFilter.Add(new PropertyExpression("reporterId", reporterIds));
                Log.Info("Searching for Tickets matching the found Reporters");
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Searching on reporters: {0}", string.Join(",", reporterIds));
                }

                // ToDictionary requires unique reporter ids from the reporter service.
                var reporterDictionary = reporters.ToDictionary(reporter => reporter.ReporterId, reporter => reporter);
                var ticketSearchResult = await this.TicketSvc.GetTickets(ticketIds: ticketIds, filters: ticketFilter, searchText: null, take: take, skip: skip);
                // The indexer lookup has no fallback. It relies on the reporterId condition
                // limiting the tickets to the reporters found above. The lookup runs lazily when
                // the result is enumerated.
                tickets = ticketSearchResult.Select(
                    baseTicket =>
                    {
                        var ticket = baseTicket.ShallowCopy<TicketModel, ExtendedTicketModel>();
                        ticket.ReporterName = reporterDictionary[ticket.ReporterId].FullName;
                        return ticket;
                    });
            }
            else
            {
                Log.Info("No matching Reporters found");
            }

            Log.TraceEnd();
            return tickets;
        }

        /// <summary>
        /// Variant of the reporter search: reporters are chosen only by reporterFilter, and
        /// searchText is applied to the ticket query instead.
        /// </summary>
        private async Task<IEnumerable<ExtendedTicketModel>> SearchTicketsWithReporterFilter(
            string searchText,
            IEnumerable<string> ticketIds,
            FilterCollection<TicketModel> ticketFilter,
            int take,
            int skip,
            FilterCollection<ReporterModel> reporterFilter)
        {
            Log.TraceBegin();

            IEnumerable<ExtendedTicketModel> tickets = new List<ExtendedTicketModel>();

            var reporters = await this.SearchReporters(null, reporterFilter);
            if (reporters.Any())
            {
                ticketFilter = new FilterCollection<TicketModel>(ticketFilter);
                var reporterIds = reporters.Select(reporter => reporter.ReporterId.ToString(CultureInfo.InvariantCulture));
                ticketFilter.Add(new PropertyExpression("reporterId", reporterIds));
                Log.Info("Searching for Tickets matching the found Reporters");
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Searching on reporters: {0}", string.Join(",", reporterIds));
                }

                var reporterDictionary = reporters.ToDictionary(reporter => reporter.ReporterId, reporter => reporter);
                var ticketSearchResult = await this.TicketSvc.GetTickets(ticketIds: ticketIds, filters: ticketFilter, searchText: searchText, take: take, skip: skip);
                tickets = ticketSearchResult.Select(
                    baseTicket =>
                    {
                        var ticket = baseTicket.ShallowCopy<TicketModel, ExtendedTicketModel>();
                        ticket.ReporterName = reporterDictionary[ticket.ReporterId].FullName;
                        return ticket;
                    });
            }
            else
            {
                Log.InfoFormat("No Reporters match filter {0}", reporterFilter);
            }

            Log.TraceEnd();
            return tickets;
        }

        /// <summary>
        /// Loads every reporter and runs an unfiltered ticket text search. Names are filled with
        /// TryGetValue, so tickets whose reporter is absent keep their existing name.
        /// </summary>
        private async Task<IEnumerable<ExtendedTicketModel>> SearchTicketsWithReporters(
            string searchText,
            IEnumerable<string> ticketIds,
            int take,
            int skip)
        {
            Log.TraceBegin();

            var reporters = await this.GetAllReporters();
            var reporterDictionary = reporters.ToDictionary(reporter => reporter.ReporterId, reporter => reporter);
            var ticketSearchResult = await this.TicketSvc.GetTickets(ticketIds: ticketIds, filters: null, searchText: searchText, take: take, skip: skip);

            IEnumerable<ExtendedTicketModel> results = ticketSearchResult.Select(
                baseTicket =>
                {
                    var ticket = baseTicket.ShallowCopy<TicketModel, ExtendedTicketModel>();
                    ReporterModel reporter;
                    if (reporterDictionary.TryGetValue(ticket.ReporterId, out reporter))
                    {
                        ticket.ReporterName = reporter.FullName;
                    }

                    return ticket;
                });

            Log.TraceEnd();
            return results;
        }

        /// <summary>
        /// Calls the reporter service only when there is search text or a non-empty filter.
        /// Otherwise it returns an empty list, which makes the reporter-based searches return no
        /// tickets.
        /// </summary>
        private async Task<IEnumerable<ReporterModel>> SearchReporters(string searchText, FilterCollection<ReporterModel> filter = null)
        {
            Log.TraceBegin();

            var reporters = new List<ReporterModel>();

            if (!string.IsNullOrEmpty(searchText) || !filter.IsNullOrEmpty())
            {
                Log.InfoFormat(
                    "Searching the Reporter Service for Reporters that match {0} with filter {1}",
                    searchText ?? "[null]",
                    filter);

                var serviceReporters = await this.ReporterSvc.GetReporters(filter: filter, searchText: searchText, possibleBillable: true);

                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Reporters: {0}", string.Join(",", serviceReporters.Select(reporter => reporter.FullName)));
                }

                // Found reporters are copied into a local list, so an empty service result also
                // yields an empty list.
                if (serviceReporters.Any())
                {
                    reporters.AddRange(serviceReporters);
                }
            }

            Log.TraceEnd();
            return reporters;
        }

        /// <summary>
        /// Requests reporters with no filter or search text.
        /// </summary>
        private async Task<IEnumerable<ReporterModel>> GetAllReporters()
        {
            Log.TraceBegin();

            var reporters = await this.ReporterSvc.GetReporters();

            Log.TraceEnd();
            return reporters;
        }
    }
}
