/*
 * Database migration that seeds the reindexing settings row, whose JSON sets the reindexing
 * request timeout to 1800 seconds; rolling back leaves that row in place, as Down is empty.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250923214442_IOT-27566-reindexing-timeout-config")]
    public partial class IOT27566reindexingtimeoutconfig : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The IF NOT EXISTS guard keeps any existing row with this name, including an edited
            // timeout, and stops this insert from adding a second row with the same name.
            migrationBuilder.Sql("    IF NOT EXISTS (SELECT 1 FROM [Settings] WHERE [Name] = N'DatabaseReindexingConfig')\r\n" +
    "    BEGIN\r\n" +
    "        INSERT INTO [Settings] ([Name], [Json]) VALUES\r\n" +
    "        (N'DatabaseReindexingConfig', N'{\"ReindexingRequestTimeoutSec\":1800}')\r\n" +
    "    END");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
