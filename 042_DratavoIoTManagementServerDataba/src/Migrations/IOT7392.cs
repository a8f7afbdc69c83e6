/*
 * Seeds the Settings table with a FileStoreFileRemovalConfig row whose JSON sets null expiration
 * and delay periods and removal mode 0.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20240404155127_IOT-7392")]
public partial class IOT7392 : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // In this verbatim string each doubled quote becomes one quote, so the stored JSON is well
        // formed.
        string sql = @"
                INSERT INTO [dbo].[Settings] ([Name], [Json]) VALUES (N'FileStoreFileRemovalConfig', N'{""fileExpirationPeriodDays"":null,""fileStoreFileAutoRemovalMode"":0,""fileRemovalDelayDays"":null}')
                ".Replace("\"", "\"");
        // With suppressTransaction false, the insert runs inside the migration's transaction.
        migrationBuilder.Sql(sql, suppressTransaction: false);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
