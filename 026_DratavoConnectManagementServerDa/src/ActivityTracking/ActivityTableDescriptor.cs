// Written from the callers in 165 (ActivityTrackingDatabaseService), after ActivityTargetTableDescriptor:
// no version of this descriptor is in the repository.
using System.Collections.Generic;
using System.Data;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

/// <summary>
/// Shapes activity rows for bulk upload and holds the state, counters and startup-reset queries of the Activities table.
/// </summary>
public class ActivityTableDescriptor : TableDescriptorBase<ActivityEntity>
{
    public override string UpdateQuery => "\r\n            update trg\r\n            set\r\n                [StartTime] = IsNull(upd.[StartTime], trg.[StartTime]),\r\n                [EndTime] = IsNull(upd.[EndTime], trg.[EndTime]),\r\n                [ProgressState] = IsNull(upd.[ProgressState], trg.[ProgressState]),\r\n                [ResultState] = IsNull(upd.[ResultState], trg.[ResultState]),\r\n                [ResultStateDescription] = IsNull(upd.[ResultStateDescription], trg.[ResultStateDescription]),\r\n                [ResultCode] = IsNull(upd.[ResultCode], trg.[ResultCode])\r\n            from [dbo].[Activities] as trg\r\n            join @StateUpdateList as upd\r\n            on upd.[ActivityId] = trg.[Id]";

    /// <summary>
    /// Marks at most @PageSize rows still in progress (1) and created before @StartupTime as
    /// completed (2) and interrupted (3); @RowCount returns how many rows changed.
    /// </summary>
    public override string ResetOnStartupQuery => "\r\n            update top (@PageSize) [dbo].[Activities]\r\n            set\r\n                [EndTime] = @EndTime,\r\n                [ProgressState] = 2,\r\n                [ResultState] = 3,\r\n                [ResultStateDescription] = @ResultStateDescription\r\n            where [ProgressState] = 1 and [CreatedAt] < @StartupTime;\r\n            set @RowCount = @@ROWCOUNT;";

