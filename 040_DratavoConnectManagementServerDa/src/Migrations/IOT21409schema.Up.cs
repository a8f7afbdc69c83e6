/*
 * Creates, when Entity Framework Core applies this migration, the dbo-schema tables for
 * activities, initiators, actions, targets, executions and artefacts, then adds secondary indexes
 * to them. The builder records the operations and runs them in the order written, so every
 * CreateTable comes before the CreateIndex calls that name its table. Actions, targets, executions
 * and artefacts hold the parent activity's Guid in ActivityId. Executions and artefacts also hold
 * nullable int links to targets, actions and, for artefacts, executions. Every index is non-unique
 * and ends with CreatedAt, so each lookup column is paired with creation time.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT21409schema : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Root table, with one row per activity: its identity fields, start and end time,
            // progress and result states, and twelve counter columns. The counters are plain int
            // columns, not computed ones, so they only change when the writing code sets them.
            // They are NOT NULL with a default of 0, so an insert that leaves one out stores 0
            // instead of failing. Text columns are nvarchar(450), at most 900 bytes, which keeps
            // an index key of text plus the 10-byte datetimeoffset CreatedAt at 910 bytes, under
            // SQL Server's 1700-byte nonclustered key limit.
            migrationBuilder.CreateTable(
                name: "Activities",
                schema: "dbo",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    LogicalProviderKey = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PartitionKey = table.Column<short>(type: "smallint", nullable: false),
                    ExternalId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ExternalIdNumber = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    Order = table.Column<long>(type: "bigint", nullable: true),
                    ExternalIdText = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    ExternalType = table.Column<short>(type: "smallint", nullable: false),
                    Type = table.Column<short>(type: "smallint", nullable: false),
                    StartTime = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    EndTime = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: true),
                    ActivityInitiatorId = table.Column<short>(type: "smallint", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: true),
                    ProgressState = table.Column<short>(type: "smallint", nullable: false),
                    ResultState = table.Column<short>(type: "smallint", nullable: false),
                    ResultStateDescription = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    ActivityActionsCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityActionsSucceededCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityActionsFailedCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityActionsInProgressCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityTargetsCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityTargetsSucceededCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityTargetsFailedCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityArtefactsCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityExecutionsCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityExecutionsSucceededCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityExecutionsFailedCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityExecutionsInProgressCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0)
                },
                constraints: table =>
                {
                    // The key is the pair (Id, CreatedAt), so uniqueness holds only for the pair.
                    // Two rows with the same Guid G and CreatedAt values t1 and t2 are both
                    // accepted. A primary key is clustered by default on SQL Server, so rows are
                    // stored in Id-then-CreatedAt order and every secondary index below also
                    // carries Id and CreatedAt as its row locator.
                    table.PrimaryKey("PK_dbo.Activity", x => new { x.Id, x.CreatedAt });
                });

            // Initiator table with the fewest columns: no times, states, UpdatedAt or counters.
            // Its ExternalIdNumber is a nullable bigint, while the other tables use a non-null
            // int. This call and the four after it pass no constraints argument, so no primary key
            // is created and SQL Server stores each of these tables as a heap. Their indexes then
            // find rows through a row identifier, not a clustering key.
            migrationBuilder.CreateTable(
                name: "ActivityInitiators",
                schema: "dbo",
                columns: table => new
                {
                    Id = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    LogicalProviderKey = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PartitionKey = table.Column<short>(type: "smallint", nullable: false),
                    ExternalId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ExternalIdText = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    ExternalIdNumber = table.Column<long>(type: "bigint", nullable: true),
                    ExternalType = table.Column<short>(type: "smallint", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    Type = table.Column<short>(type: "smallint", nullable: false)
                });

            // One row per action of an activity, joined to Activities through the Guid ActivityId.
            // Because the Activities key is (Id, CreatedAt), a single ActivityId matches every
            // Activities row that shares that Guid. This migration declares no foreign key, so the
            // database does not check that the Guid exists. StartTime is required here, and the
            // eight counters cover targets, artefacts and executions, but not actions.
            migrationBuilder.CreateTable(
                name: "ActivityActions",
                schema: "dbo",
                columns: table => new
                {
                    Id = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    LogicalProviderKey = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ActivityId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PartitionKey = table.Column<short>(type: "smallint", nullable: false),
                    ExternalId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ExternalIdText = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    ExternalType = table.Column<short>(type: "smallint", nullable: false),
                    StartTime = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    EndTime = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: true),
                    ExternalIdNumber = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    Order = table.Column<long>(type: "bigint", nullable: true),
                    Type = table.Column<short>(type: "smallint", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: true),
                    ProgressState = table.Column<short>(type: "smallint", nullable: false),
                    ResultState = table.Column<short>(type: "smallint", nullable: false),
                    ResultStateDescription = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    ActivityTargetsCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityTargetsSucceededCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityTargetsFailedCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityArtefactsCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityExecutionsCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityExecutionsSucceededCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityExecutionsFailedCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityExecutionsInProgressCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0)
                });

            // One row per target of an activity. StartTime is nullable in this table, unlike in
            // actions and executions, so a target row can be stored before it has a start time.
            // Its five counters cover executions and artefacts only, each NOT NULL with a default
            // of 0.
            migrationBuilder.CreateTable(
                name: "ActivityTargets",
                schema: "dbo",
                columns: table => new
                {
                    Id = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    LogicalProviderKey = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ActivityId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PartitionKey = table.Column<short>(type: "smallint", nullable: false),
                    ExternalId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ExternalIdText = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    ExternalType = table.Column<short>(type: "smallint", nullable: false),
                    StartTime = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: true),
                    EndTime = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: true),
                    ExternalIdNumber = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    Order = table.Column<long>(type: "bigint", nullable: true),
                    Type = table.Column<short>(type: "smallint", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: true),
                    ProgressState = table.Column<short>(type: "smallint", nullable: false),
                    ResultState = table.Column<short>(type: "smallint", nullable: false),
                    ResultStateDescription = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    ActivityExecutionsCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityExecutionsSucceededCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityExecutionsFailedCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityExecutionsInProgressCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0),
                    ActivityArtefactsCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0)
                });

            // One row per execution. ActivityId is required, while ActivityTargetId and
            // ActivityActionId are nullable ints, so an execution may be linked to a target, an
            // action, both or neither. It keeps a single counter, ActivityArtefactsCount, which
            // defaults to 0.
            migrationBuilder.CreateTable(
                name: "ActivityExecutions",
                schema: "dbo",
                columns: table => new
                {
                    Id = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    LogicalProviderKey = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ActivityId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ActivityTargetId = table.Column<int>(type: "int", nullable: true),
                    ActivityActionId = table.Column<int>(type: "int", nullable: true),
                    PartitionKey = table.Column<short>(type: "smallint", nullable: false),
                    ExternalId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ExternalIdText = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    ExternalType = table.Column<short>(type: "smallint", nullable: false),
                    StartTime = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    EndTime = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: true),
                    ExternalIdNumber = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    Order = table.Column<long>(type: "bigint", nullable: true),
                    Type = table.Column<short>(type: "smallint", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: true),
                    ProgressState = table.Column<short>(type: "smallint", nullable: false),
                    ResultState = table.Column<short>(type: "smallint", nullable: false),
                    ResultStateDescription = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    ActivityArtefactsCount = table.Column<int>(type: "int", nullable: false, defaultValue: 0)
                });

            // One row per artefact. It has three nullable links, to target, action and execution,
            // beside the required ActivityId. It has a single nullable Time in place of StartTime
            // and EndTime, and no UpdatedAt, state or counter columns.
            migrationBuilder.CreateTable(
                name: "ActivityArtefacts",
                schema: "dbo",
                columns: table => new
                {
                    Id = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    LogicalProviderKey = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ActivityId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ActivityTargetId = table.Column<int>(type: "int", nullable: true),
                    ActivityActionId = table.Column<int>(type: "int", nullable: true),
                    ActivityExecutionId = table.Column<int>(type: "int", nullable: true),
                    PartitionKey = table.Column<short>(type: "smallint", nullable: false),
                    ExternalId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ExternalIdNumber = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    Order = table.Column<long>(type: "bigint", nullable: true),
                    Type = table.Column<short>(type: "smallint", nullable: false),
                    Time = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: true),
                    ExternalIdText = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    ExternalType = table.Column<short>(type: "smallint", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false)
                });

            // Each of the twelve Activities counters gets its own index with CreatedAt second. A
            // query for ActivityActionsCount = 0 ordered by CreatedAt can seek straight to the
            // zero rows and read them already sorted by creation time, with no extra sort step.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ActivityActionsCount_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ActivityActionsCount", "CreatedAt" });

            // A range such as ActivityActionsFailedCount > 0 covers several leading values, so
            // CreatedAt order holds only within each value. Rows with count 1 come out in time
            // order, then rows with count 2 in time order, so a query over the whole range still
            // needs a sort by CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ActivityActionsFailedCount_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ActivityActionsFailedCount", "CreatedAt" });

            // Equality on the in-progress counter, for example 0 to find activities with no
            // running actions, gives a contiguous slice of this index ordered by CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ActivityActionsInProgressCount_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ActivityActionsInProgressCount", "CreatedAt" });

            // None of these indexes is unique, so any number of activities may share the same
            // counter value and CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ActivityActionsSucceededCount_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ActivityActionsSucceededCount", "CreatedAt" });

            // Indexed the same way as the other counters. Every update that changes
            // ActivityArtefactsCount also has to update this index entry, as it does for each
            // indexed counter.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ActivityArtefactsCount_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ActivityArtefactsCount", "CreatedAt" });

            // Execution counters on Activities follow the same pattern as the action counters
            // above. Each counter is indexed separately, not as one combined key.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ActivityExecutionsCount_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ActivityExecutionsCount", "CreatedAt" });

            // Failed-executions counter, with CreatedAt second, so rows that share a value stay in
            // time order.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ActivityExecutionsFailedCount_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ActivityExecutionsFailedCount", "CreatedAt" });

            // A seek for ActivityExecutionsInProgressCount = 0 returns activities with no running
            // executions, oldest first.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ActivityExecutionsInProgressCount_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ActivityExecutionsInProgressCount", "CreatedAt" });

            // Last of the four execution counters on this table.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ActivityExecutionsSucceededCount_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ActivityExecutionsSucceededCount", "CreatedAt" });

            // Target counters on Activities have three indexes: total, failed and succeeded. There
            // is no in-progress target column.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ActivityTargetsCount_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ActivityTargetsCount", "CreatedAt" });

            // Failed-targets counter with CreatedAt second, matching the other counter indexes.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ActivityTargetsFailedCount_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ActivityTargetsFailedCount", "CreatedAt" });

            // Succeeded-targets counter, indexed like the failed one above it.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ActivityTargetsSucceededCount_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ActivityTargetsSucceededCount", "CreatedAt" });

            // EndTime is nullable. A non-filtered SQL Server index still stores NULL keys, and
            // they sort first in ascending order, so EndTime IS NULL can seek this index to the
            // rows that have no end time yet.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_EndTime_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "EndTime", "CreatedAt" });

            // ExternalId is required nvarchar(450). The index is not unique, so the same external
            // id can appear on several activities, and rows that share it are ordered by
            // CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ExternalId_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ExternalId", "CreatedAt" });

            // ExternalIdText is nullable. Rows without it are grouped at the start of this index
            // under the NULL key.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ExternalIdText_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ExternalIdText", "CreatedAt" });

            // ExternalType is a smallint, so this index has few distinct leading values, and each
            // value's rows are ordered by creation time.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ExternalType_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ExternalType", "CreatedAt" });

            // Name is nullable nvarchar(450) and is indexed with CreatedAt like the other text
            // columns.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_Name_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "Name", "CreatedAt" });

            // Order is a reserved word in SQL. The SQL Server migration generator delimits
            // identifiers, so the emitted DDL uses [Order], and any raw SQL written against this
            // column must quote it the same way.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_Order_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "Order", "CreatedAt" });

            // ProgressState is a required smallint, so every row has an entry under some state
            // value, ordered by CreatedAt within it.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ProgressState_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ProgressState", "CreatedAt" });

            // ResultState is indexed the same way as ProgressState, as a separate index rather
            // than a combined key.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ResultState_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ResultState", "CreatedAt" });

            // ResultStateDescription is nullable free text. The 450-character limit on the column
            // keeps this key within the index size limit.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_ResultStateDescription_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "ResultStateDescription", "CreatedAt" });

            // StartTime is required on Activities, so no row has a NULL key in this index.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_StartTime_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "StartTime", "CreatedAt" });

            // Type is the last Activities index. Together with the twelve counter indexes, the
            // table has twenty-two secondary indexes.
            migrationBuilder.CreateIndex(
                name: "IX_Activities_Type_CreatedAt",
                schema: "dbo",
                table: "Activities",
                columns: new[] { "Type", "CreatedAt" });

            // ActivityActions has no action counters, so its index set starts with the artefact
            // counter and then covers the eight counters it does have.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_ActivityArtefactsCount_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "ActivityArtefactsCount", "CreatedAt" });

            // Executions total per action, with CreatedAt second, as on Activities.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_ActivityExecutionsCount_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "ActivityExecutionsCount", "CreatedAt" });

            // Failed executions per action.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_ActivityExecutionsFailedCount_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "ActivityExecutionsFailedCount", "CreatedAt" });

            // In-progress executions per action. A seek on a value of 0 lists actions with nothing
            // running, in creation order.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_ActivityExecutionsInProgressCount_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "ActivityExecutionsInProgressCount", "CreatedAt" });

            // Succeeded executions per action, the last execution counter on this table.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_ActivityExecutionsSucceededCount_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "ActivityExecutionsSucceededCount", "CreatedAt" });

            // Main lookup from an activity to its actions. A query for ActivityId = G returns G's
            // actions already sorted by CreatedAt, since the Guid is the leading column and
            // CreatedAt follows it.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_ActivityId_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "ActivityId", "CreatedAt" });

            // Target counters on actions: total, then failed and succeeded below.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_ActivityTargetsCount_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "ActivityTargetsCount", "CreatedAt" });

            // Failed targets per action.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_ActivityTargetsFailedCount_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "ActivityTargetsFailedCount", "CreatedAt" });

            // Succeeded targets per action.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_ActivityTargetsSucceededCount_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "ActivityTargetsSucceededCount", "CreatedAt" });

            // EndTime is nullable on actions as well, so actions with no end time sit together
            // under the NULL key.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_EndTime_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "EndTime", "CreatedAt" });

            // Required ExternalId. The index is not unique, so duplicate external ids across
            // actions are accepted.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_ExternalId_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "ExternalId", "CreatedAt" });

            // Nullable ExternalIdText, indexed with CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_ExternalIdText_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "ExternalIdText", "CreatedAt" });

            // ExternalType smallint, indexed with CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_ExternalType_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "ExternalType", "CreatedAt" });

            // Nullable Name, indexed with CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_Name_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "Name", "CreatedAt" });

            // The reserved-word Order column again, delimited as [Order] in the generated SQL.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_Order_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "Order", "CreatedAt" });

            // ProgressState per action, indexed with CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_ProgressState_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "ProgressState", "CreatedAt" });

            // ResultState per action, indexed with CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_ResultState_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "ResultState", "CreatedAt" });

            // ResultStateDescription per action, within the same 450-character key limit.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_ResultStateDescription_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "ResultStateDescription", "CreatedAt" });

            // StartTime is required on actions, so this index has no NULL keys.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_StartTime_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "StartTime", "CreatedAt" });

            // Type per action, the last ActivityActions index.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityActions_Type_CreatedAt",
                schema: "dbo",
                table: "ActivityActions",
                columns: new[] { "Type", "CreatedAt" });

            // Artefacts get single-link indexes as well as ActivityId-prefixed ones. This one
            // serves lookups by action id alone, without knowing the activity. Artefacts with a
            // NULL ActivityActionId collect under the NULL key.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityArtefacts_ActivityActionId_CreatedAt",
                schema: "dbo",
                table: "ActivityArtefacts",
                columns: new[] { "ActivityActionId", "CreatedAt" });

            // Lookup of artefacts by execution id alone, ordered by creation time.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityArtefacts_ActivityExecutionId_CreatedAt",
                schema: "dbo",
                table: "ActivityArtefacts",
                columns: new[] { "ActivityExecutionId", "CreatedAt" });

            // Equality on ActivityId and ActivityActionId, for example G and 5, seeks to that pair
            // and returns its artefacts in CreatedAt order. Because ActivityId leads, the index
            // can also serve a filter on ActivityId alone.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityArtefacts_ActivityId_ActivityActionId_CreatedAt",
                schema: "dbo",
                table: "ActivityArtefacts",
                columns: new[] { "ActivityId", "ActivityActionId", "CreatedAt" });

            // Same shape as the previous index, for artefacts of one execution within one
            // activity.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityArtefacts_ActivityId_ActivityExecutionId_CreatedAt",
                schema: "dbo",
                table: "ActivityArtefacts",
                columns: new[] { "ActivityId", "ActivityExecutionId", "CreatedAt" });

            // Same shape again, for artefacts of one target within one activity.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityArtefacts_ActivityId_ActivityTargetId_CreatedAt",
                schema: "dbo",
                table: "ActivityArtefacts",
                columns: new[] { "ActivityId", "ActivityTargetId", "CreatedAt" });

            // All artefacts of one activity, in creation order, whatever their target, action or
            // execution links.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityArtefacts_ActivityId_CreatedAt",
                schema: "dbo",
                table: "ActivityArtefacts",
                columns: new[] { "ActivityId", "CreatedAt" });

            // Lookup of artefacts by target id alone.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityArtefacts_ActivityTargetId_CreatedAt",
                schema: "dbo",
                table: "ActivityArtefacts",
                columns: new[] { "ActivityTargetId", "CreatedAt" });

            // Required ExternalId on artefacts, non-unique, indexed with CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityArtefacts_ExternalId_CreatedAt",
                schema: "dbo",
                table: "ActivityArtefacts",
                columns: new[] { "ExternalId", "CreatedAt" });

            // Nullable ExternalIdText on artefacts, indexed with CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityArtefacts_ExternalIdText_CreatedAt",
                schema: "dbo",
                table: "ActivityArtefacts",
                columns: new[] { "ExternalIdText", "CreatedAt" });

            // ExternalType smallint on artefacts, indexed with CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityArtefacts_ExternalType_CreatedAt",
                schema: "dbo",
                table: "ActivityArtefacts",
                columns: new[] { "ExternalType", "CreatedAt" });

            // Nullable Name on artefacts, indexed with CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityArtefacts_Name_CreatedAt",
                schema: "dbo",
                table: "ActivityArtefacts",
                columns: new[] { "Name", "CreatedAt" });

            // Reserved-word Order column on artefacts, delimited in the generated SQL.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityArtefacts_Order_CreatedAt",
                schema: "dbo",
                table: "ActivityArtefacts",
                columns: new[] { "Order", "CreatedAt" });

            // Time is the artefact's only time column and is nullable. Artefacts without one sort
            // first under the NULL key.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityArtefacts_Time_CreatedAt",
                schema: "dbo",
                table: "ActivityArtefacts",
                columns: new[] { "Time", "CreatedAt" });

            // Type per artefact, the last ActivityArtefacts index.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityArtefacts_Type_CreatedAt",
                schema: "dbo",
                table: "ActivityArtefacts",
                columns: new[] { "Type", "CreatedAt" });

            // Executions by action id alone. Executions with no action link are grouped under
            // NULL.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_ActivityActionId_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "ActivityActionId", "CreatedAt" });

            // ActivityArtefactsCount is the only counter on executions and has this one index.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_ActivityArtefactsCount_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "ActivityArtefactsCount", "CreatedAt" });

            // Executions of one action within one activity, for example ActivityId G and
            // ActivityActionId 3, returned in CreatedAt order.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_ActivityId_ActivityActionId_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "ActivityId", "ActivityActionId", "CreatedAt" });

            // Executions of one target within one activity, same layout as the action variant.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_ActivityId_ActivityTargetId_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "ActivityId", "ActivityTargetId", "CreatedAt" });

            // All executions of one activity, in creation order.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_ActivityId_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "ActivityId", "CreatedAt" });

            // Executions by target id alone.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_ActivityTargetId_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "ActivityTargetId", "CreatedAt" });

            // Nullable EndTime on executions, so executions with no end time sit together under
            // the NULL key.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_EndTime_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "EndTime", "CreatedAt" });

            // Required ExternalId on executions, non-unique.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_ExternalId_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "ExternalId", "CreatedAt" });

            // Nullable ExternalIdText on executions, indexed with CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_ExternalIdText_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "ExternalIdText", "CreatedAt" });

            // ExternalType smallint on executions, indexed with CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_ExternalType_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "ExternalType", "CreatedAt" });

            // Nullable Name on executions, indexed with CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_Name_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "Name", "CreatedAt" });

            // Reserved-word Order column on executions, quoted in the generated DDL.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_Order_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "Order", "CreatedAt" });

            // ProgressState per execution, indexed with CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_ProgressState_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "ProgressState", "CreatedAt" });

            // ResultState per execution, indexed with CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_ResultState_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "ResultState", "CreatedAt" });

            // ResultStateDescription per execution, indexed with CreatedAt.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_ResultStateDescription_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "ResultStateDescription", "CreatedAt" });

            // StartTime is required on executions, so this index has no NULL keys.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_StartTime_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "StartTime", "CreatedAt" });

            // Type per execution, the last ActivityExecutions index.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityExecutions_Type_CreatedAt",
                schema: "dbo",
                table: "ActivityExecutions",
                columns: new[] { "Type", "CreatedAt" });

            // Initiators get five indexes: ExternalId, ExternalIdText, ExternalType, Name and
            // Type, each with CreatedAt second. ExternalId is required, so every initiator has a
            // non-null key here.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityInitiators_ExternalId_CreatedAt",
                schema: "dbo",
                table: "ActivityInitiators",
                columns: new[] { "ExternalId", "CreatedAt" });

            // Nullable ExternalIdText on initiators.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityInitiators_ExternalIdText_CreatedAt",
                schema: "dbo",
                table: "ActivityInitiators",
                columns: new[] { "ExternalIdText", "CreatedAt" });

            // ExternalType smallint on initiators.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityInitiators_ExternalType_CreatedAt",
                schema: "dbo",
                table: "ActivityInitiators",
                columns: new[] { "ExternalType", "CreatedAt" });

            // Nullable Name on initiators.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityInitiators_Name_CreatedAt",
                schema: "dbo",
                table: "ActivityInitiators",
                columns: new[] { "Name", "CreatedAt" });

            // Type on initiators, the last of their five indexes.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityInitiators_Type_CreatedAt",
                schema: "dbo",
                table: "ActivityInitiators",
                columns: new[] { "Type", "CreatedAt" });

            // ActivityTargets carries only the five execution and artefact counters, and each one
            // gets an index, starting with artefacts.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_ActivityArtefactsCount_CreatedAt",
                schema: "dbo",
                table: "ActivityTargets",
                columns: new[] { "ActivityArtefactsCount", "CreatedAt" });

            // Executions total per target.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_ActivityExecutionsCount_CreatedAt",
                schema: "dbo",
                table: "ActivityTargets",
                columns: new[] { "ActivityExecutionsCount", "CreatedAt" });

            // Failed executions per target.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_ActivityExecutionsFailedCount_CreatedAt",
                schema: "dbo",
                table: "ActivityTargets",
                columns: new[] { "ActivityExecutionsFailedCount", "CreatedAt" });

            // In-progress executions per target.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_ActivityExecutionsInProgressCount_CreatedAt",
                schema: "dbo",
                table: "ActivityTargets",
                columns: new[] { "ActivityExecutionsInProgressCount", "CreatedAt" });

            // Succeeded executions per target.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_ActivityExecutionsSucceededCount_CreatedAt",
                schema: "dbo",
                table: "ActivityTargets",
                columns: new[] { "ActivityExecutionsSucceededCount", "CreatedAt" });

            // All targets of one activity: ActivityId = G returns G's targets already in CreatedAt
            // order.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_ActivityId_CreatedAt",
                schema: "dbo",
                table: "ActivityTargets",
                columns: new[] { "ActivityId", "CreatedAt" });

            // Nullable EndTime on targets; rows with no end time sort first.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_EndTime_CreatedAt",
                schema: "dbo",
                table: "ActivityTargets",
                columns: new[] { "EndTime", "CreatedAt" });

            // Required ExternalId on targets, non-unique.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_ExternalId_CreatedAt",
                schema: "dbo",
                table: "ActivityTargets",
                columns: new[] { "ExternalId", "CreatedAt" });

            // Nullable ExternalIdText on targets.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_ExternalIdText_CreatedAt",
                schema: "dbo",
                table: "ActivityTargets",
                columns: new[] { "ExternalIdText", "CreatedAt" });

            // ExternalType smallint on targets.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_ExternalType_CreatedAt",
                schema: "dbo",
                table: "ActivityTargets",
                columns: new[] { "ExternalType", "CreatedAt" });

            // Nullable Name on targets.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_Name_CreatedAt",
                schema: "dbo",
                table: "ActivityTargets",
                columns: new[] { "Name", "CreatedAt" });

            // Reserved-word Order column on targets.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_Order_CreatedAt",
                schema: "dbo",
                table: "ActivityTargets",
                columns: new[] { "Order", "CreatedAt" });

            // ProgressState per target.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_ProgressState_CreatedAt",
                schema: "dbo",
                table: "ActivityTargets",
                columns: new[] { "ProgressState", "CreatedAt" });

            // ResultState per target.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_ResultState_CreatedAt",
                schema: "dbo",
                table: "ActivityTargets",
                columns: new[] { "ResultState", "CreatedAt" });

            // ResultStateDescription per target.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_ResultStateDescription_CreatedAt",
                schema: "dbo",
                table: "ActivityTargets",
                columns: new[] { "ResultStateDescription", "CreatedAt" });

            // StartTime is nullable on targets, unlike on actions and executions, so targets not
            // yet started are stored under the NULL key of this index.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_StartTime_CreatedAt",
                schema: "dbo",
                 table: "ActivityTargets",
                columns: new[] { "StartTime", "CreatedAt" });

            // Type per target. This is the last operation, so the migration ends once this index
            // is built.
            migrationBuilder.CreateIndex(
                name: "IX_ActivityTargets_Type_CreatedAt",
                schema: "dbo",
                 table: "ActivityTargets",
                 columns: new[] { "Type", "CreatedAt" });
        }
    }
}
