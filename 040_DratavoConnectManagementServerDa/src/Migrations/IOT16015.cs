/*
 * Adds a required integer CredentialType column to dbo.DeviceTypes and drops it on rollback, as an
 * Entity Framework Core migration for ApplicationDbContext.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20230814131300_IOT-16015")]
    public partial class IOT16015 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows receive 0, because a non-nullable column needs a value for rows
            // already present.
            migrationBuilder.AddColumn<int>(
                name: "CredentialType",
                table: "DeviceTypes",
                type: "int",
                schema: "dbo",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards stored values, and reapplying Up sets every row back to 0.
            migrationBuilder.DropColumn(
                name: "CredentialType",
                table: "DeviceTypes",
                schema: "dbo");
        }
    }
}
