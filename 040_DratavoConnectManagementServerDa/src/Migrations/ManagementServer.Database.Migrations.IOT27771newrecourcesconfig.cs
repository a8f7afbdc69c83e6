/*
 * Replaces the stored JSON settings for the action scheduler queues and the resource monitor
 * thresholds when the migration is applied. Up overwrites two rows of the ApplicationConfigs
 * table, each chosen by its key. Down is empty, so rolling back leaves both rows as Up wrote them.
 */
namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;


    public partial class IOT27771newrecourcesconfig : Migration
    {
        /// <summary>
        /// Runs when the migration is applied and issues a single SQL batch through the builder.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each UPDATE replaces the whole Value string rather than merging into it, so any
            // setting not written here is dropped. If a row with the key does not exist, that
            // UPDATE changes zero rows and inserts nothing. Passing false keeps the batch inside
            // the migration's transaction.
            migrationBuilder.Sql("UPDATE[dbo].[ApplicationConfigs]\r\nSET[Value] = '{\"queueTimeoutMin\":1440,\"queues\":[{\"queueId\":\"CommonActionsQueue\",\"detachMinUnitsAmount\":1250},{\"queueId\":\"FsRelatedActionsQueue\",\"detachMinUnitsAmount\":50},{\"queueId\":\"LimitedConnectivityDevicesActionsQueue\",\"detachMinUnitsAmount\":1250},{\"queueId\":\"DbOperations\"},{\"queueId\":\"SmsMessagesQueue\", \"AggregationDelayMs\":2000, \"AggregationBucketLimit\":2500},{\"queueId\":\"SlackMessagesQueue\", \"AggregationDelayMs\":2000, \"AggregationBucketLimit\":2500},{\"queueId\":\"EmailsQueue\", \"AggregationDelayMs\":2000, \"AggregationBucketLimit\":2500},{\"queueId\":\"WorkflowActionsQueue\", \"detachMinUnitsAmount\":1250, \"maxUnitsAmountToProcess\":1250, \"maxQueueLength\":10000000},{\"queueId\":\"CertificateGenerationQueue\", \"detachMinUnitsAmount\":50, \"maxUnitsAmountToProcess\":100}]}'\r\nWHERE[key] = 'actionScheduler'\r\n\r\nUPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = '{\"resourceConfiguration\":[{\"typeId\":\"GeneralWorkload\",\"threshold\":2500},{\"typeId\":\"GeneralWorkloadWorkers\",\"Threshold\":0,\"thresholdCpuMultiplier\":2},{\"typeId\":\"FsRelatedActiveTransactions\",\"threshold\":100},{\"typeId\":\"FsRelatedActiveTransactionsWorkers\",\"threshold\":0,\"thresholdCpuMultiplier\":1},{\"typeId\":\"LimitedConnectivityDevicesActiveTransactions\",\"threshold\":10000000},{\"typeId\":\"LimitedConnectivityDevicesWorkers\",\"threshold\":0,\"thresholdCpuMultiplier\":1},{\"typeId\":\"DbRelatedOperations\",\"threshold\":2500},{\"typeId\":\"DbRelatedWorkers\",\"threshold\":3,\"softMaintenancePenalty\":1},{\"typeId\":\"ActionSchedulerQueueLength\",\"threshold\":50000},{\"typeId\":\"SlackWorkers\",\"threshold\":1},{\"typeId\":\"SentSlackMessageOperations\",\"threshold\":100},{\"typeId\":\"EmailWorkers\",\"threshold\":1},{\"typeId\":\"SentEmailOperations\",\"threshold\":100},{\"typeId\":\"SmsWorkers\",\"threshold\":1},{\"typeId\":\"SentSmsMessageOperations\",\"threshold\":100},{\"typeId\":\"WorkflowsWorkers\",\"Threshold\":1,\"thresholdCpuMultiplier\":2},{\"typeId\":\"CertificateGenerationWorkers\",\"threshold\":1},{\"typeId\":\"CertificateGenerations\",\"threshold\":100}]}'\r\nWHERE  [key] = 'resourceMonitor'", false);
        }

        /// <summary>
        /// Has no statements, so migrating down restores none of the earlier config values.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
