/*
 * Overwrites the stored resource monitor configuration row with a fixed JSON list of per-resource
 * thresholds, as an Entity Framework Core migration. Up runs a single SQL UPDATE; Down is empty,
 * so reverting this migration leaves the new value in place.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250916200342_IOT-27597-as-config-fix")]
    public partial class IOT27597asconfigfix : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The whole Value string is replaced, not merged, so earlier edits to that row are
            // overwritten; when no row has key resourceMonitor, nothing changes and no row is
            // inserted. With suppressTransaction false, the statement runs inside the migration's
            // transaction.
            migrationBuilder.Sql("UPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = '{\"resourceDescriptions\":[{\"typeId\":\"GeneralWorkload\",\"threshold\":2500},{\"typeId\":\"FsRelatedActiveTransactions\",\"threshold\":100},{\"typeId\":\"LimitedConnectivityDevicesActiveTransactions\",\"threshold\":10000000},{\"typeId\":\"DbRelatedOperations\",\"threshold\":2500},{\"typeId\":\"DbRelatedWorkers\",\"threshold\":3,\"softMaintenancePenalty\":1},{\"typeId\":\"ActionSchedulerQueueLength\",\"threshold\":50000},{\"typeId\":\"SlackWorkers\",\"threshold\":1},{\"typeId\":\"SentSlackMessageOperations\",\"threshold\":100},{\"typeId\":\"EmailWorkers\",\"threshold\":1},{\"typeId\":\"SentEmailOperations\",\"threshold\":100},{\"typeId\":\"SmsWorkers\",\"threshold\":1},{\"typeId\":\"SentSmsMessageOperations\",\"threshold\":100},{\"typeId\":\"WorkflowsWorkers\",\"threshold\":5},{\"typeId\":\"CertificateGenerationWorkers\",\"threshold\":1},{\"typeId\":\"CertificateGenerations\",\"threshold\":100}]}'\r\nWHERE  [key] = 'resourceMonitor'", suppressTransaction: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }
    }
}
