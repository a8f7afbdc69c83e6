/*
 * EF Core migration that appends Google Cloud Pub/Sub entries to JSON stored in
 * ApplicationConfigs: two resource monitor entries to the resourceMonitor row and one queue to the
 * actionScheduler row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations {
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260311155015_IOT-30169-google-cloud-queue")]
    public partial class IOT30169googlecloudqueue : Migration {
        /// <summary>
        /// JSON_QUERY makes JSON_MODIFY insert each literal as an object rather than an escaped
        /// string, and the append mode adds it to the end of the named array.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder) => migrationBuilder
                .Sql(@"UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.resourceConfiguration', JSON_QUERY('{""typeId"":""GoogleCloudPubSubWorkers"",""threshold"":0,""thresholdCpuMultiplier"":2}'))
WHERE [Key] = 'resourceMonitor';

UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.resourceConfiguration', JSON_QUERY('{""typeId"":""GoogleCloudPubSubWorkload"",""threshold"":2500}'))
WHERE [Key] = 'resourceMonitor';

UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.queues', JSON_QUERY('{""queueId"":""GoogleCloudPubSubActionsQueue"", ""detachMinUnitsAmount"":1250}'))
WHERE [Key] = 'actionScheduler'");

        /// <summary>
        /// Down is empty, so rolling back leaves the appended entries in place.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder) {
        }
    }
}
