/*
 * Seeds the ApplicationConfigs table with default settings as key/value rows, using two raw SQL
 * INSERT statements run in order by Up. The first inserts plain scalar values and the second
 * inserts JSON documents. Down is empty, so rolling back this migration leaves the inserted rows
 * in place.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250217143748_IOT-22134")]
    public partial class IOT22134 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every value is written as a string literal, with the unit carried in the key name:
            // for example, 300000 ms is 5 minutes and 1800000 ms is 30 minutes.
            migrationBuilder.Sql(@"INSERT INTO [ApplicationConfigs]
    ([Key] ,[Value])
VALUES
    ('loggingServiceAddress', 'https://localhost:1234'),
    ('minThreadPoolMultiplier', '5'),
    ('maxTransactionTimeoutInMs', '300000'),
    ('maxMetatransactionTimeoutInMs', '1800000'),
    ('sqlCommandTimeoutInSec', '60'),
    ('regexMatchTimeoutInMs', '1000'),
    ('maxHistoricalDataDBInsertQueueSize', '20000')");

            // In a C# verbatim string, "" becomes ", so each stored value is valid JSON. Several
            // numbers match across entries: actionScheduler's 5000, 100 and 1000000 capacities
            // equal the resourceMonitor thresholds, and queueTimeoutMin and
            // maxWorkflowTimeInMinutes are both 1440, which is 24 hours.
            migrationBuilder.Sql(@"INSERT INTO [ApplicationConfigs]
    ([Key] ,[Value])
VALUES
    ('actionScheduler', '{""deactivated"":false,""queueTimeoutMin"":1440,""workersCountMultiplierPerCore"":2,""capacityThresholdValue"":5000,""perResource"":[{""resourceId"":""FileStoreService"",""capacityThresholdValue"":100,""detachMinAmountValue"":50},{""resourceId"":""LimitedConnectivity"",""capacityThresholdValue"":1000000,""detachMinAmountValue"":1000000,""ignoreGeneralCapacity"":true}]}'),
    ('resourceMonitor', '{""resourceDescriptions"":[{""typeId"":""GeneralWorkload"",""threshold"":5000},{""typeId"":""FsRelatedActiveTransactions"",""threshold"":100},{""typeId"":""LimitedConnectivityDevicesActiveTransactions"",""threshold"":1000000},{""typeId"":""DbRelatedOperations"",""threshold"":5000},{""typeId"":""DbRelatedWorkers"",""threshold"":3,""softMaintenancePenalty"":1}]}'),
    ('activityTracking', '{""deactivated"":false,""syncQueueSize"":500000,""pageSize"":2500,""startupResetPageSize"":10000,""startupResetWatchdogCyclesCount"":1000}'),
    ('telemetrySettings', '{""telemetryEnabled"":true,""sendTelemetryToOtelCollector"":false,""otelCollectorAddress"":""https://localhost:4318"",""otelExportProtocol"":""HttpProtobuf"",""metricExportIntervalInSeconds"":300,""writeTelemetryToLogs"":false,""logIntervalInSeconds"":600,""logLevel"":""debug"",""componentName"":""DRATAVO CONNECT Management Service""}'),
    ('workflowSettings', '{""maxWorkflowTimeInMinutes"":1440}')");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
