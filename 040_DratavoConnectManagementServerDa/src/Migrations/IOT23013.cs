/*
 * Drops a fixed set of secondary indexes from five Activity tables in SQL Server, as one step in
 * the application's Entity Framework Core migration chain. The DbContext and Migration attributes
 * bind the class to ApplicationDbContext and give it the identifier EF Core records in its history
 * table. That identifier also sets where the step falls in the order of migrations. Up sends a
 * single raw SQL batch through MigrationBuilder.Sql rather than using EF's index operations. Down
 * contains no statements, so reverting this migration issues nothing and leaves the indexes as Up
 * left them.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

/// <inheritdoc />
[DbContext(typeof(ApplicationDbContext))]
[Migration("20241224003729_IOT-23013")]
public partial class IOT23013 : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The batch removes 35 indexes: 9 on ActivityActions, 8 on ActivityArtefacts, 11 on
        // ActivityExecutions, 3 on ActivityInitiators and 4 on ActivityTargets. Every dropped name
        // ends in CreatedAt_Partition, and the columns in each name come before CreatedAt. The
        // DROP INDEX name ON table form is SQL Server syntax, and no statement uses IF EXISTS.
        // Each index must therefore exist under exactly this name and table when the migration
        // runs, or SQL Server raises an error and the migration fails at that statement. The
        // statements do not depend on each other, so their order within the batch does not change
        // the result.
        migrationBuilder.Sql("""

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
                 """);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
