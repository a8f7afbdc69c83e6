/*
 * Adds a workflow-worker entry with a threshold of 10 to the resource monitor's JSON settings, and
 * a workflow action queue entry with its unit and length limits to the action scheduler's
 * settings, by editing stored configuration rows in place.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

/// <inheritdoc />
[DbContext(typeof(ApplicationDbContext))]
[Migration("20250731204525_IOT-23147-workflowqueue")]
public partial class IOT23147workflowqueue : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The 'append' mode adds each object to the end of its array, and JSON_QUERY makes it go
        // in as a JSON object rather than an escaped string; a row whose Key doesn't match is left
        // unchanged.
        migrationBuilder.Sql(
@"UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{""typeId"":""WorkflowsWorkers"",""threshold"":10}'))
WHERE [Key] = 'resourceMonitor';

UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.queues', JSON_QUERY('{""queueId"":""WorkflowActionsQueue"", ""detachMinUnitsAmount"":2500, ""maxUnitsAmountToProcess"":2500, ""maxQueueLength"":10000000}'))
WHERE [Key] = 'actionScheduler'");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
