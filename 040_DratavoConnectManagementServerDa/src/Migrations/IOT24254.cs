/*
 * An Entity Framework Core migration whose Up overwrites the stored JSON value of the
 * 'actionScheduler' row in ApplicationConfigs with one fixed scheduler configuration; Down is
 * empty, so rolling back leaves the new value in place.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable
namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250416162433_IOT-24254")]
    public partial class IOT24254 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The full JSON replaces the old value rather than merging into it. If no row has this
            // Key, nothing changes and no row is inserted. Doubled quotes become plain double
            // quotes in the verbatim string. suppressTransaction false keeps the statement inside
            // the migration's transaction.
            migrationBuilder.Sql(@"UPDATE [ApplicationConfigs]
SET [Value] = '{""deactivated"":false,""queueTimeoutMin"":1440,""workersCountMultiplierPerCore"":2,""capacityThresholdValue"":5000,""CertificateGenerationsWorkers"":1,""perResource"":[{""resourceId"":""FileStoreService"",""capacityThresholdValue"":100,""detachMinAmountValue"":50},{""resourceId"":""LimitedConnectivity"",""capacityThresholdValue"":1000000,""detachMinAmountValue"":1000000,""ignoreGeneralCapacity"":true},{""resourceId"":""CertificateGeneration"",""capacityThresholdValue"":500,""detachMinAmountValue"":250,""ignoreGeneralCapacity"":true,""CertificateGenerations"":true}]}' 
WHERE [Key] = 'actionScheduler'", suppressTransaction: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
