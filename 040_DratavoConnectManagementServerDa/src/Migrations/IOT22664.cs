/*
 * Entity Framework Core migration that adds a required boolean Disabled column to
 * dbo.ClusterComponentsHealthState and drops it again on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20241220200135_IOT-22664")]
    public partial class IOT22664 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so existing rows are filled with the default false.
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
            // Dropping the column loses the stored Disabled values, and reapplying Up resets every
            // row to false.
            migrationBuilder.DropColumn(
                name: "Disabled",
                schema: "dbo",
                table: "ClusterComponentsHealthState");
        }
    }
}