    /// <summary>
    /// Change rows are summed per key before joining, so several rows for one key add up in one
    /// pass; a null sum counts as 0.
    /// </summary>
    public override string UpdateCountersQuery => "\r\n            update trg\r\n            set\r\n                [ActivityActionsCount] = trg.[ActivityActionsCount] + IsNull(upd.[ActivityActionsCount], 0),\r\n                [ActivityActionsInProgressCount] = trg.[ActivityActionsInProgressCount] + IsNull(upd.[ActivityActionsInProgressCount], 0),\r\n                [ActivityActionsSucceededCount] = trg.[ActivityActionsSucceededCount] + IsNull(upd.[ActivityActionsSucceededCount], 0),\r\n                [ActivityActionsFailedCount] = trg.[ActivityActionsFailedCount] + IsNull(upd.[ActivityActionsFailedCount], 0),\r\n                [ActivityTargetsCount] = trg.[ActivityTargetsCount] + IsNull(upd.[ActivityTargetsCount], 0),\r\n                [ActivityTargetsSucceededCount] = trg.[ActivityTargetsSucceededCount] + IsNull(upd.[ActivityTargetsSucceededCount], 0),\r\n                [ActivityTargetsFailedCount] = trg.[ActivityTargetsFailedCount] + IsNull(upd.[ActivityTargetsFailedCount], 0),\r\n                [ActivityExecutionsCount] = trg.[ActivityExecutionsCount] + IsNull(upd.[ActivityExecutionsCount], 0),\r\n                [ActivityExecutionsInProgressCount] = trg.[ActivityExecutionsInProgressCount] + IsNull(upd.[ActivityExecutionsInProgressCount], 0),\r\n                [ActivityExecutionsSucceededCount] = trg.[ActivityExecutionsSucceededCount] + IsNull(upd.[ActivityExecutionsSucceededCount], 0),\r\n                [ActivityExecutionsFailedCount] = trg.[ActivityExecutionsFailedCount] + IsNull(upd.[ActivityExecutionsFailedCount], 0),\r\n                [ActivityExecutionsSkippedCount] = trg.[ActivityExecutionsSkippedCount] + IsNull(upd.[ActivityExecutionsSkippedCount], 0),\r\n                [ActivityArtefactsCount] = trg.[ActivityArtefactsCount] + IsNull(upd.[ActivityArtefactsCount], 0)\r\n            from [dbo].[Activities] as trg\r\n            join (\r\n                select\r\n                    [ActivityId],\r\n                    sum([ActivityActionsCount]) as [ActivityActionsCount],\r\n                    sum([ActivityActionsInProgressCount]) as [ActivityActionsInProgressCount],\r\n                    sum([ActivityActionsSucceededCount]) as [ActivityActionsSucceededCount],\r\n                    sum([ActivityActionsFailedCount]) as [ActivityActionsFailedCount],\r\n                    sum([ActivityTargetsCount]) as [ActivityTargetsCount],\r\n                    sum([ActivityTargetsSucceededCount]) as [ActivityTargetsSucceededCount],\r\n                    sum([ActivityTargetsFailedCount]) as [ActivityTargetsFailedCount],\r\n                    sum([ActivityExecutionsCount]) as [ActivityExecutionsCount],\r\n                    sum([ActivityExecutionsInProgressCount]) as [ActivityExecutionsInProgressCount],\r\n                    sum([ActivityExecutionsSucceededCount]) as [ActivityExecutionsSucceededCount],\r\n                    sum([ActivityExecutionsFailedCount]) as [ActivityExecutionsFailedCount],\r\n                    sum([ActivityExecutionsSkippedCount]) as [ActivityExecutionsSkippedCount],\r\n                    sum([ActivityArtefactsCount]) as [ActivityArtefactsCount]\r\n                from @StateCountersUpdateList\r\n                where [ActivityId] is not null\r\n                group by [ActivityId]\r\n            ) as upd\r\n            on upd.[ActivityId] = trg.[Id]";

    /// <summary>
    /// Must name the same table that the queries above write as [dbo].[Activities]. Renaming one
    /// without the others points them at different tables.
    /// </summary>
    public override string TableName => "Activities";

    /// <summary>
    /// Column order here must match the table's and the indexes used in BuildRow.
    /// </summary>
    private static readonly Dictionary<string, System.Type> tableColumnsMap =
        new Dictionary<string, System.Type>()
        {
            { nameof(ActivityEntity.CreatedAt), typeof(DateTimeOffset) },
            { nameof(ActivityEntity.Id), typeof(Guid) },
            { nameof(ActivityEntity.Aggregatable), typeof(bool) },
            { nameof(ActivityEntity.Type), typeof(short) },
            { nameof(ActivityEntity.Name), typeof(string) },
            { nameof(ActivityEntity.ExternalIdText), typeof(string) },
            { nameof(ActivityEntity.ExternalId), typeof(long) },
            { nameof(ActivityEntity.ExternalType), typeof(short) },
            { nameof(ActivityEntity.StartTime), typeof(DateTimeOffset) },
            { nameof(ActivityEntity.EndTime), typeof(DateTimeOffset) },
            { nameof(ActivityEntity.ProgressState), typeof(short) },
            { nameof(ActivityEntity.ResultState), typeof(short) },
            { nameof(ActivityEntity.ResultStateDescription), typeof(string) },
            { nameof(ActivityEntity.ResultCode), typeof(short) },
            { nameof(ActivityEntity.ActivityActionsCount), typeof(int) },
            { nameof(ActivityEntity.ActivityActionsInProgressCount), typeof(int) },
            { nameof(ActivityEntity.ActivityActionsSucceededCount), typeof(int) },
            { nameof(ActivityEntity.ActivityActionsFailedCount), typeof(int) },
            { nameof(ActivityEntity.ActivityActionsInterruptedCount), typeof(int) },
            { nameof(ActivityEntity.ActivityTargetsCount), typeof(int) },
            { nameof(ActivityEntity.ActivityTargetsSucceededCount), typeof(int) },
            { nameof(ActivityEntity.ActivityTargetsFailedCount), typeof(int) },
            { nameof(ActivityEntity.ActivityTargetsInterruptedCount), typeof(int) },
            { nameof(ActivityEntity.ActivityExecutionsCount), typeof(int) },
            { nameof(ActivityEntity.ActivityExecutionsInProgressCount), typeof(int) },
            { nameof(ActivityEntity.ActivityExecutionsSucceededCount), typeof(int) },
            { nameof(ActivityEntity.ActivityExecutionsFailedCount), typeof(int) },
            { nameof(ActivityEntity.ActivityExecutionsSkippedCount), typeof(int) },
            { nameof(ActivityEntity.ActivityExecutionsInterruptedCount), typeof(int) },
            { nameof(ActivityEntity.ActivityArtefactsCount), typeof(int) },
        };

