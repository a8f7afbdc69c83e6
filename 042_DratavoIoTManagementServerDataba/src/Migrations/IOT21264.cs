/*
 * Moves the file-removal delay setting to a new JSON property, drops two old properties from that
 * setting, and renames the expired flag to isRemoved inside stored rule JSON that contains a File
 * object.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240822180314_IOT-21264")]
    public class IOT21264 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            string settingTableName = "Settings";
            string settingNameColumn = "Name";
            string settingJson = "Json";
            // These names are placed straight into the SQL text, so a changed value changes the
            // generated statements.
            string fileStoreSetting = "FileStoreFileRemovalConfig";

            // Copies fileExpirationPeriodDays into fileRemovalDelayDays as an int, e.g. 30 stays
            // 30; rows without that property are left unchanged.
            migrationBuilder.Sql($@"
                UPDATE {settingTableName}
                SET {settingJson} = JSON_MODIFY(
                    {settingJson},
                    '$.fileRemovalDelayDays',
                    CAST(JSON_VALUE({settingJson}, '$.fileExpirationPeriodDays') AS int)
                )
                WHERE {settingNameColumn} = '{fileStoreSetting}' AND JSON_VALUE({settingJson}, '$.fileExpirationPeriodDays') IS NOT NULL
            ");

            // This must run after the copy: JSON_MODIFY with NULL deletes the key in SQL Server's
            // default lax mode.
            migrationBuilder.Sql($@"
                UPDATE {settingTableName}
                SET {settingJson} = JSON_MODIFY(
                    JSON_MODIFY({settingJson}, '$.fileExpirationPeriodDays', NULL),
                    '$.fileStoreFileAutoRemovalMode', NULL
                )
                WHERE {settingNameColumn} = '{fileStoreSetting}'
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
        /// Rolling back makes no changes to the Settings or Rules rows.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
