/*
 * Migration that overwrites the JSON settings stored in two ApplicationConfigs rows, one keyed
 * 'actionScheduler' and one 'resourceMonitor'. Up holds two SQL UPDATE statements that each
 * replace the whole Value rather than merging with what was there.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250224195523_IOT-23144-action-scheduler-config")]
    public partial class IOT23144actionschedulerconfig : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Passing false for suppressTransaction keeps this statement inside the migration's
            // transaction, so if the second UPDATE fails, this one is rolled back too.
            migrationBuilder.Sql("UPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = '{\"queueTimeoutMin\":1440,\"workersCountMultiplierPerCore\":2,\"queues\":[{\"queueId\":\"CommonActionsQueue\",\"detachMinUnitsAmount\":2500},{\"queueId\":\"FsRelatedActionsQueue\",\"detachMinUnitsAmount\":50},{\"queueId\":\"LimitedConnectivityDevicesActionsQueue\",\"detachMinUnitsAmount\":2500}]}'\r\nWHERE  [key] = 'actionScheduler'", false);
            // A database with no 'resourceMonitor' row matches nothing, and the statement
            // completes without inserting one.
            migrationBuilder.Sql("UPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = '{\"resourceDescriptions\":[{\"typeId\":\"GeneralWorkload\",\"threshold\":5000},{\"typeId\":\"FsRelatedActiveTransactions\",\"threshold\":100},{\"typeId\":\"LimitedConnectivityDevicesActiveTransactions\",\"threshold\":10000000},{\"typeId\":\"DbRelatedOperations\",\"threshold\":5000},{\"typeId\":\"DbRelatedWorkers\",\"threshold\":3,\"softMaintenancePenalty\":1},{\"typeId\":\"ActionSchedulerQueueLength\",\"threshold\":500000}]}'\r\nWHERE  [key] = 'resourceMonitor'", false);
        }

        /// <summary>
        /// Down is empty, so reverting this migration keeps the new JSON values.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
