/*
 * An Entity Framework Core schema migration for ApplicationDbContext that adds five non-null
 * integer counter columns in the dbo schema: two on ActivityActions and three on Activities. Up
 * creates them with a default of 0, and Down drops the same five. The Migration attribute's
 * identifier sets where this step falls in the ordered migration history.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable IDE0161 // Class should be namespace scoped. EF Tooling does not support it.
namespace Dratavo.IoT.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20250107202654_IOT-22655")]
public partial class IOT22655 : Migration
{
    /// <summary>
    /// Each column is non-nullable, so the default of 0 is what fills existing rows when the column
    /// is added.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.AddColumn<int>(
            name: "ActivityExecutionsInterruptedCount",
            table: "ActivityActions",
            type: "int",
            schema: "dbo",
            nullable: false,
            defaultValue: 0);

        migrationBuilder.AddColumn<int>(
            name: "ActivityTargetsInterruptedCount",
            table: "ActivityActions",
            type: "int",
            schema: "dbo",
            nullable: false,
            defaultValue: 0);

        // Activities receives ActivityActionsInterruptedCount, a column ActivityActions does not
        // get, plus the same two counters added above.
        migrationBuilder.AddColumn<int>(
            name: "ActivityActionsInterruptedCount",
            table: "Activities",
            type: "int",
            schema: "dbo",
            nullable: false,
            defaultValue: 0);

        migrationBuilder.AddColumn<int>(
            name: "ActivityExecutionsInterruptedCount",
            table: "Activities",
            type: "int",
            schema: "dbo",
            nullable: false,
            defaultValue: 0);

        migrationBuilder.AddColumn<int>(
            name: "ActivityTargetsInterruptedCount",
            table: "Activities",
            type: "int",
            schema: "dbo",
            nullable: false,
            defaultValue: 0);
    }

    /// <summary>
    /// Dropping the columns discards any stored counts, so reapplying Up afterwards starts every
    /// row back at 0.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropColumn(
            name: "ActivityExecutionsInterruptedCount",
            table: "ActivityActions",
            schema: "dbo");

        migrationBuilder.DropColumn(
            name: "ActivityTargetsInterruptedCount",
            table: "ActivityActions",
            schema: "dbo");

        migrationBuilder.DropColumn(
            name: "ActivityActionsInterruptedCount",
            table: "Activities",
            schema: "dbo");

        // The same column names exist on both tables, so the table argument alone decides which
        // one is dropped.
        migrationBuilder.DropColumn(
            name: "ActivityExecutionsInterruptedCount",
            table: "Activities",
            schema: "dbo");

        migrationBuilder.DropColumn(
            name: "ActivityTargetsInterruptedCount",
            table: "Activities",
            schema: "dbo");
    }
}
#pragma warning restore IDE0161
