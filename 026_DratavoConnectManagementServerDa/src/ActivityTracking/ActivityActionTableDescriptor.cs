// Written from the callers in 165 (ActivityTrackingDatabaseService), after ActivityTargetTableDescriptor:
// no version of this descriptor is in the repository.
using System.Collections.Generic;
using System.Data;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

/// <summary>
/// Shapes action rows for bulk upload and holds the state, counters and startup-reset queries of the ActivityActions table; a state update's Index is the action Id.
/// </summary>
public class ActivityActionTableDescriptor : TableDescriptorBase<ActivityActionEntity>
{
    /// <summary>
    /// IsNull keeps the stored value for any column the update leaves null, so a state update can
    /// never clear a time or a description. Updates whose key matches no action are dropped by the
    /// inner join. Unlike the counters query, duplicates are not combined: if two update rows match
    /// one action, SQL Server applies only one of them.
    /// </summary>
    public override string UpdateQuery => "\r\n            update trg\r\n            set\r\n                [StartTime] = IsNull(upd.[StartTime], trg.[StartTime]),\r\n                [EndTime] = IsNull(upd.[EndTime], trg.[EndTime]),\r\n                [ProgressState] = IsNull(upd.[ProgressState], trg.[ProgressState]),\r\n                [ResultState] = IsNull(upd.[ResultState], trg.[ResultState]),\r\n                [ResultStateDescription] = IsNull(upd.[ResultStateDescription], trg.[ResultStateDescription])\r\n            from [dbo].[ActivityActions] as trg\r\n            join @StateUpdateList as upd\r\n            on upd.[ActivityId] = trg.[ActivityId] and upd.[Index] = trg.[Id]";

    /// <summary>
    /// Marks at most @PageSize rows still in progress (1) and created before @StartupTime as
    /// completed (2) and interrupted (3); @RowCount returns how many rows changed.
    /// </summary>
    public override string ResetOnStartupQuery => "\r\n            update top (@PageSize) [dbo].[ActivityActions]\r\n            set\r\n                [EndTime] = @EndTime,\r\n                [ProgressState] = 2,\r\n                [ResultState] = 3,\r\n                [ResultStateDescription] = @ResultStateDescription\r\n            where [ProgressState] = 1 and [CreatedAt] < @StartupTime;\r\n            set @RowCount = @@ROWCOUNT;";

    /// <summary>
    /// Change rows are summed per key before joining, so several rows for one key add up in one
    /// pass; a null sum counts as 0.
    /// </summary>
    public override string UpdateCountersQuery => "\r\n            update trg\r\n            set\r\n                [ActivityTargetsCount] = trg.[ActivityTargetsCount] + IsNull(upd.[ActivityTargetsCount], 0),\r\n                [ActivityTargetsSucceededCount] = trg.[ActivityTargetsSucceededCount] + IsNull(upd.[ActivityTargetsSucceededCount], 0),\r\n                [ActivityTargetsFailedCount] = trg.[ActivityTargetsFailedCount] + IsNull(upd.[ActivityTargetsFailedCount], 0),\r\n                [ActivityTargetsSkippedCount] = trg.[ActivityTargetsSkippedCount] + IsNull(upd.[ActivityTargetsSkippedCount], 0),\r\n                [ActivityExecutionsCount] = trg.[ActivityExecutionsCount] + IsNull(upd.[ActivityExecutionsCount], 0),\r\n                [ActivityExecutionsInProgressCount] = trg.[ActivityExecutionsInProgressCount] + IsNull(upd.[ActivityExecutionsInProgressCount], 0),\r\n                [ActivityExecutionsSucceededCount] = trg.[ActivityExecutionsSucceededCount] + IsNull(upd.[ActivityExecutionsSucceededCount], 0),\r\n                [ActivityExecutionsFailedCount] = trg.[ActivityExecutionsFailedCount] + IsNull(upd.[ActivityExecutionsFailedCount], 0),\r\n                [ActivityExecutionsSkippedCount] = trg.[ActivityExecutionsSkippedCount] + IsNull(upd.[ActivityExecutionsSkippedCount], 0),\r\n                [ActivityArtefactsCount] = trg.[ActivityArtefactsCount] + IsNull(upd.[ActivityArtefactsCount], 0)\r\n            from [dbo].[ActivityActions] as trg\r\n            join (\r\n                select\r\n                    [ActivityId], [ActionId],\r\n                    sum([ActivityTargetsCount]) as [ActivityTargetsCount],\r\n                    sum([ActivityTargetsSucceededCount]) as [ActivityTargetsSucceededCount],\r\n                    sum([ActivityTargetsFailedCount]) as [ActivityTargetsFailedCount],\r\n                    sum([ActivityTargetsSkippedCount]) as [ActivityTargetsSkippedCount],\r\n                    sum([ActivityExecutionsCount]) as [ActivityExecutionsCount],\r\n                    sum([ActivityExecutionsInProgressCount]) as [ActivityExecutionsInProgressCount],\r\n                    sum([ActivityExecutionsSucceededCount]) as [ActivityExecutionsSucceededCount],\r\n                    sum([ActivityExecutionsFailedCount]) as [ActivityExecutionsFailedCount],\r\n                    sum([ActivityExecutionsSkippedCount]) as [ActivityExecutionsSkippedCount],\r\n                    sum([ActivityArtefactsCount]) as [ActivityArtefactsCount]\r\n                from @StateCountersUpdateList\r\n                where [ActivityId] is not null and [ActionId] is not null\r\n                group by [ActivityId], [ActionId]\r\n            ) as upd\r\n            on upd.[ActivityId] = trg.[ActivityId] and upd.[ActionId] = trg.[Id]";

