/*
 * Computes grouped ticket counts for a search, either per device platform family or per assignee,
 * and returns them as a SearchResult of anonymous rows with a summed Total. GetTicketStatistics
 * picks the path from groupProperty. Free search text or extended filter conditions force a full
 * ticket search through the search provider; otherwise the ticket statistics service supplies the
 * counts directly. Platform counts are mapped to device families through an instance-wide
 * dictionary of device models, which UpdateDeviceModelsDictionary refills from the device service
 * and pads with placeholders for devices it cannot fetch. Assignee counts get display names from
 * the user info service, and the caller's request token is applied to each service client before
 * that client is used.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Collections.Generic;
namespace Dratavo.HelpDesk.Service.Search.RestApi.Providers
{
    using System.Globalization;
    using System.Linq;
    using System.Net.Http;
    using Contracts.Device;
    using Contracts.Search;
    using Contracts.Ticket;
    using Contracts.TicketStatistics;
    using Contracts.UserInfo;
    using log4net;

    using Framework.Core;
    using Framework.Client.Models;
    using Framework.Security;
    using Framework.Security.Clients;

    /// <summary>
    /// Provides statistics.
    /// </summary>
    public class SearchStatisticsProvider : ISearchStatisticsProvider, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchStatisticsProvider" /> class.
        /// </summary>
        /// <param name="searchProvider">The search provider.</param>
        /// <param name="ticketSvc">The ticket service.</param>
        /// <param name="deviceSvc">The device service.</param>
        /// <param name="ticketStatisticsSvc">The ticket statistics service.</param>
        /// <param name="userInfoSvc">The user info service.</param>
        public SearchStatisticsProvider(ISearchProvider searchProvider, ITicketService ticketSvc,
            IDeviceService deviceSvc, ITicketStatisticsService ticketStatisticsSvc, IUserInfoService userInfoSvc)
        {
            SearchProvider = searchProvider;
            TicketSvc = ticketSvc;
            DeviceSvc = deviceSvc;
            TicketStatisticsService = ticketStatisticsSvc;
            UserInfoService = userInfoSvc;
            // Shared by every call on this instance and never cleared, so it acts as a growing
            // cache of device models keyed by device id; entries are only overwritten by later
            // refreshes.
            DeviceIdToDeviceModelsDictionary = new ConcurrentDictionary<string, DeviceModel>();

            int ticketPerDevice;
            // A missing or non-numeric TicketsToQueryAssociatedDevices app setting falls back to
            // 1000.
            if (!int.TryParse(ConfigurationManager.AppSettings["TicketsToQueryAssociatedDevices"], out ticketPerDevice))
            {
                ticketPerDevice = 1000;
            }
            TicketPerDevices = ticketPerDevice;
        }

        /// <summary>
        /// Gets or sets the device service.
        /// </summary>
        /// <value>
        /// The device service.
        /// </value>
        public IDeviceService DeviceSvc { get; set; }

        /// <summary>
        /// Gets or sets the ticket service.
        /// </summary>
        /// <value>
        /// The ticket service.
        /// </value>
        public ITicketService TicketSvc { get; set; }

        /// <summary>
        /// Gets or sets the search provider.
        /// </summary>
        /// <value>
        /// The search provider.
        /// </value>
        public ISearchProvider SearchProvider { get; set; }

        /// <summary>
        /// Gets or sets the ticket statistics service.
        /// </summary>
        /// <value>
        /// The ticket statistics service.
        /// </value>
        public ITicketStatisticsService TicketStatisticsService { get; set; }

        /// <summary>
        /// Gets or sets the user info service.
        /// </summary>
        /// <value>
        /// The user info service.
        /// </value>
        public IUserInfoService UserInfoService { get; set; }

        /// <summary>
        /// Gets or sets the device id to device models dictionary.
        /// </summary>
        /// <value>
        /// The device id to device models dictionary.
        /// </value>
        private IDictionary<string, DeviceModel> DeviceIdToDeviceModelsDictionary { get; set; }

        /// <summary>
        /// Gets or sets the ticket per devices.
        /// </summary>
        /// <value>
        /// The ticket per devices.
        /// </value>
        private int TicketPerDevices { get; set; }

        /// <summary>
        /// Gets the ticket statistics.
        /// </summary>
        /// <param name="groupProperty">The group property.</param>
        /// <param name="searchText">The search text.</param>
        /// <param name="ticketIds">The ticket ids.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="sortOrder">The sort order.</param>
        /// <param name="take">The take.</param>
        /// <param name="skip">The skip.</param>
        /// <param name="timeZoneOffsetInMinutes">The time zone offset in minutes.</param>
        /// <param name="request">The request.</param>
        /// <returns>Return Statistics.</returns>
        /// <exception cref="System.ArgumentNullException">groupProperty</exception>
        public SearchResult<object> GetTicketStatistics(
            string groupProperty,
            string searchText,
            IEnumerable<string> ticketIds,
            FilterCollection<ExtendedTicketModel> filter,
            SortOrderCollection<ExtendedTicketModel> sortOrder,
            int take,
            int skip,
            int? timeZoneOffsetInMinutes,
            HttpRequestMessage request)
        {
            if (groupProperty == null)
            {
                throw new ArgumentNullException("groupProperty");
            }

            Log.TraceBegin();
            // Forwards the caller's token to the ticket service connection before any work starts.
            TicketSvc.Connection.ApplyToken(request);

            SearchResult<object> searchResult;
            FilterCollection<TicketModel> ticketFilter = null;
            FilterCollection<ExtendedTicketModel> extendedFilter = null;
            if (filter != null)
            {
                // The combined filter is split into a TicketModel part and an ExtendedTicketModel
                // part; a non-null extended part sends the request through the full search path
                // below instead of the statistics service.
                DefaultSearchProvider.SplitFilter(filter, out ticketFilter, out extendedFilter);
            }

            // Group names are matched case-insensitively, so "Platform" and "PLATFORM" both select
            // this branch.
            if (groupProperty.Equals("platform", StringComparison.OrdinalIgnoreCase))
            {
                IEnumerable<TicketStatistic> deviceIdToTicketCount;

                // With search text or extended conditions, the matching tickets are found first,
                // honouring sort, take and skip, and only their ids are posted to the statistics
                // service.
                if (!string.IsNullOrEmpty(searchText) || extendedFilter != null)
                {
                    IEnumerable<string> tickets = SearchProvider.SearchTickets(searchText, ticketIds, filter, sortOrder, take, skip, timeZoneOffsetInMinutes, request).Results.Select(ticket => ticket.TicketId);
                    TicketStatisticsService.Connection.ApplyToken(request);
                    // An empty match skips the remote call and yields an empty statistics list,
                    // which later produces a result with Total 0.
                    if (tickets.Any())
                    {
                        // Result blocks the calling thread until the statistics service responds.
                        deviceIdToTicketCount = TicketStatisticsService.GetDeviceStatisticsByPost(tickets).Result;
                    }
                    else
                    {
                        deviceIdToTicketCount = new List<TicketStatistic>();
                    }
                }
                else
                {
                    TicketStatisticsService.Connection.ApplyToken(request);
                    // Here searchText is null or empty and only ticket-level filter conditions
                    // remain, so the statistics service applies ticketIds, ticketFilter and paging
                    // itself.
                    deviceIdToTicketCount = TicketStatisticsService.GetDeviceStatistics(
                                 ticketIds,
                                 ticketFilter,
                                 searchText,
                                 null,
                                 take,
                                 skip).Result;
                }

                // The device service token must be set here because GetPlatformStatistics calls
                // the device service through UpdateDeviceModelsDictionary.
                DeviceSvc.Connection.ApplyToken(request);
                searchResult = GetPlatformStatistics(deviceIdToTicketCount);
            }
            else if (groupProperty.Equals("assignee", StringComparison.OrdinalIgnoreCase))
            {
                // When the toggle is off, assignee counts always come from grouping the searched
                // tickets in memory (the else branch below).
                if (FeatureToggles.IsEnabled("AssigneeStatisticsPassthrough"))
                {
                    if (!string.IsNullOrEmpty(searchText) || extendedFilter != null)
                    {
                        searchResult = GetAssigneeStatistics(SearchProvider.SearchTickets(searchText, ticketIds, filter, sortOrder, take, skip, timeZoneOffsetInMinutes, request));
                    }
                    else
                    {
                        TicketStatisticsService.Connection.ApplyToken(request);
                        IEnumerable<TicketStatistic> assigneeIdToTicketCount = TicketStatisticsService.GetAssigneeStatistics(
                            ticketIds,
                            ticketFilter,
                            searchText,
                            null,
                            take,
                            skip).Result;
                        // Keys arrive as strings; a null or empty key becomes a null assignee id,
                        // so "42" maps to 42 and "" maps to null, while a non-numeric key throws
                        // FormatException. The Select is lazy, so parsing runs again each time the
                        // sequence is enumerated, and a null service result stays null.
                        IEnumerable<KeyValuePair<int?, int>> assignee = assigneeIdToTicketCount?.Select(statistic =>
                        {
                            int? assigneeId = null;
                            if (!string.IsNullOrEmpty(statistic.Key))
                            {
                                assigneeId = int.Parse(statistic.Key, CultureInfo.InvariantCulture);
                            }

                            return new KeyValuePair<int?, int>(assigneeId, statistic.Value);
                        });

                        // Needed before the overload below calls UserInfoService to resolve
                        // display names.
                        UserInfoService.Connection.ApplyToken(request);
                        searchResult = GetAssigneeStatistics(assignee);
                    }
                }
                else
                {
                    searchResult = GetAssigneeStatistics(SearchProvider.SearchTickets(searchText, ticketIds, filter, sortOrder, take, skip, timeZoneOffsetInMinutes, request));
                }
            }
            else
            {
                // Any other group property is not an error; it returns an empty result with Total
                // 0.
                searchResult = new SearchResult<object>
                                   {
                                       Total = 0,
                                       Results = new List<object>(),
                                   };
            }

            Log.TraceEnd();
            return searchResult;
        }

        #region IDisposable interface implementation

        /// <summary>
        /// To indicate if this instance is disposed.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting 
        /// managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // No finalizer work is needed once managed clients have been released.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here and do nothing.
            if (_disposed)
            {
                return;
            }

            // Only the ticket and device service clients are disposed; the search provider,
            // statistics and user info services are left to their owners.
            if (disposing)
            {
                // Get rid of managed resources
                if (TicketSvc != null)
                {
                    TicketSvc.Dispose();
                }

                if (DeviceSvc != null)
                {
                    DeviceSvc.Dispose();
                }
            }

            _disposed = true;
        }

        #endregion IDisposable interface implementation

        #region Helpers

        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(SearchStatisticsProvider));

        /// <summary>
        /// This function groups assignee ids together and creates an overall statistics collection.
        /// </summary>
        /// <param name="tickets">The tickets.</param>
        /// <returns>
        /// Returns a Search result containing assignee statistics.
        /// </returns>
        private static SearchResult<object> GetAssigneeStatistics(SearchResult<ExtendedTicketModel> tickets)
        {
            // Groups one page of already fetched tickets, so counts cover only the rows the search
            // returned after take and skip.
            Log.TraceBegin();
            int totalTickets = 0;
            var assigneeStatistics = new List<object>();

            if (tickets != null)
            {
                // Grouping uses the pair of AssigneeId and Assignee name, so one id seen with two
                // different names produces two rows; a null name becomes an empty string.
                var assignees = tickets.Results.GroupBy(
                    ticket => new { ticket.AssigneeId, ticket.Assignee }).Select(
                    groups => new
                    {
                        Total = groups.Count(),
                        AssigneeId = groups.Key.AssigneeId,
                        AssigneeName = groups.Key.Assignee ?? string.Empty,
                    }).ToList();

                // Orders by Total descending, then by name case-insensitively; for example totals
                // A:3, b:5, C:5 sort to b, C, A. List.Sort is not stable, so rows equal on both
                // keys have no fixed order.
                assignees.Sort((o1, o2) =>
                {
                    int groupDiff = o2.Total.CompareTo(o1.Total);
                    if (groupDiff != 0)
                    {
                        return groupDiff;
                    }

                    return string.Compare(o1.AssigneeName, o2.AssigneeName, StringComparison.OrdinalIgnoreCase);
                });

                foreach (var assignee in assignees)
                {
                    // Each row is serialized with AssigneeId, AssigneeName and Total properties.
                    assigneeStatistics.Add(new { assignee.AssigneeId, assignee.AssigneeName, assignee.Total });
                    // The summed Total equals the number of tickets in the searched page.
                    totalTickets += assignee.Total;
                }
            }

            var searchResult = new SearchResult<object> { Results = assigneeStatistics, Total = totalTickets };
            Log.TraceEnd();
            return searchResult;
        }

        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        /// <param name="userInfoId">The user information identifier.</param>
        /// <param name="userNameLookup">The user name lookup.</param>
        /// <returns>Returns the user Name.</returns>
        private static string GetUserName(int? userInfoId, Dictionary<int, string> userNameLookup)
        {
            // A null id or an id missing from the lookup both yield an empty string, never null.
            string userName = null;
            if (userInfoId != null)
            {
                userNameLookup.TryGetValue(userInfoId.Value, out userName);
            }

            return userName ?? string.Empty;
        }

        /// <summary>
        /// This function groups assignee ids together and creates a statistics collection.
        /// </summary>
        /// <param name="assigneeIdToTicketCounts">The assignee identifier to ticket counts.</param>
        /// <returns>
        /// Returns a Search result containing assignee statistics.
        /// </returns>
        private SearchResult<object> GetAssigneeStatistics(IEnumerable<KeyValuePair<int?, int>> assigneeIdToTicketCounts)
        {
            // Unlike the static overload, this one gets counts already aggregated remotely and
            // resolves names through UserInfoService, which is why it is an instance method.
            Log.TraceBegin();
            int totalTickets = 0;
            var assigneeStatistics = new List<object>();

            // A null or empty input returns an empty result with Total 0 without calling the user
            // info service.
            if (!assigneeIdToTicketCounts.IsNullOrEmpty())
            {
                // Unassigned entries with a null key are excluded from the name lookup and later
                // get an empty name.
                IEnumerable<int> userInfoIds = assigneeIdToTicketCounts.Where(statistic => statistic.Key != null).Select(statistic => statistic.Key.Value);
                var userInfos = UserInfoService.SearchUserInfo(userInfoIds: userInfoIds).Result;
                // Users without a UserInfoId are dropped; a duplicate UserInfoId makes
                // ToDictionary throw, and a null service result leaves an empty lookup, so every
                // name becomes empty.
                Dictionary<int, string> assigneeLookup = userInfos?.Where(userInfo => userInfo.UserInfoId != null).ToDictionary(userInfo => userInfo.UserInfoId.Value, userInfo => userInfo.DisplayName) ?? new Dictionary<int, string>();

                // Produces one row per input pair without regrouping, so repeated keys in the
                // input stay as separate rows.
                var assigneeNameIdAndCounts = assigneeIdToTicketCounts
                    .Select(statistic => new { AssigneeId = statistic.Key, AssigneeName = GetUserName(statistic.Key, assigneeLookup), Total = statistic.Value })
                    .ToList();

                // Same ordering as the other overload: highest Total first, ties broken by
                // case-insensitive name.
                assigneeNameIdAndCounts.Sort(
                    (o1, o2) =>
                        {
                            int groupDiff = o2.Total.CompareTo(o1.Total);
                            if (groupDiff != 0)
                            {
                                return groupDiff;
                            }

                            return string.Compare(o1.AssigneeName, o2.AssigneeName, StringComparison.OrdinalIgnoreCase);
                        });

                foreach (var assignee in assigneeNameIdAndCounts)
                {
                    assigneeStatistics.Add(new { assignee.AssigneeId, assignee.AssigneeName, assignee.Total });
                    totalTickets += assignee.Total;
                }
            }

            var searchResult = new SearchResult<object> { Results = assigneeStatistics, Total = totalTickets };
            Log.TraceEnd();
            return searchResult;
        }

        /// <summary>
        /// Updates the device models dictionary using device service.
        /// </summary>
        /// <param name="deviceIds">The device ids.</param>
        /// <param name="deviceIdToDeviceModelsDictionary">The device id to device models dictionary.</param>
        private void UpdateDeviceModelsDictionary(ICollection<string> deviceIds, IDictionary<string, DeviceModel> deviceIdToDeviceModelsDictionary)
        {
            IEnumerable<DeviceModel> devices;

            // An empty id list fetches nothing and leaves the dictionary unchanged.
            if (deviceIds.Any())
            {
                // Duplicates are removed case-insensitively before the batch request, so "abc" and
                // "ABC" are requested once.
                List<string> listOfDevices = deviceIds.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                try
                {
                    Log.DebugFormat("Updating DeviceModels dictionary {0}", listOfDevices);
                    devices = DeviceSvc.GetDevicesInfo(listOfDevices).GetAwaiter().GetResult();
                    // If fewer devices come back than were requested, each missing id gets a
                    // placeholder with an empty name; for example requesting a, b, c and receiving
                    // only a yields placeholders b and c followed by a. The Contains check here is
                    // case-sensitive.
                    if (devices.Count() != listOfDevices.Count)
                    {
                        Log.DebugFormat("Count mismatch between requested and returned devices {0} failed out of {1}", listOfDevices.Count - devices.Count(), listOfDevices.Count);
                        IEnumerable<string> resultDeviceIds = devices.Select(d => d.DeviceId);
                        var allDevices = listOfDevices.Where(d => !resultDeviceIds.Contains(d)).Select(deviceId => new DeviceModel
                        {
                            DeviceId = deviceId,
                            DeviceName = string.Empty,
                        }).ToList();
                        allDevices.AddRange(devices);
                        devices = allDevices;
                    }
                }
                catch (RestRequestException ex)
                {
                    // A RestRequestException on the batch call is taken to mean one or more ids
                    // could not be found; other exception types propagate to the caller.
                    Log.Debug("A device or more not found" + ex.Message);
                    // With several ids, each one is fetched separately so that only the failing
                    // ids become placeholders while the rest keep their real models.
                    if (listOfDevices.Count > 1)
                    {
                        Log.DebugFormat("Checking devices individually. We have {0} deivces to check", listOfDevices.Count);
                        var listOfDeviceModels = new List<DeviceModel>();
                        foreach (var singleDeviceId in listOfDevices)
                        {
                            try
                            {
                                listOfDeviceModels.Add(DeviceSvc.GetDevice(singleDeviceId).GetAwaiter().GetResult());
                            }
                            catch (RestRequestException singleDeviceException)
                            {
                                Log.Debug("A device not found" + singleDeviceException.Message);
                                listOfDeviceModels.Add(new DeviceModel
                                {
                                    DeviceId = singleDeviceId,
                                    DeviceName = string.Empty
                                });
                            }
                        }
                        devices = listOfDeviceModels;
                    }
                    else
                    {
                        // With a single id the batch failure already identifies the failing
                        // device, so it becomes a placeholder without a retry.
                        devices = new List<DeviceModel>
                        {
                            new DeviceModel
                            {
                                DeviceId = listOfDevices.FirstOrDefault(),
                                DeviceName = string.Empty
                            }
                        };
                    }
                }

                // Indexer assignment inserts or overwrites, so a placeholder from this refresh
                // replaces any earlier cached model for the same id.
                foreach (var device in devices)
                {
                    deviceIdToDeviceModelsDictionary[device.DeviceId] = device;
                }
            }
        }

        /// <summary>
        /// This function groups platforms together and creates an overall statistics collection.
        /// </summary>
        /// <param name="deviceToTicketCount">The device to ticket count.</param>
        /// <returns>Returns platform statistics.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "deviceToTicketCount", Justification = "Just Because")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Just Because")]
        private SearchResult<object> GetPlatformStatistics(IEnumerable<TicketStatistic> deviceToTicketCount)
        {
            Log.TraceBegin();
            // Materialized once so the id list passed to the refresh is fixed before the join
            // enumerates the statistics again.
            var deviceIds = deviceToTicketCount.Select(pair => pair.Key).ToList();

            // Every call refetches all current device ids from the device service regardless of
            // what is already cached.
            UpdateDeviceModelsDictionary(deviceIds, DeviceIdToDeviceModelsDictionary);

            // Inner join on the exact key string drops statistics without a dictionary entry; the
            // rest are grouped by device Family with their ticket counts summed, so d1 (iOS, 3),
            // d2 (iOS, 2) and d3 (Android, 4) give iOS 5 and Android 4. Older cached entries do
            // not contribute because the join is driven by the current statistics.
            var platformCountStats =
                deviceToTicketCount
                .Join(DeviceIdToDeviceModelsDictionary, pair => pair.Key, pair => pair.Key, (statistic, pair) => new { DeviceId = statistic.Key, TicketCount = statistic.Value, pair.Value.Family })
                .GroupBy(pair => pair.Family, statistic => statistic.TicketCount)
                .Select(group => new { key = group.Key, value = group.Sum() })
                .ToList();

            // Sorts families alphabetically and case-insensitively with null or empty families
            // last; for example null, "iOS", "Android" sorts to Android, iOS, null.
            platformCountStats.Sort(
                (o1, o2) =>
                {
                    if (!o1.key.IsNullOrEmpty())
                    {
                        return !o2.key.IsNullOrEmpty() ? string.Compare(o1.key, o2.key, StringComparison.OrdinalIgnoreCase) : -1;
                    }

                    return 1;
                });

            // Platform rows use lowercase key and value properties, unlike the assignee rows.
            var platformStatistics = new SearchResult<object> { Results = platformCountStats };
            // Total is the summed ticket count across families, so tickets whose device did not
            // join are not counted.
            platformStatistics.Total = platformCountStats.Sum(count => count.value);
            Log.TraceEnd();
            return platformStatistics;
        }

        #endregion Helpers
    }
}
