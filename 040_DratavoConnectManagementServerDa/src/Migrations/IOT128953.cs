/*
 * Adds a non-nullable IsRemoved bit column to dbo.FirmwareFiles in Up, and drops it again in Down.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240826151346_IOT-12895-3")]
    public partial class IOT128953 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default gives existing rows a value, since a non-nullable column added to
            // a table with rows needs one.
            migrationBuilder.AddColumn<bool>(
                name: "IsRemoved",
                table: "FirmwareFiles",
                type: "bit",
                schema: "dbo",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverting drops the column, so every stored IsRemoved value is lost.
            migrationBuilder.DropColumn(
                name: "IsRemoved",
                table: "FirmwareFiles",
                schema: "dbo");
        }
    }
}