    /// <summary>
    /// This must be the table that all three queries name, [dbo].[ActivityActions].
    /// </summary>
    public override string TableName => "ActivityActions";

    /// <summary>
    /// Column order here must match the table's and the indexes used in BuildRow.
    /// </summary>
    private static readonly Dictionary<string, System.Type> tableColumnsMap =
        new Dictionary<string, System.Type>()
        {
            { nameof(ActivityActionEntity.CreatedAt), typeof(DateTimeOffset) },
            { nameof(ActivityActionEntity.ActivityId), typeof(Guid) },
            { nameof(ActivityActionEntity.Id), typeof(int) },
            { nameof(ActivityActionEntity.Type), typeof(short) },
            { nameof(ActivityActionEntity.Name), typeof(string) },
            { nameof(ActivityActionEntity.ExternalIdText), typeof(string) },
            { nameof(ActivityActionEntity.ExternalId), typeof(long) },
            { nameof(ActivityActionEntity.ExternalType), typeof(short) },
            { nameof(ActivityActionEntity.StartTime), typeof(DateTimeOffset) },
            { nameof(ActivityActionEntity.EndTime), typeof(DateTimeOffset) },
            { nameof(ActivityActionEntity.ProgressState), typeof(short) },
            { nameof(ActivityActionEntity.ResultState), typeof(short) },
            { nameof(ActivityActionEntity.ResultStateDescription), typeof(string) },
            { nameof(ActivityActionEntity.ActivityTargetsCount), typeof(int) },
            { nameof(ActivityActionEntity.ActivityTargetsSucceededCount), typeof(int) },
            { nameof(ActivityActionEntity.ActivityTargetsFailedCount), typeof(int) },
            { nameof(ActivityActionEntity.ActivityTargetsSkippedCount), typeof(int) },
            { nameof(ActivityActionEntity.ActivityTargetsInterruptedCount), typeof(int) },
            { nameof(ActivityActionEntity.ActivityExecutionsCount), typeof(int) },
            { nameof(ActivityActionEntity.ActivityExecutionsInProgressCount), typeof(int) },
            { nameof(ActivityActionEntity.ActivityExecutionsSucceededCount), typeof(int) },
            { nameof(ActivityActionEntity.ActivityExecutionsFailedCount), typeof(int) },
            { nameof(ActivityActionEntity.ActivityExecutionsSkippedCount), typeof(int) },
            { nameof(ActivityActionEntity.ActivityExecutionsInterruptedCount), typeof(int) },
            { nameof(ActivityActionEntity.ActivityArtefactsCount), typeof(int) },
        };

    /// <summary>
    /// Each index must be the position of its column in tableColumnsMap, because the row is filled
    /// by position. A reordered map or a missing index shifts values into the wrong columns.
    /// </summary>
    protected override DataRow BuildRow(DataTable table, ActivityActionEntity item)
    {
        var row = table.NewRow();
        // CreatedAt is the value the startup reset compares with @StartupTime.
        row[0] = item.CreatedAt;
        row[1] = item.ActivityId;
        row[2] = item.Id;
        // Enums go in as short, the type the map declares for their columns.
        row[3] = (short)item.Type;
        row[4] = Text(item.Name);
        // ExternalIdText is passed as it is, without the length cut that Text applies.
        row[5] = item.ExternalIdText == null ? DBNull.Value : item.ExternalIdText;
        // A non-null long? boxes as a plain long, which matches the long column. Null becomes
        // DBNull.
        row[6] = item.ExternalId == null ? DBNull.Value : item.ExternalId;
        row[7] = (short)item.ExternalType;
        // A non-null DateTimeOffset? boxes as a DateTimeOffset, so it fits the column type. Null
        // becomes DBNull.
        row[8] = item.StartTime == null ? DBNull.Value : item.StartTime;
        row[9] = item.EndTime == null ? DBNull.Value : item.EndTime;
        row[10] = (short)item.ProgressState;
        row[11] = (short)item.ResultState;
        row[12] = Text(item.ResultStateDescription);
        // Counters go in with their starting values, and later changes reach the table as deltas
        // through UpdateCountersQuery.
        row[13] = item.ActivityTargetsCount;
        row[14] = item.ActivityTargetsSucceededCount;
        row[15] = item.ActivityTargetsFailedCount;
        row[16] = item.ActivityTargetsSkippedCount;
        row[17] = item.ActivityTargetsInterruptedCount;
        row[18] = item.ActivityExecutionsCount;
        row[19] = item.ActivityExecutionsInProgressCount;
        row[20] = item.ActivityExecutionsSucceededCount;
        row[21] = item.ActivityExecutionsFailedCount;
        row[22] = item.ActivityExecutionsSkippedCount;
        row[23] = item.ActivityExecutionsInterruptedCount;
        row[24] = item.ActivityArtefactsCount;
        return row;
    }

    protected override Dictionary<string, System.Type> TableColumnsMap => tableColumnsMap;

    /// <summary>
    /// Null becomes DBNull, and a string longer than MaxStringColumnLength is cut to that length.
    /// If the limit were 10, "abcdefghijkl" would be stored as "abcdefghij".
    /// </summary>
    private static object Text(string value) => value is null ? DBNull.Value : value.Length <= MaxStringColumnLength ? value : value.Substring(0, MaxStringColumnLength);
}
