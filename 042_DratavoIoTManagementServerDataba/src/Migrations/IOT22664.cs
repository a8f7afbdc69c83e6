/*
 * Entity Framework Core migration that adds a required Disabled flag to
 * dbo.ClusterComponentsHealthState in Up and removes it in Down, so the two steps undo each other.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20241220200135_IOT-22664")]
    public partial class IOT22664 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get false because the column is non-nullable and they need a value.
            migrationBuilder.AddColumn<bool>(
                name: "Disabled",
                schema: "dbo",
                table: "ClusterComponentsHealthState",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back loses every stored Disabled value, and running Up again resets all rows
            // to false.
            migrationBuilder.DropColumn(
                name: "Disabled",
                schema: "dbo",
                table: "ClusterComponentsHealthState");
        }
    }
}
