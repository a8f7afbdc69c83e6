/*
 * Appends a workflow resource description and a workflow action queue to the JSON stored in two
 * ApplicationConfigs rows, using raw SQL in Up.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

/// <inheritdoc />
[DbContext(typeof(ApplicationDbContext))]
[Migration("20250731204525_IOT-23147-workflowqueue")]
public partial class IOT23147workflowqueue : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // JSON_QUERY makes each literal be inserted as a JSON object rather than an escaped
        // string; 'append' adds it at the end of the array, and a missing Key row leaves the table
        // unchanged.
        migrationBuilder.Sql(
            "UPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{\"typeId\":\"WorkflowsWorkers\",\"threshold\":10}'))\r\nWHERE [Key] = 'resourceMonitor';\r\n\r\nUPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = JSON_MODIFY([Value],'append $.queues', JSON_QUERY('{\"queueId\":\"WorkflowActionsQueue\", \"detachMinUnitsAmount\":2500, \"maxUnitsAmountToProcess\":2500, \"maxQueueLength\":10000000}'))\r\nWHERE [Key] = 'actionScheduler'");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
