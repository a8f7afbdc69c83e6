/*
 * An Entity Framework Core migration that, when applied, drops 35 indexes named
 * "…_CreatedAt_Partition" from five activity tables. These are 9 on ActivityActions, 8 on
 * ActivityArtefacts, 11 on ActivityExecutions, 3 on ActivityInitiators and 4 on ActivityTargets.
 * It issues raw T-SQL instead of builder calls like DropIndex. The DbContext attribute binds it to
 * ApplicationDbContext, and the Migration attribute's id orders it among that context's
 * migrations. That id is also the key written to the migrations history table once Up completes.
 * Down does nothing, so reverting this migration leaves the tables without these indexes.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ApplicationDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20241224003729_IOT-23013")]
    public partial class IOT23013 : Migration
    {
        /// <summary>
        /// Runs when the database is updated to or past this migration id. All of its work is a
        /// single Sql operation against the dbo schema.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The statements use plain DROP INDEX without IF EXISTS, so each named index must
            // exist in the database when this runs. If any name is missing, SQL Server reports an
            // error for that statement. Passing suppressTransaction as false keeps the batch
            // inside the migration's transaction, so an exception from it rolls back and leaves
            // the migration unrecorded.
            migrationBuilder.Sql(
                @"
                -- ActivityActions
                DROP INDEX IX_ActivityActions_ActivityId_CreatedAt_Partition ON [dbo].[ActivityActions]
                DROP INDEX IX_ActivityActions_EndTime_CreatedAt_Partition ON [dbo].[ActivityActions]
                DROP INDEX IX_ActivityActions_ExternalType_CreatedAt_Partition ON [dbo].[ActivityActions]
                DROP INDEX IX_ActivityActions_Name_CreatedAt_Partition ON [dbo].[ActivityActions]
                DROP INDEX IX_ActivityActions_ProgressState_CreatedAt_Partition ON [dbo].[ActivityActions]
                DROP INDEX IX_ActivityActions_ResultState_CreatedAt_Partition ON [dbo].[ActivityActions]
                DROP INDEX IX_ActivityActions_ResultStateDescription_CreatedAt_Partition ON [dbo].[ActivityActions]
                DROP INDEX IX_ActivityActions_StartTime_CreatedAt_Partition ON [dbo].[ActivityActions]
                DROP INDEX IX_ActivityActions_Type_CreatedAt_Partition ON [dbo].[ActivityActions]

                -- ActivityArtefacts
                DROP INDEX IX_ActivityArtefacts_ActivityId_ActivityActionId_CreatedAt_Partition ON [dbo].[ActivityArtefacts]
                DROP INDEX IX_ActivityArtefacts_ActivityId_ActivityExecutionId_CreatedAt_Partition ON [dbo].[ActivityArtefacts]
                DROP INDEX IX_ActivityArtefacts_ActivityId_ActivityTargetId_CreatedAt_Partition ON [dbo].[ActivityArtefacts]
                DROP INDEX IX_ActivityArtefacts_ActivityId_CreatedAt_Partition ON [dbo].[ActivityArtefacts]
                DROP INDEX IX_ActivityArtefacts_ExternalType_CreatedAt_Partition ON [dbo].[ActivityArtefacts]
                DROP INDEX IX_ActivityArtefacts_Name_CreatedAt_Partition ON [dbo].[ActivityArtefacts]
                DROP INDEX IX_ActivityArtefacts_Time_CreatedAt_Partition ON [dbo].[ActivityArtefacts]
                DROP INDEX IX_ActivityArtefacts_Type_CreatedAt_Partition ON [dbo].[ActivityArtefacts]

                -- ActivityExecutions
                DROP INDEX IX_ActivityExecutions_ActivityId_ActivityActionId_CreatedAt_Partition ON [dbo].[ActivityExecutions]
                DROP INDEX IX_ActivityExecutions_ActivityId_ActivityTargetId_CreatedAt_Partition ON [dbo].[ActivityExecutions]
                DROP INDEX IX_ActivityExecutions_ActivityId_CreatedAt_Partition ON [dbo].[ActivityExecutions]
                DROP INDEX IX_ActivityExecutions_EndTime_CreatedAt_Partition ON [dbo].[ActivityExecutions]
                DROP INDEX IX_ActivityExecutions_ExternalType_CreatedAt_Partition ON [dbo].[ActivityExecutions]
                DROP INDEX IX_ActivityExecutions_Name_CreatedAt_Partition ON [dbo].[ActivityExecutions]
                DROP INDEX IX_ActivityExecutions_ProgressState_CreatedAt_Partition ON [dbo].[ActivityExecutions]
                DROP INDEX IX_ActivityExecutions_ResultState_CreatedAt_Partition ON [dbo].[ActivityExecutions]
                DROP INDEX IX_ActivityExecutions_ResultStateDescription_CreatedAt_Partition ON [dbo].[ActivityExecutions]
                DROP INDEX IX_ActivityExecutions_StartTime_CreatedAt_Partition ON [dbo].[ActivityExecutions]
                DROP INDEX IX_ActivityExecutions_Type_CreatedAt_Partition ON [dbo].[ActivityExecutions]

                -- ActivityInitiators
                DROP INDEX IX_ActivityInitiators_ExternalType_CreatedAt_Partition ON [dbo].[ActivityInitiators]
                DROP INDEX IX_ActivityInitiators_Name_CreatedAt_Partition ON [dbo].[ActivityInitiators]
                DROP INDEX IX_ActivityInitiators_Type_CreatedAt_Partition ON [dbo].[ActivityInitiators]

                -- ActivityTargets
                DROP INDEX IX_ActivityTargets_ActivityId_CreatedAt_Partition ON [dbo].[ActivityTargets]
                DROP INDEX IX_ActivityTargets_ExternalType_CreatedAt_Partition ON [dbo].[ActivityTargets]
                DROP INDEX IX_ActivityTargets_Name_CreatedAt_Partition ON [dbo].[ActivityTargets]
                DROP INDEX IX_ActivityTargets_Type_CreatedAt_Partition ON [dbo].[ActivityTargets]
                ",
                suppressTransaction: false);
        }

        /// <summary>
        /// Left empty, so rolling back past this migration only removes its history entry. None of
        /// the 35 dropped indexes is recreated, and the schema stays as Up left it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
