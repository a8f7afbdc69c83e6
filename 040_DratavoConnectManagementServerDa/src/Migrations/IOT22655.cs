/*
 * Adds five integer columns to the dbo.ActivityActions and dbo.Activities tables in Up, and
 * removes the same five in Down, so applying and then reverting leaves the schema as it was. EF
 * Core ties this migration to ApplicationDbContext through the DbContext attribute. It orders the
 * migration among the others by the timestamp prefix of its Migration id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250107202654_IOT-22655")]
    public partial class IOT22655 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each column is NOT NULL with a default of 0, so rows already in the table take 0
            // when the column is added and no backfill step is needed.
            migrationBuilder.AddColumn<int>(
                name: "ActivityExecutionsInterruptedCount",
                schema: "dbo",
                table: "ActivityActions",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "ActivityTargetsInterruptedCount",
                schema: "dbo",
                table: "ActivityActions",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Activities gets three columns: the two names it shares with ActivityActions, plus
            // ActivityActionsInterruptedCount, which only this table has.
            migrationBuilder.AddColumn<int>(
                name: "ActivityActionsInterruptedCount",
                schema: "dbo",
                table: "Activities",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "ActivityExecutionsInterruptedCount",
                schema: "dbo",
                table: "Activities",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "ActivityTargetsInterruptedCount",
                schema: "dbo",
                table: "Activities",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops the same five columns and discards the values stored in them, so
            // reverting and re-applying resets every row to 0.
            migrationBuilder.DropColumn(
                name: "ActivityExecutionsInterruptedCount",
                schema: "dbo",
                table: "ActivityActions");

            migrationBuilder.DropColumn(
                name: "ActivityTargetsInterruptedCount",
                schema: "dbo",
                table: "ActivityActions");

            migrationBuilder.DropColumn(
                name: "ActivityActionsInterruptedCount",
                schema: "dbo",
                table: "Activities");

            migrationBuilder.DropColumn(
                name: "ActivityExecutionsInterruptedCount",
                schema: "dbo",
                table: "Activities");

            migrationBuilder.DropColumn(
                name: "ActivityTargetsInterruptedCount",
                schema: "dbo",
                table: "Activities");
        }
    }
}
