/*
 * EF Core migration that adds a boolean Aggregatable flag to dbo.Activities in Up and removes it
 * in Down; the migration id's timestamp prefix sets where it runs among the other migrations.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.IoT.ManagementServer.Database;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20241009230346_IOT-21409-aggregatable")]
    public partial class IOT21409aggregatable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of false gives every existing row a value, which SQL Server needs when
            // adding a NOT NULL column to a table that already has rows.
            migrationBuilder.AddColumn<bool>(
                name: "Aggregatable",
                schema: "dbo",
                table: "Activities",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any stored flags; running Up again resets every row to false.
            migrationBuilder.DropColumn(
                name: "Aggregatable",
                schema: "dbo",
                table: "Activities");
        }
    }
}
