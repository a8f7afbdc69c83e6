/*
 * Rewrites two stored JSON settings in the ApplicationConfigs table as an Entity Framework Core
 * migration. One setting lists queues with per-queue limits for the action scheduler, and the
 * other lists resource types with thresholds for the resource monitor. Only the forward step
 * changes data, and rolling back leaves the rows as they are.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250925183552_IOT-27771-new-recources-config")]
    public partial class IOT27771newrecourcesconfig : Migration
    {
        /// <summary>
        /// Each UPDATE replaces the whole Value string, so any earlier settings in these rows are
        /// dropped rather than merged. A key with no matching row changes nothing, because no row
        /// is inserted.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Passing suppressTransaction false keeps both statements inside the migration's
            // transaction, so a failure in either statement rolls back both.
            migrationBuilder.Sql(@"UPDATE[dbo].[ApplicationConfigs]
SET[Value] = '{""queueTimeoutMin"":1440,""queues"":[{""queueId"":""CommonActionsQueue"",""detachMinUnitsAmount"":1250},{""queueId"":""FsRelatedActionsQueue"",""detachMinUnitsAmount"":50},{""queueId"":""LimitedConnectivityDevicesActionsQueue"",""detachMinUnitsAmount"":1250},{""queueId"":""DbOperations""},{""queueId"":""SmsMessagesQueue"", ""AggregationDelayMs"":2000, ""AggregationBucketLimit"":2500},{""queueId"":""SlackMessagesQueue"", ""AggregationDelayMs"":2000, ""AggregationBucketLimit"":2500},{""queueId"":""EmailsQueue"", ""AggregationDelayMs"":2000, ""AggregationBucketLimit"":2500},{""queueId"":""WorkflowActionsQueue"", ""detachMinUnitsAmount"":1250, ""maxUnitsAmountToProcess"":1250, ""maxQueueLength"":10000000},{""queueId"":""CertificateGenerationQueue"", ""detachMinUnitsAmount"":50, ""maxUnitsAmountToProcess"":100}]}'
WHERE[key] = 'actionScheduler'

UPDATE [dbo].[ApplicationConfigs]
SET [Value] = '{""resourceConfiguration"":[{""typeId"":""GeneralWorkload"",""threshold"":2500},{""typeId"":""GeneralWorkloadWorkers"",""Threshold"":0,""thresholdCpuMultiplier"":2},{""typeId"":""FsRelatedActiveTransactions"",""threshold"":100},{""typeId"":""FsRelatedActiveTransactionsWorkers"",""threshold"":0,""thresholdCpuMultiplier"":1},{""typeId"":""LimitedConnectivityDevicesActiveTransactions"",""threshold"":10000000},{""typeId"":""LimitedConnectivityDevicesWorkers"",""threshold"":0,""thresholdCpuMultiplier"":1},{""typeId"":""DbRelatedOperations"",""threshold"":2500},{""typeId"":""DbRelatedWorkers"",""threshold"":3,""softMaintenancePenalty"":1},{""typeId"":""ActionSchedulerQueueLength"",""threshold"":50000},{""typeId"":""SlackWorkers"",""threshold"":1},{""typeId"":""SentSlackMessageOperations"",""threshold"":100},{""typeId"":""EmailWorkers"",""threshold"":1},{""typeId"":""SentEmailOperations"",""threshold"":100},{""typeId"":""SmsWorkers"",""threshold"":1},{""typeId"":""SentSmsMessageOperations"",""threshold"":100},{""typeId"":""WorkflowsWorkers"",""Threshold"":1,""thresholdCpuMultiplier"":2},{""typeId"":""CertificateGenerationWorkers"",""threshold"":1},{""typeId"":""CertificateGenerations"",""threshold"":100}]}'
WHERE  [key] = 'resourceMonitor'", suppressTransaction: false);
        }

        /// <summary>
        /// Left empty, so reverting this migration keeps the new JSON values instead of restoring
        /// the earlier ones.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
