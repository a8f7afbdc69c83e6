using System;
using System.Data;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Xunit;

namespace Dratavo.Connect.ManagementServer.ActivityTracking.Tests;

public class ActivityTrackingTableTests
{
    [Fact]
    public void Action_rows_are_shaped_for_bulk_upload_with_nulls_and_cut_names()
    {
        var action = new ActivityActionEntity
        {
            ActivityId = Guid.NewGuid(),
            Id = 4,
            Type = ActivityActionTypes.Action,
            Name = new string('n', 500),
            ProgressState = ActivityTrackingProgressState.InProgress,
            ActivityExecutionsCount = 2,
        };
        var table = new DataTable();

        new ActivityActionTableDescriptor().InsertData(table, [action]);

        var row = table.Rows[0];
        // The 500-character name is cut to 450. Enum columns are written as short, and an unset
        // ExternalId as DBNull, as bulk upload needs.
        Assert.Equal<(int, short, int, object, short, int)>((4, 1, 450, DBNull.Value, 1, 2),
            ((int)row["Id"], (short)row["Type"], ((string)row["Name"]).Length, row["ExternalId"], (short)row["ProgressState"], (int)row["ActivityExecutionsCount"]));
    }

    [Fact]
    public void Completed_updates_move_counters_out_of_in_progress()
    {
        var counters = new UpdateStateCountersDto();
        counters.CountExecutionCreated(ActivityTrackingProgressState.InProgress);
        counters.CountExecutionCompleted(new UpdateStateDto { ResultState = (short)ActivityTrackingResultState.Succeeded });
        counters.CountExecutionCompleted(new UpdateStateDto { ResultState = (short)ActivityTrackingResultState.Interrupted });
        counters.CountActionCompleted(new UpdateStateDto { ResultState = (short)ActivityTrackingResultState.Skipped });

        // Counters are deltas: one execution created in progress and two completed leaves
        // in-progress at 1 - 2 = -1. Counters that were never touched stay null.
        Assert.Equal<(int?, int?, int?, int?, int?)>((1, -1, 1, 1, null), (counters.ExecutionsCount, counters.ExecutionsInProgressCount, counters.ExecutionsSucceededCount, counters.ExecutionsSkippedCount, counters.ActionsInProgressCount));
    }

    [Fact]
    public void Counter_rows_keep_unset_counters_null_so_the_update_adds_nothing()
    {
        var counters = new UpdateStateCountersDto { ActivityId = Guid.NewGuid(), TargetId = 3 };
        counters.CountArtifactCreated();
        var table = new DataTable();

        new UpdateStateCountersTableDescriptor().InsertData(table, [counters]);

        // A null column adds nothing when the counters are applied, and the update query groups
        // rows by activity and target.
        Assert.Equal<(int, object, int)>((3, DBNull.Value, 1), ((int)table.Rows[0]["TargetId"], table.Rows[0]["ActionsCount"], (int)table.Rows[0]["ArtefactsCount"]));
        Assert.Contains("group by [ActivityId], [TargetId]", new ActivityTargetTableDescriptor().UpdateCountersQuery);
    }
}
