/*
 * Seeds the ApplicationConfigs table with key/value rows when EF Core applies this migration.
 * Simple settings go in as text, and structured settings go in as JSON text. The DbContext and
 * Migration attributes bind the migration to ApplicationDbContext and give it the identifier EF
 * Core uses to order it among migrations. Up runs two raw SQL inserts one after the other.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

using Dratavo.IoT.ManagementServer.Database;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250217143748_IOT-22134")]
    public partial class IOT22134 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // One multi-row INSERT adds every scalar setting. Each value, numbers included, is a
            // quoted SQL string literal, so code that reads these rows must parse them. The \r\n
            // sequences only lay out the SQL text.
            migrationBuilder.Sql("INSERT INTO [ApplicationConfigs]\r\n    ([Key] ,[Value])\r\nVALUES\r\n    ('loggingServiceAddress', 'https://localhost:1234'),\r\n    ('minThreadPoolMultiplier', '5'),\r\n    ('maxTransactionTimeoutInMs', '300000'),\r\n    ('maxMetatransactionTimeoutInMs', '1800000'),\r\n    ('sqlCommandTimeoutInSec', '60'),\r\n    ('regexMatchTimeoutInMs', '1000'),\r\n    ('maxHistoricalDataDBInsertQueueSize', '20000')");
            // Each Value here is a JSON document. C# escapes its double quotes, and SQL single
            // quotes delimit it. An unescaped apostrophe added inside the JSON would end the
            // literal early, so it must be doubled. For example, actionScheduler holds general
            // limits plus a perResource array that sets thresholds for each resourceId.
            migrationBuilder.Sql("INSERT INTO [ApplicationConfigs]\r\n    ([Key] ,[Value])\r\nVALUES\r\n    ('actionScheduler', '{\"deactivated\":false,\"queueTimeoutMin\":1440,\"workersCountMultiplierPerCore\":2,\"capacityThresholdValue\":5000,\"perResource\":[{\"resourceId\":\"FileStoreService\",\"capacityThresholdValue\":100,\"detachMinAmountValue\":50},{\"resourceId\":\"LimitedConnectivity\",\"capacityThresholdValue\":1000000,\"detachMinAmountValue\":1000000,\"ignoreGeneralCapacity\":true}]}'),\r\n    ('resourceMonitor', '{\"resourceDescriptions\":[{\"typeId\":\"GeneralWorkload\",\"threshold\":5000},{\"typeId\":\"FsRelatedActiveTransactions\",\"threshold\":100},{\"typeId\":\"LimitedConnectivityDevicesActiveTransactions\",\"threshold\":1000000},{\"typeId\":\"DbRelatedOperations\",\"threshold\":5000},{\"typeId\":\"DbRelatedWorkers\",\"threshold\":3,\"softMaintenancePenalty\":1}]}'),\r\n    ('activityTracking', '{\"deactivated\":false,\"syncQueueSize\":500000,\"pageSize\":2500,\"startupResetPageSize\":10000,\"startupResetWatchdogCyclesCount\":1000}'),\r\n    ('telemetrySettings', '{\"telemetryEnabled\":true,\"sendTelemetryToOtelCollector\":false,\"otelCollectorAddress\":\"https://localhost:4318\",\"otelExportProtocol\":\"HttpProtobuf\",\"metricExportIntervalInSeconds\":300,\"writeTelemetryToLogs\":false,\"logIntervalInSeconds\":600,\"logLevel\":\"debug\",\"componentName\":\"DRATAVO CONNECT Management Service\"}'),\r\n    ('workflowSettings', '{\"maxWorkflowTimeInMinutes\":1440}')");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
