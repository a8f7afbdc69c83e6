// Written from the callers in 165 (ActivityTrackingDatabaseService), after ActivityTargetTableDescriptor:
// no version of this descriptor is in the repository.
using System.Collections.Generic;
using System.Data;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

/// <summary>
/// Shapes initiator rows for bulk upload; initiators have no state or counters, so the queries are empty.
/// </summary>
public class ActivityInitiatorTableDescriptor : TableDescriptorBase<ActivityInitiatorEntity>
{
    public override string UpdateQuery => string.Empty;

    /// <summary>
    /// Marks at most @PageSize rows still in progress (1) and created before @StartupTime as
    /// completed (2) and interrupted (3); @RowCount returns how many rows changed.
    /// </summary>
    public override string ResetOnStartupQuery => string.Empty;

    /// <summary>
    /// Change rows are summed per key before joining, so several rows for one key add up in one
    /// pass; a null sum counts as 0.
    /// </summary>
    public override string UpdateCountersQuery => string.Empty;

    public override string TableName => "ActivityInitiators";

    /// <summary>
    /// Column order here must match the table's and the indexes used in BuildRow.
    /// </summary>
    private static readonly Dictionary<string, System.Type> tableColumnsMap =
        new Dictionary<string, System.Type>()
        {
            { nameof(ActivityInitiatorEntity.CreatedAt), typeof(DateTimeOffset) },
            { nameof(ActivityInitiatorEntity.ActivityId), typeof(Guid) },
            { nameof(ActivityInitiatorEntity.Type), typeof(short) },
            { nameof(ActivityInitiatorEntity.Name), typeof(string) },
            { nameof(ActivityInitiatorEntity.ExternalIdText), typeof(string) },
            { nameof(ActivityInitiatorEntity.ExternalId), typeof(long) },
            { nameof(ActivityInitiatorEntity.ExternalType), typeof(short) },
        };

    protected override DataRow BuildRow(DataTable table, ActivityInitiatorEntity item)
    {
        var row = table.NewRow();
        row[0] = item.CreatedAt;
        row[1] = item.ActivityId;
        row[2] = (short)item.Type;
        row[3] = Text(item.Name);
        row[4] = item.ExternalIdText == null ? DBNull.Value : item.ExternalIdText;
        row[5] = item.ExternalId == null ? DBNull.Value : item.ExternalId;
        row[6] = (short)item.ExternalType;
        return row;
    }

    protected override Dictionary<string, System.Type> TableColumnsMap => tableColumnsMap;

    private static object Text(string value) => value is null ? DBNull.Value : value.Length <= MaxStringColumnLength ? value : value.Substring(0, MaxStringColumnLength);
}
