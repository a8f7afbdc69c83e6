/*
 * Adds a nullable datetime2 StartTime column to the functionJob table when applied, and drops it
 * again when the migration is reverted.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20241020234332_IOT-21409-StartTime")]
    public partial class IOT21409StartTime : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable lets existing functionJob rows take NULL, so the column can be added
            // without a default value.
            migrationBuilder.AddColumn<DateTime>(
                name: "StartTime",
                table: "functionJob",
                type: "datetime2",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Undoes Up; any start times stored in the column are lost.
            migrationBuilder.DropColumn(
                name: "StartTime",
                table: "functionJob");
        }
    }
}
