// Written from the callers in 165 (ActivityTrackingDatabaseService), after ActivityTargetTableDescriptor:
// no version of this descriptor is in the repository.
using System.Collections.Generic;
using System.Data;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

/// <summary>
/// Shapes artefact rows for bulk upload; artefacts have no state or counters, so the queries are empty.
/// </summary>
public class ActivityArtefactTableDescriptor : TableDescriptorBase<ActivityArtefactEntity>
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

    public override string TableName => "ActivityArtefacts";

    /// <summary>
    /// Column order here must match the table's and the indexes used in BuildRow.
    /// </summary>
    private static readonly Dictionary<string, System.Type> tableColumnsMap =
        new Dictionary<string, System.Type>()
        {
            { nameof(ActivityArtefactEntity.CreatedAt), typeof(DateTimeOffset) },
            { nameof(ActivityArtefactEntity.ActivityId), typeof(Guid) },
            { nameof(ActivityArtefactEntity.ActivityActionId), typeof(int) },
            { nameof(ActivityArtefactEntity.ActivityTargetId), typeof(int) },
            { nameof(ActivityArtefactEntity.ActivityExecutionId), typeof(int) },
            { nameof(ActivityArtefactEntity.Id), typeof(int) },
            { nameof(ActivityArtefactEntity.Type), typeof(short) },
            { nameof(ActivityArtefactEntity.Name), typeof(string) },
            { nameof(ActivityArtefactEntity.ExternalIdText), typeof(string) },
            { nameof(ActivityArtefactEntity.ExternalId), typeof(long) },
            { nameof(ActivityArtefactEntity.ExternalType), typeof(short) },
            { nameof(ActivityArtefactEntity.Time), typeof(DateTimeOffset) },
        };

    protected override DataRow BuildRow(DataTable table, ActivityArtefactEntity item)
    {
        var row = table.NewRow();
        row[0] = item.CreatedAt;
        row[1] = item.ActivityId;
        row[2] = item.ActivityActionId == null ? DBNull.Value : item.ActivityActionId;
        row[3] = item.ActivityTargetId == null ? DBNull.Value : item.ActivityTargetId;
        row[4] = item.ActivityExecutionId == null ? DBNull.Value : item.ActivityExecutionId;
        row[5] = item.Id;
        row[6] = (short)item.Type;
        row[7] = Text(item.Name);
        row[8] = item.ExternalIdText == null ? DBNull.Value : item.ExternalIdText;
        row[9] = item.ExternalId == null ? DBNull.Value : item.ExternalId;
        row[10] = (short)item.ExternalType;
        row[11] = item.Time == null ? DBNull.Value : item.Time;
        return row;
    }

    protected override Dictionary<string, System.Type> TableColumnsMap => tableColumnsMap;

    private static object Text(string value) => value is null ? DBNull.Value : value.Length <= MaxStringColumnLength ? value : value.Substring(0, MaxStringColumnLength);
}