    /// <summary>
    /// Fills the row by position, so index i must be the i-th entry of tableColumnsMap: 30 columns,
    /// 0 to 29. Adding a property means inserting it into the map at its table position and
    /// shifting every later index here by one.
    /// </summary>
    protected override DataRow BuildRow(DataTable table, ActivityEntity item)
    {
        var row = table.NewRow();
        row[0] = item.CreatedAt;
        row[1] = item.Id;
        row[2] = item.Aggregatable;
        // Enums are cast to short to match the short type the map declares for these columns.
        row[3] = (short)item.Type;
        // Text gives DBNull for null and shortens long values to MaxStringColumnLength characters.
        row[4] = Text(item.Name);
        // Missing values go in as DBNull.Value, the DataTable form of null.
        row[5] = item.ExternalIdText == null ? DBNull.Value : item.ExternalIdText;
        row[6] = item.ExternalId == null ? DBNull.Value : item.ExternalId;
        row[7] = (short)item.ExternalType;
        row[8] = item.StartTime;
        // A null EndTime stays null in the table until a state update or the startup reset sets
        // it.
        row[9] = item.EndTime == null ? DBNull.Value : item.EndTime;
        row[10] = (short)item.ProgressState;
        row[11] = (short)item.ResultState;
        row[12] = Text(item.ResultStateDescription);
        row[13] = (short)item.ResultCode;
        row[14] = item.ActivityActionsCount;
        row[15] = item.ActivityActionsInProgressCount;
        row[16] = item.ActivityActionsSucceededCount;
        row[17] = item.ActivityActionsFailedCount;
        row[18] = item.ActivityActionsInterruptedCount;
        row[19] = item.ActivityTargetsCount;
        row[20] = item.ActivityTargetsSucceededCount;
        row[21] = item.ActivityTargetsFailedCount;
        row[22] = item.ActivityTargetsInterruptedCount;
        row[23] = item.ActivityExecutionsCount;
        row[24] = item.ActivityExecutionsInProgressCount;
        row[25] = item.ActivityExecutionsSucceededCount;
        row[26] = item.ActivityExecutionsFailedCount;
        row[27] = item.ActivityExecutionsSkippedCount;
        row[28] = item.ActivityExecutionsInterruptedCount;
        row[29] = item.ActivityArtefactsCount;
        return row;
    }

    protected override Dictionary<string, System.Type> TableColumnsMap => tableColumnsMap;

    /// <summary>
    /// Null becomes DBNull.Value, and shorter strings pass unchanged. For example, with a limit of
    /// 10, a 12-character value keeps only its first 10 characters.
    /// </summary>
    private static object Text(string value) => value is null ? DBNull.Value : value.Length <= MaxStringColumnLength ? value : value.Substring(0, MaxStringColumnLength);
}
