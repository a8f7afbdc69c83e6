/*
 * An Entity Framework Core migration whose Up step overwrites the stored resource monitor
 * configuration with one fixed JSON document; Down is empty, so rolling back leaves the new value
 * in place.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250916200342_IOT-27597-as-config-fix")]
    public partial class IOT27597asconfigfix : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The whole Value of each row keyed 'resourceMonitor' is replaced rather than merged,
            // and no row is inserted if none matches. Doubled quotes in the verbatim string reach
            // SQL as plain double quotes. Each entry pairs a typeId with a threshold, and only
            // DbRelatedWorkers also sets softMaintenancePenalty.
            migrationBuilder.Sql(@"UPDATE [dbo].[ApplicationConfigs]
SET [Value] = '{""resourceDescriptions"":[{""typeId"":""GeneralWorkload"",""threshold"":2500},{""typeId"":""FsRelatedActiveTransactions"",""threshold"":100},{""typeId"":""LimitedConnectivityDevicesActiveTransactions"",""threshold"":10000000},{""typeId"":""DbRelatedOperations"",""threshold"":2500},{""typeId"":""DbRelatedWorkers"",""threshold"":3,""softMaintenancePenalty"":1},{""typeId"":""ActionSchedulerQueueLength"",""threshold"":50000},{""typeId"":""SlackWorkers"",""threshold"":1},{""typeId"":""SentSlackMessageOperations"",""threshold"":100},{""typeId"":""EmailWorkers"",""threshold"":1},{""typeId"":""SentEmailOperations"",""threshold"":100},{""typeId"":""SmsWorkers"",""threshold"":1},{""typeId"":""SentSmsMessageOperations"",""threshold"":100},{""typeId"":""WorkflowsWorkers"",""threshold"":5},{""typeId"":""CertificateGenerationWorkers"",""threshold"":1},{""typeId"":""CertificateGenerations"",""threshold"":100}]}'
WHERE  [key] = 'resourceMonitor'");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
