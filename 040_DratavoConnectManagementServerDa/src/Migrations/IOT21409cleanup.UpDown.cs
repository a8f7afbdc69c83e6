/*
 * Removes a group of secondary indexes, all named with a CreatedAt_Partition suffix, from the five
 * dbo activity tables, then drops the Order column from each table and the timing and state
 * columns from ActivityTargets. Every index that covers a dropped column is removed first, because
 * SQL Server refuses to drop a column an index still references. Five indexes go through one raw
 * SQL batch and the rest through DropIndex calls, all in the migration's transaction. Down is
 * empty, so rolling back through EF Core leaves the columns and indexes absent, and the data in
 * the dropped columns cannot be recovered.
 */
#pragma warning disable CA1861 // Avoid constant arrays as arguments
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT21409cleanup : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Uses SQL Server's table.index form of DROP INDEX, with several statements in one
            // batch separated only by line breaks. These indexes lead with the ActivityActionId,
            // ActivityExecutionId and ActivityTargetId columns, which this migration keeps.
            // suppressTransaction false keeps the batch inside the migration transaction, so an
            // index that does not exist raises an error and rolls back every step.
            migrationBuilder.Sql(@"
                DROP INDEX [dbo].[ActivityArtefacts].[IX_ActivityArtefacts_ActivityActionId_CreatedAt_Partition]
                DROP INDEX [dbo].[ActivityArtefacts].[IX_ActivityArtefacts_ActivityExecutionId_CreatedAt_Partition] 
                DROP INDEX [dbo].[ActivityArtefacts].[IX_ActivityArtefacts_ActivityTargetId_CreatedAt_Partition]

                DROP INDEX [dbo].[ActivityExecutions].[IX_ActivityExecutions_ActivityActionId_CreatedAt_Partition]      
                DROP INDEX [dbo].[ActivityExecutions].[IX_ActivityExecutions_ActivityTargetId_CreatedAt_Partition]
                ", suppressTransaction: false);
            
            // These eleven ActivityTargets drops must run before the column drops further down.
            // Six of them cover EndTime, Order, ProgressState, ResultState, ResultStateDescription
            // and StartTime, and those columns are removed later. The five count-column indexes
            // are dropped even though their count columns stay in the table.
            migrationBuilder.DropIndex(
                name: "IX_ActivityTargets_ActivityArtefactsCount_CreatedAt_Partition",
                table: "ActivityTargets",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityTargets_ActivityExecutionsCount_CreatedAt_Partition",
                table: "ActivityTargets",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityTargets_ActivityExecutionsFailedCount_CreatedAt_Partition",
                table: "ActivityTargets",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityTargets_ActivityExecutionsInProgressCount_CreatedAt_Partition",
                table: "ActivityTargets",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityTargets_ActivityExecutionsSucceededCount_CreatedAt_Partition",
                table: "ActivityTargets",
                schema: "dbo");

            // Index on EndTime; it must be gone before EndTime is dropped at the end of Up.
            migrationBuilder.DropIndex(
                name: "IX_ActivityTargets_EndTime_CreatedAt_Partition",
                table: "ActivityTargets",
                schema: "dbo");

            // Index on Order; the same ordering rule applies to the Order drops on every table.
            migrationBuilder.DropIndex(
                name: "IX_ActivityTargets_Order_CreatedAt_Partition",
                table: "ActivityTargets",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityTargets_ProgressState_CreatedAt_Partition",
                table: "ActivityTargets",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityTargets_ResultState_CreatedAt_Partition",
                table: "ActivityTargets",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityTargets_ResultStateDescription_CreatedAt_Partition",
                table: "ActivityTargets",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityTargets_StartTime_CreatedAt_Partition",
                table: "ActivityTargets",
                schema: "dbo");

            // ActivityExecutions loses only two indexes, one on its artefact count and one on
            // Order. Order is dropped later in this migration.
            migrationBuilder.DropIndex(
                name: "IX_ActivityExecutions_ActivityArtefactsCount_CreatedAt_Partition",
                table: "ActivityExecutions",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityExecutions_Order_CreatedAt_Partition",
                table: "ActivityExecutions",
                schema: "dbo");

            // ActivityArtefacts has a single index in this group, the one on Order, which clears
            // the way for its column drop.
            migrationBuilder.DropIndex(
                name: "IX_ActivityArtefacts_Order_CreatedAt_Partition",
                table: "ActivityArtefacts",
                schema: "dbo");

            // The nine ActivityActions drops cover its artefact, execution and target counters
            // plus Order. Only Order is dropped as a column later, so the counter columns remain
            // without these indexes.
            migrationBuilder.DropIndex(
                name: "IX_ActivityActions_ActivityArtefactsCount_CreatedAt_Partition",
                table: "ActivityActions",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityActions_ActivityExecutionsCount_CreatedAt_Partition",
                table: "ActivityActions",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityActions_ActivityExecutionsFailedCount_CreatedAt_Partition",
                table: "ActivityActions",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityActions_ActivityExecutionsInProgressCount_CreatedAt_Partition",
                table: "ActivityActions",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityActions_ActivityExecutionsSucceededCount_CreatedAt_Partition",
                table: "ActivityActions",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityActions_ActivityTargetsCount_CreatedAt_Partition",
                table: "ActivityActions",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityActions_ActivityTargetsFailedCount_CreatedAt_Partition",
                table: "ActivityActions",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityActions_ActivityTargetsSucceededCount_CreatedAt_Partition",
                table: "ActivityActions",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_ActivityActions_Order_CreatedAt_Partition",
                table: "ActivityActions",
                schema: "dbo");

            // The thirteen Activities drops cover counters for actions, artefacts, executions and
            // targets, plus Order. As in the other tables, only the Order column is dropped
            // afterwards.
            migrationBuilder.DropIndex(
                name: "IX_Activities_ActivityActionsCount_CreatedAt_Partition",
                table: "Activities",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_Activities_ActivityActionsFailedCount_CreatedAt_Partition",
                table: "Activities",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_Activities_ActivityActionsInProgressCount_CreatedAt_Partition",
                table: "Activities",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_Activities_ActivityActionsSucceededCount_CreatedAt_Partition",
                table: "Activities",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_Activities_ActivityArtefactsCount_CreatedAt_Partition",
                table: "Activities",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_Activities_ActivityExecutionsCount_CreatedAt_Partition",
                table: "Activities",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_Activities_ActivityExecutionsFailedCount_CreatedAt_Partition",
                table: "Activities",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_Activities_ActivityExecutionsInProgressCount_CreatedAt_Partition",
                table: "Activities",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_Activities_ActivityExecutionsSucceededCount_CreatedAt_Partition",
                table: "Activities",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_Activities_ActivityTargetsCount_CreatedAt_Partition",
                table: "Activities",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_Activities_ActivityTargetsFailedCount_CreatedAt_Partition",
                table: "Activities",
                schema: "dbo");

            migrationBuilder.DropIndex(
                name: "IX_Activities_ActivityTargetsSucceededCount_CreatedAt_Partition",
                table: "Activities",
                schema: "dbo");

            // The last index drop; every index that references a column dropped below has now been
            // removed.
            migrationBuilder.DropIndex(
                name: "IX_Activities_Order_CreatedAt_Partition",
                table: "Activities",
                schema: "dbo");

            // Column drops start here, and the values stored in them are discarded. For each
            // column, the SQL Server provider's generated SQL first removes any default constraint
            // before the ALTER TABLE DROP COLUMN.
            migrationBuilder.DropColumn(
                name: "EndTime",
                table: "ActivityTargets",
                schema: "dbo");

            migrationBuilder.DropColumn(
                name: "Order",
                table: "ActivityTargets",
                schema: "dbo");

            migrationBuilder.DropColumn(
                name: "ProgressState",
                table: "ActivityTargets",
                schema: "dbo");

            migrationBuilder.DropColumn(
                name: "ResultState",
                table: "ActivityTargets",
                schema: "dbo");

            // ResultStateDescription goes together with ResultState, so ActivityTargets keeps
            // neither the state code nor its text.
            migrationBuilder.DropColumn(
                name: "ResultStateDescription",
                table: "ActivityTargets",
                schema: "dbo");

            migrationBuilder.DropColumn(
                name: "StartTime",
                table: "ActivityTargets",
                schema: "dbo");

            // Order is dropped from ActivityExecutions, ActivityArtefacts, ActivityActions and
            // Activities in turn, each after its index was removed above.
            migrationBuilder.DropColumn(
                name: "Order",
                table: "ActivityExecutions",
                schema: "dbo");

            migrationBuilder.DropColumn(
                name: "Order",
                table: "ActivityArtefacts",
                schema: "dbo");

            migrationBuilder.DropColumn(
                name: "Order",
                table: "ActivityActions",
                schema: "dbo");

            // The last step of Up. Because Down adds nothing back, a database migrated past this
            // point cannot regain the Order columns through a rollback.
            migrationBuilder.DropColumn(
                name: "Order",
                table: "Activities",
                schema: "dbo");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
