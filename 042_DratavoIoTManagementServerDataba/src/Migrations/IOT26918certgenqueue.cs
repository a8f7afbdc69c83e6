/*
 * EF Core migration that adds certificate-generation entries to JSON settings stored in the
 * ApplicationConfigs table. It appends two resource descriptions to the resourceMonitor row and
 * one queue definition to the actionScheduler row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250902173358_IOT-26918-cert-gen-queue")]
    public partial class IOT26918certgenqueue : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each 'append' adds one element to the end of the named JSON array. JSON_QUERY makes
            // the literal go in as a JSON object rather than an escaped string. If no row has the
            // given Key, that UPDATE changes nothing.
            migrationBuilder.Sql(
                @"UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{""typeId"":""CertificateGenerationWorkers"",""threshold"":1}'))
WHERE [Key] = 'resourceMonitor';

UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{""typeId"":""CertificateGenerations"",""threshold"":100}'))
WHERE [Key] = 'resourceMonitor';

UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.queues', JSON_QUERY('{""queueId"":""CertificateGenerationQueue"", ""detachMinUnitsAmount"":50, ""maxUnitsAmountToProcess"":100}'))
WHERE [Key] = 'actionScheduler'");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
