/*
 * Seeds a Settings row named DatabaseReindexingConfig with a 1800-second reindexing request
 * timeout when none exists; rolling back removes nothing.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250923214442_IOT-27566-reindexing-timeout-config")]
    public partial class IOT27566reindexingtimeoutconfig : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The guard keeps an existing row's value. Doubled braces and quotes escape the
            // interpolated verbatim string, giving {"ReindexingRequestTimeoutSec":1800}.
            migrationBuilder.Sql($@"    IF NOT EXISTS (SELECT 1 FROM [Settings] WHERE [Name] = N'DatabaseReindexingConfig')
    BEGIN
        INSERT INTO [Settings] ([Name], [Json]) VALUES
        (N'DatabaseReindexingConfig', N'{{""ReindexingRequestTimeoutSec"":1800}}')
    END");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
