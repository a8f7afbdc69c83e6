/*
 * Adds certificate-generation entries to JSON settings stored in the ApplicationConfigs table when
 * the migration is applied: two monitored resource types with thresholds under the resourceMonitor
 * key, and one queue definition under the actionScheduler key.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250902173358_IOT-26918-cert-gen-queue")]
    public partial class IOT26918certgenqueue : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // JSON_QUERY marks each literal as JSON, so JSON_MODIFY appends an object rather than
            // an escaped string. The 'append' mode adds to the existing arrays. If no row has the
            // matching Key, that statement changes nothing.
            migrationBuilder.Sql("UPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{\"typeId\":\"CertificateGenerationWorkers\",\"threshold\":1}'))\r\nWHERE [Key] = 'resourceMonitor';\r\n\r\nUPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{\"typeId\":\"CertificateGenerations\",\"threshold\":100}'))\r\nWHERE [Key] = 'resourceMonitor';\r\n\r\nUPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = JSON_MODIFY([Value],'append $.queues', JSON_QUERY('{\"queueId\":\"CertificateGenerationQueue\", \"detachMinUnitsAmount\":50, \"maxUnitsAmountToProcess\":100}'))\r\nWHERE [Key] = 'actionScheduler'");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
