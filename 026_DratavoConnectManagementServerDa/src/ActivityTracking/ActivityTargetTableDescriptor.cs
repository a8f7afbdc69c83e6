/*
 * Maps ActivityTargetEntity objects to DataTable rows and supplies the SQL used to apply counter
 * changes to the ActivityTargets table. The column map gives the names and types of the columns.
 * BuildRow fills each row by index in the same order. The counter query adds summed deltas from a
 * table-valued parameter to existing target rows.
 */
using System.Collections.Generic;
using System.Data;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

public class ActivityTargetTableDescriptor : TableDescriptorBase<ActivityTargetEntity>
{
    public override string UpdateQuery => string.Empty;

    public override string ResetOnStartupQuery => string.Empty;

    public override string UpdateCountersQuery => "\r\n            update trg\r\n            set\t\r\n\t            [ActivityExecutionsCount] = trg.[ActivityExecutionsCount] + IsNull(upd.[ActivityExecutionsCount], 0),\r\n                [ActivityExecutionsInProgressCount] = trg.[ActivityExecutionsInProgressCount] + IsNull(upd.[ActivityExecutionsInProgressCount], 0),\r\n                [ActivityExecutionsSucceededCount] = trg.[ActivityExecutionsSucceededCount] + IsNull(upd.[ActivityExecutionsSucceededCount], 0),\r\n\t            [ActivityExecutionsFailedCount] = trg.[ActivityExecutionsFailedCount] + IsNull(upd.[ActivityExecutionsFailedCount], 0),\r\n\r\n\t            [ActivityArtefactsCount] = trg.[ActivityArtefactsCount] + IsNull(upd.[ActivityArtefactsCount], 0)\r\n\r\n            from [dbo].[ActivityTargets] as trg\r\n            join (\r\n\t            select\r\n\t\t            [ActivityId],\r\n                    [TargetId],\r\n\t\t            sum([ActivityExecutionsCount]) as [ActivityExecutionsCount],\r\n\t\t            sum([ActivityExecutionsInProgressCount]) as [ActivityExecutionsInProgressCount],\r\n\t\t            sum([ActivityExecutionsSucceededCount]) as [ActivityExecutionsSucceededCount],\r\n\t\t            sum([ActivityExecutionsFailedCount]) as [ActivityExecutionsFailedCount],\r\n\t\t            sum([ActivityArtefactsCount]) as [ActivityArtefactsCount]\r\n\t            from @StateCountersUpdateList \r\n\t\t\t\tgroup by [ActivityId], [TargetId]\r\n            ) as upd\r\n            on upd.[ActivityId] = trg.[ActivityId] and upd.[TargetId] = trg.[Id]";

    public override string TableName => ActivityTargetEntity.TableName;

    /// <summary>
    /// BuildRow writes by position, so the order of these entries must line up with its indices 0
    /// to 12. Type and ExternalType are stored as short, not as their enum types.
    /// </summary>
    private static readonly Dictionary<string, System.Type> tableColumnsMap =
        new Dictionary<string, System.Type>()
        {
            { nameof(ActivityTargetEntity.CreatedAt), typeof(DateTimeOffset) },
            { nameof(ActivityTargetEntity.ActivityId), typeof(Guid) },
            { nameof(ActivityTargetEntity.Id), typeof(int) },
            { nameof(ActivityTargetEntity.Type), typeof(short) },
            { nameof(ActivityTargetEntity.Name), typeof(string) },
            { nameof(ActivityTargetEntity.ExternalIdText), typeof(string) },
            { nameof(ActivityTargetEntity.ExternalId), typeof(long) },
            { nameof(ActivityTargetEntity.ExternalType), typeof(short) },
            { nameof(ActivityTargetEntity.ActivityExecutionsCount), typeof(int) },
            { nameof(ActivityTargetEntity.ActivityExecutionsInProgressCount), typeof(int) },
            { nameof(ActivityTargetEntity.ActivityExecutionsSucceededCount), typeof(int) },
            { nameof(ActivityTargetEntity.ActivityExecutionsFailedCount), typeof(int) },
            { nameof(ActivityTargetEntity.ActivityArtefactsCount), typeof(int) },
        };

    protected override DataRow BuildRow(DataTable table, ActivityTargetEntity item)
    {
        var row = table.NewRow();
        row[0] = item.CreatedAt;
        row[1] = item.ActivityId;
        row[2] = item.Id;
        // The enums are cast to short to fit the short columns declared in the map.
        row[3] = (short)item.Type;
        // A null Name is stored as an empty string, not DBNull. Longer names are cut to
        // MaxStringColumnLength, so a 500-character name keeps its first 450 characters.
        row[4] = item.Name is null ? string.Empty : item.Name.Length <= MaxStringColumnLength ? item.Name : item.Name.Substring(0, MaxStringColumnLength);
        // Null ExternalIdText and ExternalId become DBNull, since a DataRow cell cannot hold a C#
        // null.
        row[5] = item.ExternalIdText != null ? item.ExternalIdText : DBNull.Value;
        row[6] = item.ExternalId == null ? DBNull.Value : item.ExternalId;
        row[7] = (short)item.ExternalType;

        row[8] = item.ActivityExecutionsCount;
        row[9] = item.ActivityExecutionsInProgressCount;
        row[10] = item.ActivityExecutionsSucceededCount;
        row[11] = item.ActivityExecutionsFailedCount;
        row[12] = item.ActivityArtefactsCount;

        return row;
    }

    protected override Dictionary<string, System.Type> TableColumnsMap => tableColumnsMap;
}
