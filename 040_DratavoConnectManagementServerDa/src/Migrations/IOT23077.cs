/*
 * Adds a nullable Token column to dbo.FirmwareFiles and backfills it for existing rows from the
 * stored file location; Down removes the column again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT23077 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "Token",
                table: "FirmwareFiles",
                type: "nvarchar(max)",
                schema: "dbo",
                nullable: true);
            
            // Copies the 36 characters right after '/download/', which is 10 characters long,
            // hence the +10; without a match CHARINDEX returns 0, so copying starts at position
            // 10.
            migrationBuilder.Sql(@"UPDATE [FirmwareFiles]
SET [Token] = SUBSTRING(
    [FileStoreLocation],
    CHARINDEX('/download/', [FileStoreLocation]) + 10, -- segment coming before token
    36 -- token length
);");
        }

        /// <summary>
        /// Dropping the column discards every backfilled token.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Token",
                table: "FirmwareFiles",
                schema: "dbo");
        }
    }
}
