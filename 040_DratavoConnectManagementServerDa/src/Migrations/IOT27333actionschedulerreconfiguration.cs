/*
 * Applies an EF Core migration for ApplicationDbContext whose Up rewrites three stored JSON
 * settings rows: actionScheduler, activityTracking and resourceMonitor. The migration id attribute
 * places it in the applied-migrations order. Down is empty, so reverting this migration leaves the
 * new values in place.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250908180740_IOT-27333-action-scheduler-reconfiguration")]
    public partial class IOT27333actionschedulerreconfiguration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The three UPDATE statements run as one batch, and suppressTransaction: false keeps
            // them inside the migration transaction, so a failure in any statement rolls back all
            // three. Each SET replaces the whole Value string rather than merging into it, so any
            // setting missing from these literals is dropped. Rows are matched by key only: if a
            // key has no row, nothing is inserted and that setting stays absent. Queue entries
            // carry only the optional fields they set; for example, DbOperations has just a
            // queueId.
            migrationBuilder.Sql("UPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = '{\"queueTimeoutMin\":1440,\"workersCountMultiplierPerCore\":2,\"queues\":[{\"queueId\":\"CommonActionsQueue\",\"detachMinUnitsAmount\":1250},{\"queueId\":\"FsRelatedActionsQueue\",\"detachMinUnitsAmount\":50},{\"queueId\":\"LimitedConnectivityDevicesActionsQueue\",\"detachMinUnitsAmount\":1250},{\"queueId\":\"DbOperations\"},{\"queueId\":\"SmsMessagesQueue\", \"AggregationDelayMs\":2000, \"AggregationBucketLimit\":2500},{\"queueId\":\"SlackMessagesQueue\", \"AggregationDelayMs\":2000, \"AggregationBucketLimit\":2500},{\"queueId\":\"EmailsQueue\", \"AggregationDelayMs\":2000, \"AggregationBucketLimit\":2500},{\"queueId\":\"WorkflowActionsQueue\", \"detachMinUnitsAmount\":1250, \"maxUnitsAmountToProcess\":1250, \"maxQueueLength\":10000000},{\"queueId\":\"CertificateGenerationQueue\", \"detachMinUnitsAmount\":50, \"maxUnitsAmountToProcess\":100}]}'\r\nWHERE [key] = 'actionScheduler'\r\n\r\nUPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = '{\"deactivated\":false,\"syncQueueSize\":500000,\"pageSize\":1250,\"startupResetPageSize\":5000,\"startupResetWatchdogCyclesCount\":1000}'\r\nWHERE  [key] = 'activityTracking'\r\n\r\nUPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = '{\"resourceDescriptions\":[{\"typeId\":\"GeneralWorkload\",\"threshold\":2500},{\"typeId\":\"FsRelatedActiveTransactions\",\"threshold\":100},{\"typeId\":\"LimitedConnectivityDevicesActiveTransactions\",\"threshold\":10000000},{\"typeId\":\"DbRelatedOperations\",\"threshold\":2500},{\"typeId\":\"DbRelatedWorkers\",\"threshold\":3,\"softMaintenancePenalty\":1},{\"typeId\":\"ActionSchedulerQueueLength\",\"threshold\":5000},{\"typeId\":\"SlackWorkers\",\"threshold\":1},{\"typeId\":\"SentSlackMessageOperations\",\"threshold\":100},{\"typeId\":\"EmailWorkers\",\"threshold\":1},{\"typeId\":\"SentEmailOperations\",\"threshold\":100},{\"typeId\":\"SmsWorkers\",\"threshold\":1},{\"typeId\":\"SentSmsMessageOperations\",\"threshold\":100},{\"typeId\":\"WorkflowsWorkers\",\"threshold\":5},{\"typeId\":\"CertificateGenerationWorkers\",\"threshold\":1},{\"typeId\":\"CertificateGenerations\",\"threshold\":100}]}'\r\nWHERE  [key] = 'resourceMonitor'", suppressTransaction: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
