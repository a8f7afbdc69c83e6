/*
 * Adds a nullable Token column to dbo.FirmwareFiles and backfills it from each row's
 * FileStoreLocation, while Down removes the column again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250122140258_IOT-23077")]
    public partial class IOT23077 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing rows accept the column before the backfill below fills it.
            migrationBuilder.AddColumn<string>(
                name: "Token",
                table: "FirmwareFiles",
                type: "nvarchar(max)",
                schema: "dbo",
                nullable: true);

            // '/download/' is 10 characters, so +10 points at the first token character; a row
            // without that segment gets CHARINDEX 0 and is sliced from position 10.
            migrationBuilder.Sql(
                @"UPDATE [FirmwareFiles]
SET [Token] = SUBSTRING(
    [FileStoreLocation],
    CHARINDEX('/download/', [FileStoreLocation]) + 10, -- segment coming before token
    36 -- token length
);");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every backfilled token.
            migrationBuilder.DropColumn(
                name: "Token",
                table: "FirmwareFiles",
                schema: "dbo");
        }
    }
}
