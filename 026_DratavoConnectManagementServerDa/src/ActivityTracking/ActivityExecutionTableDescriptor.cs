// Written from the callers in 165 (ActivityTrackingDatabaseService), after ActivityTargetTableDescriptor:
// no version of this descriptor is in the repository.
using System.Collections.Generic;
using System.Data;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

/// <summary>
/// Shapes execution rows for bulk upload and holds the state, counters and startup-reset queries of the ActivityExecutions table; a state update's Index is the execution Id.
/// </summary>
public class ActivityExecutionTableDescriptor : TableDescriptorBase<ActivityExecutionEntity>
{
    public override string UpdateQuery => "\r\n            update trg\r\n            set\r\n                [StartTime] = IsNull(upd.[StartTime], trg.[StartTime]),\r\n                [EndTime] = IsNull(upd.[EndTime], trg.[EndTime]),\r\n                [ProgressState] = IsNull(upd.[ProgressState], trg.[ProgressState]),\r\n                [ResultState] = IsNull(upd.[ResultState], trg.[ResultState]),\r\n                [ResultStateDescription] = IsNull(upd.[ResultStateDescription], trg.[ResultStateDescription])\r\n            from [dbo].[ActivityExecutions] as trg\r\n            join @StateUpdateList as upd\r\n            on upd.[ActivityId] = trg.[ActivityId] and upd.[Index] = trg.[Id]";

    /// <summary>
    /// Marks at most @PageSize rows still in progress (1) and created before @StartupTime as
    /// completed (2) and interrupted (3); @RowCount returns how many rows changed.
    /// </summary>
    public override string ResetOnStartupQuery => "\r\n            update top (@PageSize) [dbo].[ActivityExecutions]\r\n            set\r\n                [EndTime] = @EndTime,\r\n                [ProgressState] = 2,\r\n                [ResultState] = 3,\r\n                [ResultStateDescription] = @ResultStateDescription\r\n            where [ProgressState] = 1 and [CreatedAt] < @StartupTime;\r\n            set @RowCount = @@ROWCOUNT;";

    /// <summary>
    /// Change rows are summed per key before joining, so several rows for one key add up in one
    /// pass; a null sum counts as 0.
    /// </summary>
    public override string UpdateCountersQuery => "\r\n            update trg\r\n            set\r\n                [ActivityArtefactsCount] = trg.[ActivityArtefactsCount] + IsNull(upd.[ActivityArtefactsCount], 0)\r\n            from [dbo].[ActivityExecutions] as trg\r\n            join (\r\n                select\r\n                    [ActivityId], [ExecutionId],\r\n                    sum([ActivityArtefactsCount]) as [ActivityArtefactsCount]\r\n                from @StateCountersUpdateList\r\n                where [ActivityId] is not null and [ExecutionId] is not null\r\n                group by [ActivityId], [ExecutionId]\r\n            ) as upd\r\n            on upd.[ActivityId] = trg.[ActivityId] and upd.[ExecutionId] = trg.[Id]";

    public override string TableName => "ActivityExecutions";

    /// <summary>
    /// Column order here must match the table's and the indexes used in BuildRow.
    /// </summary>
    private static readonly Dictionary<string, System.Type> tableColumnsMap =
        new Dictionary<string, System.Type>()
        {
            { nameof(ActivityExecutionEntity.CreatedAt), typeof(DateTimeOffset) },
            { nameof(ActivityExecutionEntity.ActivityId), typeof(Guid) },
            { nameof(ActivityExecutionEntity.ActivityActionId), typeof(int) },
            { nameof(ActivityExecutionEntity.ActivityTargetId), typeof(int) },
            { nameof(ActivityExecutionEntity.Id), typeof(int) },
            { nameof(ActivityExecutionEntity.Type), typeof(short) },
            { nameof(ActivityExecutionEntity.Name), typeof(string) },
            { nameof(ActivityExecutionEntity.ExternalIdText), typeof(string) },
            { nameof(ActivityExecutionEntity.ExternalId), typeof(long) },
            { nameof(ActivityExecutionEntity.ExternalType), typeof(short) },
            { nameof(ActivityExecutionEntity.StartTime), typeof(DateTimeOffset) },
            { nameof(ActivityExecutionEntity.EndTime), typeof(DateTimeOffset) },
            { nameof(ActivityExecutionEntity.ProgressState), typeof(short) },
            { nameof(ActivityExecutionEntity.ResultState), typeof(short) },
            { nameof(ActivityExecutionEntity.ResultStateDescription), typeof(string) },
            { nameof(ActivityExecutionEntity.ActivityArtefactsCount), typeof(int) },
        };

    protected override DataRow BuildRow(DataTable table, ActivityExecutionEntity item)
    {
        var row = table.NewRow();
        row[0] = item.CreatedAt;
        row[1] = item.ActivityId;
        row[2] = item.ActivityActionId == null ? DBNull.Value : item.ActivityActionId;
        row[3] = item.ActivityTargetId == null ? DBNull.Value : item.ActivityTargetId;
        row[4] = item.Id;
        row[5] = (short)item.Type;
        row[6] = Text(item.Name);
        row[7] = item.ExternalIdText == null ? DBNull.Value : item.ExternalIdText;
        row[8] = item.ExternalId == null ? DBNull.Value : item.ExternalId;
        row[9] = (short)item.ExternalType;
        row[10] = item.StartTime;
        row[11] = item.EndTime == null ? DBNull.Value : item.EndTime;
        row[12] = (short)item.ProgressState;
        row[13] = (short)item.ResultState;
        row[14] = Text(item.ResultStateDescription);
        row[15] = item.ActivityArtefactsCount;
        return row;
    }

    protected override Dictionary<string, System.Type> TableColumnsMap => tableColumnsMap;

    private static object Text(string value) => value is null ? DBNull.Value : value.Length <= MaxStringColumnLength ? value : value.Substring(0, MaxStringColumnLength);
}
