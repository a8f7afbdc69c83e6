/*
 * Stores and queries saved report queries with Entity Framework, along with their column layout
 * rows and their links to devices, groups and device types. Each method works on the
 * ApplicationDbContext the caller passes in, and most write methods call SaveChanges themselves,
 * so each call commits its own changes. Link and column rows point at a report through
 * SavedReportQueryId. Replacing a report's links deletes all three link sets and then adds the new
 * ones. Removing devices can also delete reports that lose their last device link, and the lookups
 * by group or device id run in batches of 2500 ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using Serilog;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Reports;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities.ReportEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    public class SavedReportQueryDatabaseService : ISavedReportQueryDatabaseService
    {
        /// <summary>
        /// Logger tagged with the type that declares this field, found by reflection at type
        /// initialisation; only the device removal method writes to it.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Copies the view's fields into a new entity but not its ReportId, so the key comes from
        /// the database on SaveChanges and is filled in on the returned tracked instance.
        /// </summary>
        public SavedReportQuery AddSavedReportQuery(ApplicationDbContext context, SavedReportQueryView addReportInfo)
        {
            var reportQuery = new SavedReportQuery
            {
                Name = addReportInfo.Name,
                SortDirection = addReportInfo.SortDirection,
                RelativeTimePeriod = addReportInfo.RelativeTimePeriod,
                StartTimePeriod = addReportInfo.StartTimePeriod,
                EndTimePeriod = addReportInfo.EndTimePeriod,
                SortProperty = addReportInfo.SortProperty,
                ExcludedNoIndexPropertyIds = addReportInfo.ExcludedNoIndexPropertyIds,
                IncludedNoIndexPropertyIds = addReportInfo.IncludedNoIndexPropertyIds
            };

            context.SavedReportQuerys.Add(reportQuery);
            context.SaveChanges();
            return reportQuery;
        }

        public SavedReportQuery UpdateSavedReportQuery(ApplicationDbContext context, SavedReportQueryView updatedReportInfo)
        {
            // Find matches on the primary key, checks entities the context already tracks before
            // querying, and yields null when no row has that id.
            var reportQueryToBeUpdated = context.SavedReportQuerys.Find(updatedReportInfo.ReportId);
            // When no row matches, nothing is saved and null is returned, so callers must check
            // the result.
            if (reportQueryToBeUpdated != null)
            {
                reportQueryToBeUpdated.Name = updatedReportInfo.Name;
                reportQueryToBeUpdated.SortDirection = updatedReportInfo.SortDirection;
                reportQueryToBeUpdated.RelativeTimePeriod = updatedReportInfo.RelativeTimePeriod;
                reportQueryToBeUpdated.StartTimePeriod = updatedReportInfo.StartTimePeriod;
                reportQueryToBeUpdated.EndTimePeriod = updatedReportInfo.EndTimePeriod;
                reportQueryToBeUpdated.SortProperty = updatedReportInfo.SortProperty;
                reportQueryToBeUpdated.ExcludedNoIndexPropertyIds = updatedReportInfo.ExcludedNoIndexPropertyIds;
                reportQueryToBeUpdated.IncludedNoIndexPropertyIds = updatedReportInfo.IncludedNoIndexPropertyIds;
                context.SaveChanges();
            }

            return reportQueryToBeUpdated;
        }

        /// <summary>
        /// Removing an id that does not exist does nothing and raises no error.
        /// </summary>
        public void RemoveSavedReportQuery(ApplicationDbContext context, int savedReportId)
        {
            SavedReportQuery? savedQuery = context.SavedReportQuerys.Find(savedReportId);
            if (savedQuery != null)
            {
                context.SavedReportQuerys.Remove(savedQuery);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Changes only the name and leaves the sort, time period and property id fields as stored.
        /// </summary>
        public void UpdateReportNameSavedReportQuery(ApplicationDbContext context, int savedReportId, string updatedName)
        {
            var reportQuery = context.SavedReportQuerys.Find(savedReportId);
            if (reportQuery != null)
            {
                reportQuery.Name = updatedName;
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Adds one column row per view entry, all pointing at the given report id, and saves them
        /// together in one SaveChanges; existing column rows are kept, so replacing a layout needs
        /// DeleteColumnInfoFromSavedReportQueryByReportId first.
        /// </summary>
        public void AddColumnInfoToSavedReportQuery(ApplicationDbContext context, int savedReportQueryId, List<SavedReportQueryColumnView> savedReportQueryColumn)
        {
            foreach (var column in savedReportQueryColumn)
            {
                context.SavedReportQueryColumns.Add(
                    new SavedReportQueryColumn
                    {
                        ColumnOrder = column.ColumnOrder,
                        ColumnWidth = column.ColumnWidth,
                        PropertyId = column.PropertyId,
                        SavedReportQueryId = savedReportQueryId
                    }
                );
            }
            context.SaveChanges();
        }

        public void DeleteColumnInfoFromSavedReportQueryByReportId(ApplicationDbContext context, int savedReportQueryId)
        {
            context.DeleteWhere<SavedReportQueryColumn>(x => x.SavedReportQueryId == savedReportQueryId);
            context.SaveChanges();
        }

        public async Task<List<SavedReportQueryColumn>> GetColumnInfoAsync(ApplicationDbContext context, CancellationToken cancellationToken = default)
        {
            return await context.SavedReportQueryColumns
                .ToListAsync(cancellationToken);
        }
        /// <summary>
        /// The Contains filter over the id sequence becomes a set-membership condition in the
        /// query, so an empty sequence returns an empty list.
        /// </summary>
        public async Task<List<SavedReportQueryColumn>> GetColumnInfoBySavedReportQueryIdAsync(ApplicationDbContext context, IEnumerable<int> savedReportQueryId)
        {
            return await context.SavedReportQueryColumns
                .Where(x => savedReportQueryId.Contains(x.SavedReportQueryId))
                .ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Adds link rows for a report that already exists; each list that is null or empty is
        /// skipped by the property pattern, so for example deviceIds [4, 9] with null groupIds and
        /// empty deviceTypeIds adds two device links and nothing else. Duplicate ids in a list are
        /// not filtered and produce duplicate rows.
        /// </summary>
        public void AddSavedReportQuery(ApplicationDbContext context, int reportId, List<int> deviceIds, List<int> groupIds, List<int> deviceTypeIds)
        {
            if (deviceIds is { Count: > 0 })
            {
                var reportDeviceIds = deviceIds.Select(deviceId => new SavedReportQueryToDeviceIds
                {
                    SavedReportQueryId = reportId,
                    DeviceId = deviceId
                });
                context.SavedReportQueryToDeviceIds.AddRange(reportDeviceIds);
            }

            if (groupIds is { Count: > 0 })
            {
                var reportGroupIds = groupIds.Select(groupId => new SavedReportQueryToGroupIds
                {
                    SavedReportQueryId = reportId,
                    GroupId = groupId
                });
                context.SavedReportQueryToGroupIds.AddRange(reportGroupIds);
            }

            if (deviceTypeIds is { Count: > 0 })
            {
                var reportDeviceTypeIds = deviceTypeIds.Select(deviceTypeId => new SavedReportQueryToDeviceTypeIds
                {
                    SavedReportQueryId = reportId,
                    DeviceTypeId = deviceTypeId
                });
                context.SavedReportQueryToDeviceTypeIds.AddRange(reportDeviceTypeIds);
            }
            context.SaveChanges();
        }

        /// <summary>
        /// Delete comes first so that the lists passed in become the report's complete link set;
        /// passing null or an empty list for one kind leaves the report with no links of that kind.
        /// </summary>
        public void UpdateSavedReportQueryByReportId(ApplicationDbContext context, int reportId, List<int> updatedDeviceIds, List<int> updatedGroupIds, List<int> updatedDeviceTypeIds)
        {
            DeleteSavedReportQueryByReportId(context, reportId);
            AddSavedReportQuery(context, reportId, updatedDeviceIds, updatedGroupIds, updatedDeviceTypeIds);
        }

        /// <summary>
        /// Clears device, group and device type links for the report in one call, leaving the
        /// report row and its column rows in place.
        /// </summary>
        public void DeleteSavedReportQueryByReportId(ApplicationDbContext context, int reportId)
        {
            context.DeleteWhere<SavedReportQueryToDeviceIds>(c => c.SavedReportQueryId == reportId);
            context.DeleteWhere<SavedReportQueryToGroupIds>(c => c.SavedReportQueryId == reportId);
            context.DeleteWhere<SavedReportQueryToDeviceTypeIds>(c => c.SavedReportQueryId == reportId);
            context.SaveChanges();
        }

        public async Task<PaginatedItems<SavedReportQuery>> GetReportQueriesAsync(ApplicationDbContext context, ItemsQuery itemsQuery, IReadOnlyList<int>? restrictedIds, CancellationToken cancellationToken = default)
        {
            // Ids in restrictedIds are left out of the results; ConditionalWhere adds this filter
            // only when the list is non-null and non-empty, so null or empty means no exclusion.
            var items = context.SavedReportQuerys
                .ConditionalWhere(
                    restrictedIds is not null && restrictedIds.Any(),
                    x => !restrictedIds!.Contains(x.Id));
            // A null expression from an empty search string lets PaginateAsync page and sort the
            // unfiltered set.
            var expression = GetQueryExpression(itemsQuery.Query);
            return await items.PaginateAsync(itemsQuery.Skip, itemsQuery.Take, expression, itemsQuery.SortProperty, itemsQuery.SortAsc);
        }

        /// <summary>
        /// Builds a substring filter over the name, sort property and sort direction, so a row
        /// matches if any one of the three contains the search text; null or empty text gives null,
        /// meaning no filter.
        /// </summary>
        private static System.Linq.Expressions.Expression<Func<SavedReportQuery, bool>>? GetQueryExpression(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                return null;
            }
            else
            {
                return x => x.Name.Contains(query) || x.SortProperty.Contains(query) || x.SortDirection.Contains(query);
            }
        }

        public async Task<SavedReportQuery?> GetByIdAsync(ApplicationDbContext context, int id, CancellationToken cancellationToken = default)
        {
            // Returns null when no report has that id.
            return await context.SavedReportQuerys.FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
        }

        public async Task<IReadOnlyList<SavedReportQuery>> GetAllReportQueriesAsync(ApplicationDbContext context, CancellationToken cancellationToken = default)
        {
            return await context.SavedReportQuerys
                .ToListAsync(cancellationToken);
        }

        public async Task<IReadOnlyList<SavedReportQueryToDeviceIds>> GetAllReportQueryDeviceIdsAsync(ApplicationDbContext context, CancellationToken cancellationToken = default)
        {
            return await context.SavedReportQueryToDeviceIds
                .ToListAsync(cancellationToken);
        }

        public async Task<IReadOnlyList<SavedReportQueryToGroupIds>> GetAllReportQueryGroupIdsAsync(ApplicationDbContext context, CancellationToken cancellationToken = default)
        {
            return await context.SavedReportQueryToGroupIds
                .ToListAsync(cancellationToken);
        }

        public async Task<IReadOnlyList<SavedReportQueryToDeviceTypeIds>> GetAllReportQueryDeviceTypeIdsAsync(ApplicationDbContext context, CancellationToken cancellationToken = default)
        {
            return await context.SavedReportQueryToDeviceTypeIds
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// These three lookups share one pattern: they fetch the link rows of one kind whose report
        /// id is in the given sequence, and an empty sequence yields an empty list.
        /// </summary>
        public async Task<IReadOnlyList<SavedReportQueryToDeviceIds>> GetReportQueryDeviceIdsAsync(ApplicationDbContext context, IEnumerable<int> savedReportQueryIds)
        {
            return await context.SavedReportQueryToDeviceIds.Where(x => savedReportQueryIds.Contains(x.SavedReportQueryId)).ToListAsync().ConfigureAwait(false);
        }

        public async Task<IReadOnlyList<SavedReportQueryToGroupIds>> GetReportQueryGroupIdsAsync(ApplicationDbContext context, IEnumerable<int> savedReportQueryIds)
        {
            return await context.SavedReportQueryToGroupIds.Where(x => savedReportQueryIds.Contains(x.SavedReportQueryId)).ToListAsync().ConfigureAwait(false);
        }

        public async Task<IReadOnlyList<SavedReportQueryToDeviceTypeIds>> GetReportQueryDeviceTypeIdsAsync(ApplicationDbContext context, IEnumerable<int> savedReportQueryIds)
        {
            return await context.SavedReportQueryToDeviceTypeIds.Where(x => savedReportQueryIds.Contains(x.SavedReportQueryId)).ToListAsync().ConfigureAwait(false);
        }

        public async Task<List<int>> RemoveDeviceIdsFromSavedReportQuery(ApplicationDbContext context, params int[] deviceIdsToRemove) 
        {
            // The set of report ids that have any device link is read before the delete, because
            // it is compared with the set read after it.
            var uniqueReportIdsBeforeRemoval = await context.SavedReportQueryToDeviceIds
                .Select(c => c.SavedReportQueryId)
                .Distinct()
                .ToListAsync();

            // Deletes every device link whose device id is in the array, whichever report it
            // belongs to.
            await context.DeleteWhereAsync<SavedReportQueryToDeviceIds>(c => deviceIdsToRemove.AsEnumerable().Contains(c.DeviceId));

            var uniqueReportIdsAfterRemoval = await context.SavedReportQueryToDeviceIds
                .Select(c => c.SavedReportQueryId)
                .Distinct()
                .ToListAsync();

            // Ids present before and absent after are reports left with no device link; for
            // example, if report 1 links devices 5 and 6 and report 2 links only device 5,
            // removing device 5 gives before {1, 2}, after {1}, and the result [2]. Reports that
            // never had device links appear in neither set and are not touched.
            var removedSavedReportQueries = uniqueReportIdsBeforeRemoval.Except(uniqueReportIdsAfterRemoval).ToList();

            Log.Information($"Removing devices from the saved report query devices. Device ids: {deviceIdsToRemove.ToCommaSeparated()}");
            
            if (removedSavedReportQueries.Any())
            {
                Log.Information("Deleting the saved report device query with reportIds {RemovedSavedReportQueries} and deviceIds {ToCommaSeparated}"
                , removedSavedReportQueries, deviceIdsToRemove.ToCommaSeparated());
                // Those reports are deleted as well, and their ids are returned so callers can act
                // on them.
                await context.DeleteWhereAsync<SavedReportQuery>(c => removedSavedReportQueries.Contains(c.Id));
            }

            await context.SaveChangesAsync();
            return removedSavedReportQueries;
        }

        public async Task<(int TotalCount, List<SavedReportQuery> Reports)> FetchSavedReportListByStoredPropertyIdsAsync(ApplicationDbContext context, List<string> propertyIds, int? take = null)
        {
            // Matches by text containment on the stored included and excluded property id strings:
            // a report is returned when either string contains any of the given ids, and an empty
            // propertyIds list matches nothing.
            var query = context.SavedReportQuerys
                .Where(x => propertyIds.Any(propertyId => x.IncludedPropertyIdsString.Contains(propertyId) || x.ExcludedPropertyIdsString.Contains(propertyId)));

            // With take, the total comes from a separate count over the full match, so it can
            // exceed the number of reports returned; without take, the total is the length of the
            // list.
            if (take.HasValue)
            {
                var total = await query.CountAsync();
                var reports = await query.Take(take.Value).ToListAsync();
                return (total, reports);
            }
            else
            {
                var reports = await query.ToListAsync();
                return (reports.Count, reports);
            }
        }

        public async Task<(int TotalCount, List<SavedReportQuery> Reports)> FetchSavedReportListByGroupIdsAsync(ApplicationDbContext context, List<int> groupIds, int? take = null)
        {
            var totalReports = 0;
            var reportsList = new List<SavedReportQuery>();
            // Group ids are sent in batches of 2500; for example 6000 ids give batches of 2500,
            // 2500 and 1000, each run as its own pair of queries.
            foreach (var batch in groupIds.Chunk(2500))
            {
                var reportGroupIdsQuery = context.SavedReportQueryToGroupIds.Where(c => batch.AsEnumerable().Contains(c.GroupId));
                // The total is the sum of each batch's distinct report count, so a report linked
                // to groups in two batches is counted once per batch.
                totalReports += await reportGroupIdsQuery.Select(query => query.SavedReportQueryId).Distinct().CountAsync();
                if (take.HasValue)
                {
                    // The size check happens before each batch, and each batch can add up to take
                    // reports; with take 10, a first batch of 6 leaves room for a second batch to
                    // add 10 more.
                    if (reportsList.Count < take)
                    {
                        // Grouping by report id and keeping one entity per group removes
                        // duplicates within a batch when a report links several of its groups.
                        var currentBatchReports = await reportGroupIdsQuery
                            .Select(c => c.SavedReportQuery)
                            .GroupBy(p => p.Id)
                            .Select(g => g.FirstOrDefault())
                            .Take(take.Value)
                            .ToListAsync();
                        reportsList.AddRange(currentBatchReports);
                    }
                }
                else
                {
                    var currentBatchReports = await reportGroupIdsQuery
                        .Select(c => c.SavedReportQuery)
                        .GroupBy(p => p.Id)
                        .Select(g => g.FirstOrDefault())
                        .ToListAsync();
                    reportsList.AddRange(currentBatchReports);
                }
            }

            // DistinctBy drops reports found in more than one batch, so the returned list holds
            // each report once even though the total is not adjusted the same way.
            return (totalReports, reportsList.DistinctBy(r => r.Id).ToList());
        }

        /// <summary>
        /// Same batching, counting and deduplication as the group lookup, applied to device links
        /// instead of group links.
        /// </summary>
        public async Task<(int TotalCount, List<SavedReportQuery> Reports)> FetchSavedReportListByDeviceIdsAsync(ApplicationDbContext context, IList<int> deviceIds, int? take = null)
        {
            var totalReports = 0;
            var reportsList = new List<SavedReportQuery>();
            foreach (var batch in deviceIds.Chunk(2500))
            {
                var reportDeviceIdsQuery = context.SavedReportQueryToDeviceIds.Where(c => batch.AsEnumerable().Contains(c.DeviceId));
                // As with groups, this is a per-batch distinct count added to the running total,
                // not a count across all batches together.
                totalReports += await reportDeviceIdsQuery.Select(query => query.SavedReportQueryId).Distinct().CountAsync();
                if (take.HasValue)
                {
                    if (reportsList.Count < take)
                    {
                        var currentBatchReports = await reportDeviceIdsQuery
                            .Select(c => c.SavedReportQuery)
                            .GroupBy(p => p.Id)
                            .Select(g => g.FirstOrDefault())
                            .Take(take.Value)
                            .ToListAsync();
                        reportsList.AddRange(currentBatchReports);
                    }
                }
                else
                {
                    var currentBatchReports = await reportDeviceIdsQuery
                        .Select(c => c.SavedReportQuery)
                        .GroupBy(p => p.Id)
                        .Select(g => g.FirstOrDefault())
                        .ToListAsync();
                    reportsList.AddRange(currentBatchReports);
                }
            }

            // Reports that turned up in several batches appear once in the returned list.
            return (totalReports, reportsList.DistinctBy(r => r.Id).ToList());
        }
    }
}
