/*
 * Writes pages of activity-tracking data to SQL Server and marks old activities as stopped.
 * Inserts go through SqlBulkCopy into the descriptor's table. State and counter updates are sent
 * as table-valued parameters to a query the caller supplies, inside the caller's connection and
 * transaction. Stopping runs the activity table's reset query and returns the row count the query
 * reports. Before updates are written, duplicate state updates can be folded into one per activity
 * and index.
 */
using Microsoft.EntityFrameworkCore;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services.Database.ActivityTracking;

public partial class ActivityTrackingDatabaseService : IActivityTrackingDatabaseService
{
    #region [ Static members ]

    /// <summary>
    /// nameof yields only the last identifier, so this evaluates to
    /// "connect_bulkCopy_partition_lock_for_ActivityTracking".
    /// </summary>
    public static readonly string PartitionSyncLockId = string.Format("connect_bulkCopy_partition_lock_for_{0}", nameof(ActivityTracking));

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    #endregion

    #region [ Public methods ]

    public async Task<int> StopPageOfActivitiesAsync(DatabaseConnectionContext dbContext, int pageSize,
        DateTimeOffset olderThan, DateTimeOffset endTime, string reasonDescription)
    {
        // olderThan is bound to the query's @StartupTime parameter, so rows are matched against
        // that cutoff rather than a real startup time.
        return await MarkAsStoppedAsync(dbContext, activityTableDescriptor.TableName, pageSize, olderThan,
            activityTableDescriptor.ResetOnStartupQuery, endTime, reasonDescription);
    }


    #endregion

    #region [ Private methods ]

    private async Task InsertPageOfDataAsync<T>(SqlConnection sqlConnection, SqlTransaction transaction,
        TableDescriptorBase<T> tableDescriptor, IEnumerable<T> page)
    {
        var dataTable = new System.Data.DataTable();
        // SqlBulkCopy is given no column mappings, so it maps columns by ordinal position. The
        // column order the descriptor builds must match the destination table.
        tableDescriptor.InsertData(dataTable, page);

        // Passing the caller's transaction enlists the copy in it, so a rollback also discards the
        // inserted rows.
        using var bulk = new SqlBulkCopy(sqlConnection, SqlBulkCopyOptions.Default, transaction);
        {
            bulk.DestinationTableName = tableDescriptor.TableName;
            await bulk.WriteToServerAsync(dataTable);
        }
    }

    private async Task UpdatePageOfDataAsync(SqlConnection connection, SqlTransaction transaction,
        IEnumerable<UpdateStateDto> updates, string query)
    {
        var dataTable = new System.Data.DataTable();
        updateStateTableDescriptor.InsertData(dataTable, updates);

        var cmd = new SqlCommand(query, connection, transaction);
        // The DataTable is passed as one table-valued parameter. Its columns must match the server
        // type named below, in order and type.
        var param = cmd.Parameters.AddWithValue("@StateUpdateList", dataTable);
        param.SqlDbType = System.Data.SqlDbType.Structured;
        param.TypeName = "dbo.TrackingStateUpdates";

        await cmd.ExecuteNonQueryAsync();
    }

    private async Task UpdatePageOfCountersAsync(SqlConnection connection, SqlTransaction transaction,
        IEnumerable<UpdateStateCountersDto> updates, string query)
    {
        var dataTable = new System.Data.DataTable();
        updateStateCountersTableDescriptor.InsertData(dataTable, updates);
        using var command = new SqlCommand(query, connection, transaction);
        {
            // This mirrors UpdatePageOfDataAsync, but uses the counters descriptor and server
            // table type.
            var param = command.Parameters.AddWithValue("@StateCountersUpdateList", dataTable);
            param.SqlDbType = System.Data.SqlDbType.Structured;
            param.TypeName = "dbo.TrackingStateCountersUpdates";
            await command.ExecuteNonQueryAsync();
        }
    }

    private IQueryable<T> ApplyChildrenFiltersIfRequired<T>(string childrenPropertyName, IQueryable<T> query,
        PageGroupedFiltersCollection filters, Func<PagePropertyFilter, IQueryable<T>, IQueryable<T>> queryBuilder)
    {
        foreach (var filter in filters.GetFiltersAndRemove(childrenPropertyName))
        {
            // The first path segment is dropped, so the builder sees each path relative to the
            // child. For example, [Children, Name] becomes [Name].
            query = queryBuilder(new PagePropertyFilter(filter.Path.Skip(1).ToArray(), filter.Value, filter.operation), query);
        }

        return query;
    }

    private async Task<int> MarkAsStoppedAsync(DatabaseConnectionContext dbContext, string tableName, int pageSize,
        DateTimeOffset olderThan, string query, DateTimeOffset endTime, string reasonDescription)
    {
        try
        {
            var connection = dbContext.Connection;
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = query;
                // This allows up to 60 seconds, since a page may touch many rows.
                cmd.CommandTimeout = 60;

                // The query must assign @RowCount, because its value is cast to int after
                // execution and returned as the number of rows stopped.
                var rowCountParam = new SqlParameter("@RowCount", System.Data.SqlDbType.Int) {
                    Direction = System.Data.ParameterDirection.Output
                };
                cmd.Parameters.Add(rowCountParam);
                cmd.Parameters.Add(new SqlParameter("@PageSize", System.Data.SqlDbType.Int) {
                    Direction = System.Data.ParameterDirection.Input,
                    Value = pageSize
                });
                cmd.Parameters.Add(new SqlParameter("@StartupTime", System.Data.SqlDbType.DateTimeOffset) {
                    Direction = System.Data.ParameterDirection.Input,
                    Value = olderThan
                });
                cmd.Parameters.Add(new SqlParameter("@EndTime", System.Data.SqlDbType.DateTimeOffset) {
                    Direction = System.Data.ParameterDirection.Input,
                    Value = endTime
                });
                cmd.Parameters.Add(new SqlParameter("@ResultStateDescription", System.Data.SqlDbType.NVarChar) {
                    Direction = System.Data.ParameterDirection.Input,
                    Value = reasonDescription
                });

                await cmd.ExecuteNonQueryAsync();
                return (int)rowCountParam.Value;
            }
        }
        catch (Exception ex)
        {
            // The error is logged with the table name and then rethrown, so callers still see the
            // failure.
            Log.Error(ex, "Failed to mark items inside {TableName} as stopped", tableName);
            throw;
        }
    }

    private List<UpdateStateDto> AggregateUpdateStates(List<UpdateStateDto> states)
    {
        // Null or empty input is returned as the same reference, not as a new list.
        if (states == null || states.Count == 0)
        {
            return states;
        }

        var aggregatedList = new List<UpdateStateDto>();
        // Updates are grouped by (ActivityId, Index), and groups keep the order in which each key
        // first appears. For example, updates for (A,0), (B,1), (A,0), (A,0) give two entries.
        var group = states.GroupBy(x => (x.ActivityId, x.Index));
        foreach (var updateStateDtos in group)
        {
            // The first update in each group is merged in place with every later one, in order.
            // The input objects are changed, and only the first of each group is returned.
            var current = updateStateDtos.First();
            foreach (var updateStateDto in updateStateDtos.Skip(1))
            {
                current.Aggregate(updateStateDto);
            }

            aggregatedList.Add(current);
        }

        return aggregatedList;
    }

    #endregion
}
