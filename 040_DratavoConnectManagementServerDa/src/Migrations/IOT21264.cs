/*
 * Rewrites stored JSON in SQL Server tables as an Entity Framework Core migration. Up copies the
 * expiration period into the removal delay on the named Settings row, then deletes the old
 * properties (JSON_MODIFY with NULL removes a key), then renames an expired flag to isRemoved in
 * Rules JSON. The copy must run before the removal, or the value is already gone.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT21264 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            const string settingsTable = "Settings";
            const string columnName = "Name";
            const string columnJson = "Json";
            const string fileStoreFileExpirationConfig = "FileStoreFileRemovalConfig";

            // copy the expiration period into the removal delay
            migrationBuilder.Sql(@$"
                UPDATE {settingsTable}
                SET {columnJson} = JSON_MODIFY(
                    {columnJson},
                    '$.fileRemovalDelayDays',
                    CAST(JSON_VALUE({columnJson}, '$.fileExpirationPeriodDays') AS int)
                )
                WHERE {columnName} = '{fileStoreFileExpirationConfig}' AND JSON_VALUE({columnJson}, '$.fileExpirationPeriodDays') IS NOT NULL
            ");

            // remove the obsolete properties from the json
            migrationBuilder.Sql(@$"
                UPDATE {settingsTable}
                SET {columnJson} = JSON_MODIFY(
                    JSON_MODIFY({columnJson}, '$.fileExpirationPeriodDays', NULL),
                    '$.fileStoreFileAutoRemovalMode', NULL
                )
                WHERE {columnName} = '{fileStoreFileExpirationConfig}'
            ");

            migrationBuilder.Sql(@"
                UPDATE [Rules]
                SET [RuleJson] = REPLACE(
                    [RuleJson],
                    ',\u0022expired\u0022:false,\u0022userVisible',
                    ',\u0022isRemoved\u0022:false,\u0022userVisible'
                )
                WHERE [RuleJson] LIKE '%""File"":{""id"":""%'

		        UPDATE [Rules]
                SET [RuleJson] = REPLACE(
                    [RuleJson],
                    ',\u0022expired\u0022:true,\u0022userVisible',
                    ',\u0022isRemoved\u0022:true,\u0022userVisible'
                )
                WHERE [RuleJson] LIKE '%""File"":{""id"":""%'
            ");
        }

        /// <summary>
        /// Down is empty, so rolling back leaves the JSON as rewritten.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
