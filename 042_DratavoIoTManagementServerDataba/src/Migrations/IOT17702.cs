/*
 * An Entity Framework Core migration that adds a required integer column DisplayedOn to
 * dbo.DeviceImages in Up and removes it in Down, so rolling back reverses the change exactly.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20230803153422_IOT-17702")]
    public partial class IOT17702 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is not nullable, so the default of 0 fills every existing row; this lets
            // the column be added to a table that already holds data.
            migrationBuilder.AddColumn<int>(
                name: "DisplayedOn",
                schema: "dbo",
                table: "DeviceImages",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored values, and running Up again resets every
            // row to 0.
            migrationBuilder.DropColumn(
                name: "DisplayedOn",
                schema: "dbo",
                table: "DeviceImages");
        }
    }
}
