/*
 * Turns UpdateStateCountersDto items into DataTable rows of 18 columns through the base
 * InsertData, which adds the columns from the map and then calls BuildRow for each item. Positions
 * 0 to 3 hold the activity, action, target and execution ids. Positions 4 to 17 hold the action,
 * target, execution and artefact counter deltas in map order. Unset values become DBNull rather
 * than 0.
 */
using System.Collections.Generic;
using System.Data;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

/// <summary>
/// Shapes counter changes into the table read by the counters update; its own queries and table
/// name are empty.
/// </summary>
public class UpdateStateCountersTableDescriptor : TableDescriptorBase<UpdateStateCountersDto>
{
    /// <summary>
    /// All four members return empty strings, so this type supplies only the column map and the row
    /// building that InsertData uses.
    /// </summary>
    public override string UpdateQuery => string.Empty;

    public override string ResetOnStartupQuery => string.Empty;

    public override string UpdateCountersQuery => string.Empty;

    public override string TableName => string.Empty;

    /// <summary>
    /// Order must match the positional indexes in BuildRow; names must match the columns the update
    /// query sums.
    /// </summary>
    private static readonly Dictionary<string, System.Type> tableColumnsMap =
       new Dictionary<string, System.Type>()
       {
            { nameof(UpdateStateCountersDto.ActivityId), typeof(Guid) },
            { nameof(UpdateStateCountersDto.ActionId), typeof(int) },
            { nameof(UpdateStateCountersDto.TargetId), typeof(int) },
            { nameof(UpdateStateCountersDto.ExecutionId), typeof(int) },

            //action counters
            { nameof(UpdateStateCountersDto.ActionsCount), typeof(int) },
            { nameof(UpdateStateCountersDto.ActionsInProgressCount), typeof(int) },
            { nameof(UpdateStateCountersDto.ActionsSucceededCount), typeof(int) },
            { nameof(UpdateStateCountersDto.ActionsFailedCount), typeof(int) },

            //target counters
            { nameof(UpdateStateCountersDto.TargetsCount), typeof(int) },
            { nameof(UpdateStateCountersDto.TargetsSucceededCount), typeof(int) },
            { nameof(UpdateStateCountersDto.TargetsFailedCount), typeof(int) },
            { nameof(UpdateStateCountersDto.TargetsSkippedCount), typeof(int) },
            
            //action execution counters
            { nameof(UpdateStateCountersDto.ExecutionsCount), typeof(int) },
            { nameof(UpdateStateCountersDto.ExecutionsInProgressCount), typeof(int) },
            { nameof(UpdateStateCountersDto.ExecutionsSucceededCount), typeof(int) },
            { nameof(UpdateStateCountersDto.ExecutionsFailedCount), typeof(int) },
            { nameof(UpdateStateCountersDto.ExecutionsSkippedCount), typeof(int) },

            //action artefact counters
            { nameof(UpdateStateCountersDto.ArtefactsCount), typeof(int) },
       };

    /// <summary>
    /// Nulls go in as DBNull so an unset counter stays null and the update's IsNull adds 0 for it.
    /// </summary>
    protected override DataRow BuildRow(DataTable table, UpdateStateCountersDto item)
    {
        // NewRow gives a row shaped by the columns that InsertData added from the map before
        // calling this.
        var row = table.NewRow();

        // ActivityId is not nullable, so it goes in as is.
        row[0] = item.ActivityId;
        // The conditional yields an object: an ActionId of 7 stores a boxed 7, while null stores
        // DBNull.Value.
        row[1] = item.ActionId == null ? DBNull.Value : item.ActionId;
        row[2] = item.TargetId == null ? DBNull.Value : item.TargetId;
        row[3] = item.ExecutionId == null ? DBNull.Value : item.ExecutionId;

        // Deltas are stored unclamped, so a completion's -1 in progress goes in as -1 and lowers
        // the stored total when added.
        row[4] = item.ActionsCount == null ? DBNull.Value : item.ActionsCount;
        row[5] = item.ActionsInProgressCount == null ? DBNull.Value : item.ActionsInProgressCount;
        row[6] = item.ActionsSucceededCount == null ? DBNull.Value : item.ActionsSucceededCount;
        row[7] = item.ActionsFailedCount == null ? DBNull.Value : item.ActionsFailedCount;

        // Indexes 9 to 11 follow the map's succeeded, failed, skipped order, not the DTO's
        // declaration order.
        row[8] = item.TargetsCount == null ? DBNull.Value : item.TargetsCount;
        row[9] = item.TargetsSucceededCount == null ? DBNull.Value : item.TargetsSucceededCount;
        row[10] = item.TargetsFailedCount == null ? DBNull.Value : item.TargetsFailedCount;
        row[11] = item.TargetsSkippedCount == null ? DBNull.Value : item.TargetsSkippedCount;

        row[12] = item.ExecutionsCount == null ? DBNull.Value : item.ExecutionsCount;
        row[13] = item.ExecutionsInProgressCount == null ? DBNull.Value : item.ExecutionsInProgressCount;
        row[14] = item.ExecutionsSucceededCount == null ? DBNull.Value : item.ExecutionsSucceededCount;
        row[15] = item.ExecutionsFailedCount == null ? DBNull.Value : item.ExecutionsFailedCount;
        row[16] = item.ExecutionsSkippedCount == null ? DBNull.Value : item.ExecutionsSkippedCount;

        // The artefact delta takes the last index, 17, matching the map's final entry.
        row[17] = item.ArtefactsCount == null ? DBNull.Value : item.ArtefactsCount;

        return row;
    }

    /// <summary>
    /// Returns the one static map, so every table built by this descriptor gets the same columns in
    /// the same order.
    /// </summary>
    protected override Dictionary<string, System.Type> TableColumnsMap => tableColumnsMap;
}
