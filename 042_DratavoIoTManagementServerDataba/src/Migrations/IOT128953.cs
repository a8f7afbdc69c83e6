/*
 * Adds a non-nullable bit column IsRemoved to dbo.FirmwareFiles when the migration is applied, and
 * Down drops it again to reverse the change.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240826151346_IOT-12895-3")]
    public partial class IOT128953 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, existing rows are filled with the default false,
            // so every firmware file already stored starts out not removed.
            migrationBuilder.AddColumn<bool>(
                name: "IsRemoved",
                table: "FirmwareFiles",
                type: "bit",
                schema: "dbo",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any IsRemoved values set since Up ran.
            migrationBuilder.DropColumn(
                name: "IsRemoved",
                table: "FirmwareFiles",
                schema: "dbo");
        }
    }
}
