/*
 * Adds a non-nullable integer CredentialType column to the dbo.DeviceTypes table when applied, and
 * removes it again when rolled back.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore;
#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public partial class IOT16015 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows are filled with 0, because a non-null column needs a value for them.
            migrationBuilder.AddColumn<int>(
                name: "CredentialType",
                table: "DeviceTypes",
                type: "int",
                nullable: false,
                schema: "dbo",
                defaultValue: 0);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any values stored in it.
            migrationBuilder.DropColumn(
                name: "CredentialType",
                table: "DeviceTypes",
                schema: "dbo");
        }
    }
}
